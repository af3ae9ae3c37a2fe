/*
 * Keeps the local player's quest table and shows it as a list of rows plus a detail page. A
 * QuestLogPacket replaces or extends the table, recolors the rows, marks the list for rebuilding
 * and raises OnLocalPlayerQuestLogUpdatedEvent, which this window also listens for to refresh the
 * selected quest. Rows are rebuilt lazily in Open, ordered by quest id. Selecting a row shows its
 * name and state and queues a QuestRequestPacket. The QuestPacket reply, handled only while the
 * window is open, appends the description and journal lines.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VelteTo.Events;
using VelteTo.Managers;
using VelteTo.Network.Packets;
using UnityEngine;
using UnityEngine.EventSystems;

namespace VelteTo.UI {
    public class QuestLogUIComponent : WindowUIComponent {
        [Header("Quest Log Window")]
        [SerializeField] private GameObject _questLogCellPrefab;
        [SerializeField] private GameObject _questLogLineCellPrefab;
        [SerializeField] private Transform _questLogContent;
        [SerializeField] private Transform _questLogLineContent;
        [SerializeField] private TMPro.TextMeshProUGUI _questText;
        [SerializeField] private CanvasGroup _questLogCanvasGroup;
        private List<QuestLogCellUIComponent> _questCells = new();
        private List<TMPro.TextMeshProUGUI> _questLogLineCells = new();
        private QuestLogCellUIComponent _selectedCell = null;

        // Quest Log state
        public Dictionary<long, (string questName, QuestCompletionState questCompletionState)> Quests { get; private set; }

        // Events
        private Guid _onLocalPlayerQuestLogUpdatedEventListenerGuid;

        // State
        private bool _isConstructed = false;

        #region MonoBehaviour
        /// <summary>
        /// The listener id is kept so OnDestroy can remove exactly this listener.
        /// </summary>
        void Start() {
            _onLocalPlayerQuestLogUpdatedEventListenerGuid = EventManager.Instance.AddEventListener<OnLocalPlayerQuestLogUpdatedEvent>(OnLocalPlayerQuestLogUpdated);
        }

        private void OnDestroy() {
            // Removal is skipped when the event manager no longer exists.
            if (EventManager.InstanceExists) {
                EventManager.Instance.RemoveEventListener<OnLocalPlayerQuestLogUpdatedEvent>(_onLocalPlayerQuestLogUpdatedEventListenerGuid);
            }
        }
        #endregion

        /// <summary>
        /// Rebuilds the rows from Quests only when HandleQuestLogPacket has marked them stale and a
        /// quest table exists; otherwise it returns without touching the rows.
        /// </summary>
        private void Construct() {
            if (_isConstructed || Quests == null) {
                return;
            }
            _isConstructed = true;

            foreach (Transform cellT in _questLogContent) {
                Destroy(cellT.gameObject);
            }
            _questCells = new List<QuestLogCellUIComponent>();

            // Order by quest ID, until we discover an argument to do otherwise
            foreach (var kvp in Quests.OrderBy(x => x.Key)) {
                var (questResourceId, (questName, questCompletionState)) = kvp;

                GameObject cellObj = Instantiate(_questLogCellPrefab, Vector3.zero, Quaternion.identity);
                cellObj.transform.SetParent(_questLogContent, false);
                QuestLogCellUIComponent uiCell = cellObj.GetComponent<QuestLogCellUIComponent>();
                uiCell.Initialize(questResourceId, questName, questCompletionState);
                // Each callback captures its own row and id, so a click selects that quest, and
                // clicking the row that is already selected clears the selection.
                uiCell.SetOnClick(() => {
                    SetSelectedQuest(uiCell, questResourceId, false);
                });

                _questCells.Add(uiCell);
            }
        }

        /// <summary>
        /// Appends to the header written by Refresh, so it expects Refresh to have run for the
        /// current selection; old journal lines are destroyed first.
        /// </summary>
        private void ConstructQuestLogPage(string questDescription, List<string> journalLines) {
            _questText.text += "\n\n" + questDescription;

            foreach (Transform cellT in _questLogLineContent) {
                Destroy(cellT.gameObject);
            }
            _questLogLineCells = new List<TMPro.TextMeshProUGUI>();

            for (int i = 0; i < journalLines.Count; i++) {
                string line = journalLines[i];
                // Every line but the last is struck through: with three lines, the first two get s
                // tags and the third stays plain.
                if (i + 1 < journalLines.Count) {
                    line = $"<s>{line}</s>";
                }
                GameObject cellObj = Instantiate(_questLogLineCellPrefab, Vector3.zero, Quaternion.identity);
                cellObj.transform.SetParent(_questLogLineContent, false);
                var uiCell = cellObj.GetComponent<TMPro.TextMeshProUGUI>();
                uiCell.text = line;

                _questLogLineCells.Add(uiCell);
            }
        }

        /// <summary>
        /// Replaces the detail text with the selected quest's name and state and makes the page
        /// visible. It needs a selected row whose id is in Quests, or the dictionary lookup throws.
        /// </summary>
        private void Refresh() {
            var (questName, questCompletionState) = Quests[_selectedCell.QuestResourceId];

            _questText.text = $"<size=24><b>{questName}</b></size>";

            _questLogCanvasGroup.alpha = 1f;
            string text = "\n<size=18>";
            if (questCompletionState == QuestCompletionState.NotStarted) {
                text += "Not started";
            } else if (questCompletionState == QuestCompletionState.InProgress) {
                text += "In progress";
            } else if (questCompletionState == QuestCompletionState.Completed) {
                text += "Completed";
            }
            text += "</size>";
            _questText.text += text;
        }

        /// <summary>
        /// Clicking the selected row again without forceRefresh deselects it by calling this method
        /// with null. Otherwise the old row is un-highlighted. Then either the placeholder text is
        /// shown and the page hidden, or the new row is highlighted, its header redrawn and a
        /// QuestRequestPacket queued. With nothing selected, a null call without forceRefresh does
        /// nothing, which is why Open passes true.
        /// </summary>
        private void SetSelectedQuest(QuestLogCellUIComponent cell, long questResourceId, bool forceRefresh) {
            if (_selectedCell == cell && !forceRefresh) {
                if (_selectedCell != null) {
                    SetSelectedQuest(null, default, false);
                }
                return;
            }

            if (_selectedCell != null) {
                _selectedCell.ButtonTransition.Toggle(false);
            }

            _selectedCell = cell;

            if (_selectedCell == null) {
                _questText.text = "<i>Select a quest to view it in the log.</i>";
                _questLogCanvasGroup.alpha = 0f;

            } else {
                _selectedCell.ButtonTransition.Toggle(true);

                Refresh();

                NetworkManager.Instance.QueueOutgoingPacket(new QuestRequestPacket {
                    QuestId = questResourceId,
                });
            }
        }

        #region WindowUIComponent
        public override void CloseRequest() {
            // Ignores the request while already closed.
            if (!IsOpen) {
                return;
            }

            base.Close();
        }

        /// <summary>
        /// When a row is still selected, reopening redraws its header and requests its details
        /// again, because QuestPacket replies that arrive while the window is closed are dropped.
        /// </summary>
        public override void Open() {
            if (_selectedCell != null) {
                _selectedCell.ButtonTransition.Toggle(true);

                Refresh();

                NetworkManager.Instance.QueueOutgoingPacket(new QuestRequestPacket {
                    QuestId = _selectedCell.QuestResourceId,
                });

            } else {
                SetSelectedQuest(null, default, true);
            }

            Construct();
            base.Open();
        }

        public override void OnDrop(PointerEventData eventData) {
        }
        #endregion

        /// <summary>
        /// An empty or missing table is replaced outright, which marks the rows stale and clears
        /// any selection. Otherwise the update is additive: unknown ids are added and mark the rows
        /// stale, while known ids take only the new completion state and keep their stored name.
        /// </summary>
        public void HandleQuestLogPacket(QuestLogPacket packet) {
            if (Quests == null || Quests.Count == 0) {
                Quests = new Dictionary<long, (string questName, QuestCompletionState questCompletionState)>();
                _isConstructed = false;
                foreach (var (questResId, questName, questCompletionState) in packet.Quests) {
                    Quests.Add(questResId, (questName, questCompletionState));
                }
                SetSelectedQuest(null, default, false);

            } else {
                // Additive update
                foreach (var (questResId, questName, questCompletionState) in packet.Quests) {
                    if (!Quests.ContainsKey(questResId)) {
                        Quests.Add(questResId, (questName, questCompletionState));
                        _isConstructed = false;
                    } else {
                        var questEntry = Quests[questResId];
                        // The tuple is a value type, so the changed copy has to be written back
                        // into the dictionary.
                        questEntry.questCompletionState = questCompletionState;
                        Quests[questResId] = questEntry;
                    }
                }
                // Recolors the existing rows; rows for newly added quests appear when Construct
                // next runs.
                RefreshQuestCellCompletionState();
            }

            // This window handles its own event as well, which refreshes the selected quest's
            // page.
            EventManager.Instance.TriggerEvent(new OnLocalPlayerQuestLogUpdatedEvent());
        }

        /// <summary>
        /// Uses each row's id as a key into Quests, so every row needs an entry there.
        /// </summary>
        public void RefreshQuestCellCompletionState() {
            foreach (QuestLogCellUIComponent questCell in _questCells) {
                var (questName, questCompletionState) = Quests[questCell.QuestResourceId];

                questCell.SetCompletionState(questCompletionState);
            }
        }

        public void HandleQuestPacket(QuestPacket packet) {
            // Replies that arrive while the window is closed are dropped; Open requests the
            // selected quest again.
            if (!IsOpen) {
                return;
            }

            ConstructQuestLogPage(packet.Description, packet.JournalLines);
        }

        public QuestCompletionState GetQuestCompletionState(long questResourceId) {
            // An unknown id, or any id before the first QuestLogPacket, counts as NotStarted.
            if (Quests == null || !Quests.ContainsKey(questResourceId)) {
                return QuestCompletionState.NotStarted;
            }
            return Quests[questResourceId].questCompletionState;
        }

        public void OnLocalPlayerQuestLogUpdated(OnLocalPlayerQuestLogUpdatedEvent e) {
            // Refresh the quest displayed if you're currently looking at it in the Quest Log
            if (_selectedCell != null) {
                // forceRefresh keeps the current row selected instead of toggling it off, redraws
                // the header and re-sends the quest request.
                SetSelectedQuest(_selectedCell, _selectedCell.QuestResourceId, true);
            }
        }
    }
}
