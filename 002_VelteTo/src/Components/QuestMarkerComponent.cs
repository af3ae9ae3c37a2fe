/*
 * Floating quest marker text over a quest giver. It turns every frame to point away from the main
 * camera and styles itself by quest completion state.
 */
using VelteTo.Network.Packets;
using TMPro;
using TMPro.SpriteAssetUtilities;
using UnityEngine;

namespace VelteTo.Components
{
    public class QuestMarkerComponent : MonoBehaviour
    {
        [SerializeField]
        private Color _questNotStartedColor = Color.yellow;

        [SerializeField]
        private Color _questInProgressColor = Color.blue;

        [SerializeField]
        private ParticleSystem _particles;

        private Camera _camera;
        private TextMeshPro _text;

        private void Start()
        {
            _camera = Camera.main;
        }

        private void Update()
        {
            // Rotation points along the line from the camera to the marker, keeping it aligned
            // with the view.
            transform.rotation = Quaternion.LookRotation(transform.position - _camera.transform.position);
        }

        public void SetCompletionState(QuestCompletionState completionState)
        {
            // The text is fetched on the first call rather than in Start, so a state can be set
            // right after the marker is created.
            if (_text == null)
            {
                _text = GetComponent<TextMeshPro>();
            }

            // Not started shows large text with particles, in progress shows smaller text with
            // particles stopped, and completed hides the marker. Any other state changes nothing.
            if (completionState == QuestCompletionState.NotStarted)
            {
                _text.color = _questNotStartedColor;
                _text.fontSize = 8f;
                gameObject.SetActive(true);
                _particles.Play();
            }
            else if (completionState == QuestCompletionState.InProgress)
            {
                _text.color = _questInProgressColor;
                _text.fontSize = 6f;
                gameObject.SetActive(true);
                _particles.Stop();
            }
            else if (completionState == QuestCompletionState.Completed)
            {
                _particles.Stop();
                gameObject.SetActive(false);
            }
        }
    }
}
