/*
 * Displays one quest row in the quest log: the quest name plus an image tinted by completion
 * state. Clicks go to a callback that the owning window supplies through SetOnClick.
 */
using VelteTo.Managers;
using VelteTo.Network.Packets;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace VelteTo.UI {
    public class QuestLogCellUIComponent : MonoBehaviour {
        public delegate void OnClickCell();

        [SerializeField] private RawImage _completionStateImage;
        [SerializeField] private TMPro.TextMeshProUGUI _questNameText;
        [SerializeField] private Color _questNotStartedColor = Color.red;
        [SerializeField] private Color _questInProgressColor = Color.yellow;
        [SerializeField] private Color _questCompletedColor = Color.green;
        private OnClickCell _onClick = null;

        /// <summary>
        /// Lets the owning window look up this row's quest in its own quest table.
        /// </summary>
        public long QuestResourceId { get; private set; }
        public string QuestName { get; private set; }
        public ButtonTransitionUIComponent ButtonTransition { get; private set; }

        #region MonoBehaviour
        public void Start() {
            // Looked up in Start, so ButtonTransition is null until this row's Start has run.
            ButtonTransition = GetComponent<ButtonTransitionUIComponent>();
        }
        #endregion

        public void Initialize(long questResourceId, string questName, QuestCompletionState questCompletionState) {
            QuestResourceId = questResourceId;
            QuestName = questName;
            _questNameText.text = questName;
            SetCompletionState(questCompletionState);
        }

        /// <summary>
        /// Any state other than the three handled leaves the current tint unchanged.
        /// </summary>
        public void SetCompletionState(QuestCompletionState questCompletionState) {
            if (questCompletionState == QuestCompletionState.NotStarted) {
                _completionStateImage.color = _questNotStartedColor;
            } else if (questCompletionState == QuestCompletionState.InProgress) {
                _completionStateImage.color = _questInProgressColor;
            } else if (questCompletionState == QuestCompletionState.Completed) {
                _completionStateImage.color = _questCompletedColor;
            }
        }

        /// <summary>
        /// Does nothing until SetOnClick has supplied a callback; a later SetOnClick replaces the
        /// earlier one.
        /// </summary>
        public void OnClick() {
            _onClick?.Invoke();
        }

        public void SetOnClick(OnClickCell callback) {
            _onClick = callback;
        }
    }
}
