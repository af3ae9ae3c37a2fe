/*
 * Shows a fishing line and bobber for an entity while it fishes. StartFishing spawns both under
 * the FishingManager, places the bobber on the terrain at the given XZ point, and stretches the
 * line from it to a socket on the mainhand item or to the entity itself; Update then keeps the
 * socket end of the line following the entity. A state restored before Init is held in
 * _restoredState and applied only when Init supplies the network entity, which the socket lookup
 * needs. Stopping, restarting or destroying the component removes the spawned objects.
 */
using VelteTo.Managers;
using VelteTo.Network;
using UnityEngine;
using VelteTo.UI;

namespace VelteTo.Components
{
    public class FisherComponent : MonoBehaviour
    {
        private NetworkEntityComponent _netEnt;
        /// <summary>
        /// Null whenever no fishing is in progress; Update does nothing in that case.
        /// </summary>
        private FishingJobState? _jobState;
        private LineRenderer _fishingLineRenderer;
        private GameObject _bobberObject;
        private FisherState _restoredState;

        private struct FishingJobState
        {
            public ulong FishNodeEntNetId { get; set; }
            public Vector2 BobberPosition { get; set; }
        }

        private Transform _fishingLineSocket;

        public void OnDestroy()
        {
            ClearFishingJobState();
        }

        public void Init(NetworkEntityComponent netEnt)
        {
            _netEnt = netEnt;

            // Init without an earlier RestoreState leaves the component idle.
            if (_restoredState != null)
            {
                ClearFishingJobState();

                if (_restoredState.IsFishing)
                {
                    // The stored X and Z become the bobber's Vector2 x and y.
                    Vector2 bobberPosition = new Vector2(_restoredState.BobberPositionX, _restoredState.BobberPositionZ);
                    StartFishing(_restoredState.FishNodeEntNetId, bobberPosition);
                }
            }
        }

        public void RestoreState(FisherState state)
        {
            _restoredState = state;
        }

        public void StartFishing(ulong fishNodeEntNetId, Vector2 bobberPosition)
        {
            // Any earlier line and bobber are removed first, so restarting does not stack a second
            // set.
            ClearFishingJobState();

            _jobState = CreateFishingJobState(fishNodeEntNetId, bobberPosition);
        }

        public void StopFishing()
        {
            ClearFishingJobState();
        }

        private void ClearFishingJobState()
        {
            // Clean up any resources if needed
            if(_fishingLineRenderer != null)
            {
                Destroy(_fishingLineRenderer.gameObject);
            }

            if(_bobberObject != null)
            {
                Destroy(_bobberObject);
            }

            _jobState = null;
        }

        private FishingJobState CreateFishingJobState(ulong fishNodeEntNetId, Vector2 bobberPosition)
        {
            var resFactory = Utility.UnitySingleton<ResourceManager>.Instance;
            var fishingMgr = Utility.UnitySingleton<FishingManager>.Instance;
            var worldMgr = Utility.UnitySingleton<WorldManager>.Instance;

            // Both objects are parented to the FishingManager rather than this entity, so
            // destroying the entity alone would not remove them; OnDestroy clears them.
            var lineObject = Instantiate(resFactory.FishingLinePrefab, fishingMgr.transform);
            _fishingLineRenderer = lineObject.GetComponent<LineRenderer>();

            _bobberObject = Instantiate(resFactory.FishingBobberPrefab, fishingMgr.transform);

            // Default fishing line socket to just entity transform
            _fishingLineSocket = transform;

            // Find a reasonable fishing line socket
            if (_netEnt.Equipment != null)
            {
                var lineSocket = _netEnt.Equipment.FindSocketInEquipment(ItemSlot.MainHand, "socket-fishing-line");
                if (lineSocket != null)
                {
                    _fishingLineSocket = lineSocket;
                }
            }

            // Start position will be the model-space for the bobber -> adjusted to terrain height
            Vector3 bobberPositionVec3 = new Vector3(bobberPosition.x, 0, bobberPosition.y);
            // Vector2 y maps to world Z; the height comes from the terrain at that point and 0.1
            // is added, e.g. ground height 12.0 puts the bobber at 12.1.
            bobberPositionVec3.y = worldMgr.Terrain.GetHeightAtPosition(bobberPositionVec3, true);
            bobberPositionVec3.y += 0.1f; // Minor offset on y to ensure visible on terrain

            _bobberObject.transform.position = bobberPositionVec3;

            // Point 0 stays at the bobber; point 1 is the socket end that Update keeps moving.
            _fishingLineRenderer.SetPosition(0, bobberPositionVec3);
            _fishingLineRenderer.SetPosition(1, _fishingLineSocket.position);

            return new FishingJobState()
            {
                FishNodeEntNetId = fishNodeEntNetId,
                BobberPosition = bobberPosition
            };
        }

        private void Update()
        {
            if(_jobState == null)
            {
                return;
            }

            // Every frame, update the line renderer
            _fishingLineRenderer.SetPosition(1, _fishingLineSocket.position);
        }
    }
}
