using Galrevia.Utility;
using VelteTo.Managers;
using VelteTo.Network;
using VelteTo.Utility;
using TMPro;
using UnityEngine;

namespace VelteTo.Components
{
    public class PlayerComponent : MonoBehaviour
    {
        public ulong PlayerId { get; private set; }

        public bool IsLocalPlayer { get; private set; }

        TextMeshPro _nameText;

        public void Init(NetworkEntityComponent netEnt)
        {
            if (IsLocalPlayer)
            {
                var resourceManager = UnitySingleton<ResourceManager>.Instance;

                var cameraView = Instantiate(resourceManager.CharacterViewCameraPrefab, Vector3.zero, Quaternion.identity);
                cameraView.transform.SetParent(netEnt.Info.RootModelObject.transform, false);
                _playerCameraView = cameraView.GetComponent<Camera>();
                _playerCameraView.transform.localEulerAngles = new Vector3(17, 180, 0);
                _playerCameraView.transform.localPosition = Vector3.forward * 5 + new Vector3(0, 3, 0);

                var playerFog = GameObject.Instantiate(resourceManager.PlayerFogPrefab, Vector3.zero, resourceManager.PlayerFogPrefab.transform.rotation);
                playerFog.transform.SetParent(transform, false);
                _playerFogController = playerFog.GetComponent<PlayerFogControllerComponent>();
                _playerFogController.Init();

                gameObject.SetLayerRecursively(LayerMask.NameToLayer("LocalPlayerEntity"));
            }
            else
            {
                netEnt.Info.CreateNameplate(Color.white, 5f);
                UnitySingleton<UIManager>.Instance.MinimapUI.RegisterBlip(transform, Color.white);
            }
        }

        public void RestoreState(PlayerState state)
        {
            PlayerId = state.PlayerId;
            IsLocalPlayer = PlayerId == UnitySingleton<NetworkManager>.Instance.LocalPlayerId;
        }

        private Camera _playerCameraView;

        private PlayerFogControllerComponent _playerFogController;
    }
}
