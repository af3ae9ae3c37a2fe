/*
 * Bug report window that keeps the latest text from its input field and shows its length against
 * the field's character limit. On submit it sends the text as a BugReportRequestPacket and then
 * closes itself through UIManager.
 */
using UnityEngine;
using UnityEngine.UI;
using VelteTo.Utility;
using VelteTo.Managers;
using VelteTo.Network.Packets;
using UnityEngine.EventSystems;
using TMPro;

namespace VelteTo.UI
{
    public class BugReportUIComponent : WindowUIComponent
    {
        [Header("Bug Report Window")]
        [SerializeField] private Button _submitButton  = null;
        [SerializeField] private TMP_InputField _reportInputField = null;
        [SerializeField] private TextMeshProUGUI _characterCountText = null;

        private string _report;

        public override void Close()
        {
            // Clearing the stored report and the field on every close means a reopened window
            // starts empty, with submit disabled.
            _report = string.Empty;
            _reportInputField.text = string.Empty;

            _submitButton.interactable = false;
            base.Close();
        }

        public override void CloseRequest()
        {
            if (!IsOpen)
                return;

            // Unlike the barter window, closing here sends nothing to the server.
            Close();
        }

        public override void OnDrop(PointerEventData eventData)
        {
        }

        public void OnReportValueChanged(string val)
        {
            _report = val;
            _characterCountText.text = $"{val.Length} / {_reportInputField.characterLimit} characters";
        }

        public void OnClickSubmit()
        {
            var packet = new BugReportRequestPacket()
            {
                Message = _report,
            };

            UnitySingleton<NetworkManager>.Instance.QueueOutgoingPacket(packet);
            UnitySingleton<UIManager>.Instance.CloseWindow(this);
        }

        private void Update()
        {
            // Checked every frame, so submit stays disabled while the report is null, empty or
            // only whitespace, including before any input arrives.
            _submitButton.interactable = !string.IsNullOrWhiteSpace(_report);
        }
    }
}
