/*
 * Shows NPC dialog sent by the server: the first dialog packet closes other windows, sets up the
 * dialog window with the local player's and speaking entity's names, opens it and switches the
 * camera to dialog mode, while packets arriving with the window already open only replace its
 * content. The end packet closes the window and restores the normal camera.
 */
using VelteTo.Attributes;
using VelteTo.Events;
using VelteTo.Network.Packets;
using VelteTo.UI;
using VelteTo.Utility;
using UnityEngine;

namespace VelteTo.Managers
{
    [UnitySingleton(UnitySingletonAttribute.Type.ExistsInScene, true)]
    public class DialogManager : UnitySingleton<DialogManager>
    {
        /// <summary>
        /// Assigned in the Inspector rather than from UIManager in Initialize.
        /// </summary>
        [SerializeField] private DialogUIComponent _dialogUi;
        
        private WorldManager _worldManager;
        
        public void HandleDialogPacket(NetworkPacket pckt)
        {
            var p = (DialogPacket)pckt;
            if (!_worldManager.Ents.TryGetValue(p.EntNetId, out var sender))
            {
                Debug.LogWarning("[FishingManager] Failed to handle DialogPacket, target ent could not be found.");
                return;
            }

            var playerName = _worldManager.LocalPlayer.WorldCharacter.Name;
            var npcName = sender.Info.Name;
            // IsOpen decides between starting a conversation and continuing one.
            if (!_dialogUi.IsOpen)
            {
                UnitySingleton<UIManager>.Instance.CloseAllOpenWindows();
                _dialogUi.Init(p, playerName, npcName);
                UnitySingleton<UIManager>.Instance.OpenWindow(_dialogUi);
                _worldManager.LocalPlayerController.SetCameraToDialogMode();
            }
            else
            {
                _dialogUi.UpdateContent(p);
            }
        }

        public void HandleDialogEndPacket(NetworkPacket pckt)
        {
            UnitySingleton<UIManager>.Instance.CloseWindow(_dialogUi);
            _worldManager.LocalPlayerController.SetCameraToNormalMode();
        }

        public override void Initialize()
        {
            _worldManager = UnitySingleton<WorldManager>.Instance;
        }

        public bool IsDialogActive() => _dialogUi.IsOpen;
    }
}
