/*
 * Gives a networked player entity its local or remote setup. RestoreState records the player id
 * and compares it with NetworkManager's local id. NetworkEntityComponent later calls Init, which
 * for the local player parents a view camera under the model root, adds fog and moves the object
 * to the LocalPlayerEntity layer. For other players it adds a white nameplate and minimap blip.
 * Update then reports chunk and zone changes for the local player only.
 */
using Galrevia.Utility;
using Galrevia.World;
using VelteTo.Events;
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

        /// <summary>
        /// Branches on IsLocalPlayer, which RestoreState sets before NetworkEntityComponent calls
        /// this. Both branches read netEnt.Info, so an InfoState must already have been restored.
        /// </summary>
        public void Init(NetworkEntityComponent netEnt)
        {
            if (IsLocalPlayer)
            {
                var resourceManager = UnitySingleton<ResourceManager>.Instance;

                // With worldPositionStays false the values below are local to the model root: 5
                // units along its forward and 3 up, turned 180° and tilted 17° down, so the camera
                // faces back at the model.
                var cameraView = Instantiate(resourceManager.CharacterViewCameraPrefab, Vector3.zero, Quaternion.identity);
                cameraView.transform.SetParent(netEnt.Info.RootModelObject.transform, false);
                _playerCameraView = cameraView.GetComponent<Camera>();
                _playerCameraView.transform.localEulerAngles = new Vector3(17, 180, 0);
                _playerCameraView.transform.localPosition = Vector3.forward * 5 + new Vector3(0, 3, 0);

                // Because of SetParent with false, the prefab rotation passed at spawn becomes the
                // fog's local rotation under this transform.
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

        /// <summary>
        /// For the local player, once Init has set it up: tells when it enters another chunk (the world
        /// streams the terrain around it) and when that chunk's zone differs from the last one (music, fog).
        /// </summary>
        private void Update()
        {
            if (!IsLocalPlayer || _playerFogController == null)
            {
                return;
            }

            TerrainComponent terrain = UnitySingleton<WorldManager>.Instance.Terrain;
            Vector2Int chunkCoords = terrain.WorldPositionToChunkCoords(transform.position);
            if (chunkCoords == _chunkCoords)
            {
                return;
            }

            _chunkCoords = chunkCoords;
            EventManager eventManager = UnitySingleton<EventManager>.Instance;
            eventManager.TriggerEvent(new LocalPlayerChunkChangedEvent { ChunkCoords = chunkCoords });

            TerrainChunk chunk = terrain.GetChunk(chunkCoords);
            if (chunk != null && chunk.Data.ZoneId != _zoneId)
            {
                _zoneId = chunk.Data.ZoneId;
                eventManager.TriggerEvent(new LocalPlayerZoneChangedEvent { ZoneId = chunk.Data.ZoneId });
            }
        }

        public void RestoreState(PlayerState state)
        {
            // Only the flag changes here; a later restore with a different PlayerId does not undo
            // what Init set up.
            PlayerId = state.PlayerId;
            IsLocalPlayer = PlayerId == UnitySingleton<NetworkManager>.Instance.LocalPlayerId;
        }

        private Camera _playerCameraView;

        private PlayerFogControllerComponent _playerFogController;

        /// <summary>
        /// Nullable, so the first Update always sees a change and raises
        /// LocalPlayerChunkChangedEvent. _zoneId works the same way for the first chunk found,
        /// while a null chunk leaves the zone as it was.
        /// </summary>
        private Vector2Int? _chunkCoords;

        private ulong? _zoneId;
    }
}
