/*
 * Applies fishing start and stop packets to the entities they name: each handler finds the fisher
 * in WorldManager's entity table, calls the entity's fisher component and plays a start or stop
 * sound at its position. Start also needs the fish node entity to exist and passes its net id and
 * the bobber position to the fisher. Any missing entity or missing fisher component drops the
 * packet with a warning, before any sound plays.
 */
using System.Collections.Generic;
using VelteTo.Attributes;
using VelteTo.Components;
using VelteTo.Network.Packets;
using VelteTo.Utility;
using UnityEngine;

namespace VelteTo.Managers
{
    [UnitySingleton(UnitySingletonAttribute.Type.ExistsInScene, true)]
    public class FishingManager : UnitySingleton<FishingManager>
    {
        private ResourceManager _resourceManager;
        
        private List<NetworkEntityComponent> _currentFishers = new();

        void Start()
        {
            // Fetched in Start, not Initialize; the sound calls below depend on it having run.
            _resourceManager = UnitySingleton<ResourceManager>.Instance;
        }
        
        public void HandleFishingStartPacket(NetworkPacket pckt)
        {
            var p = (FishingStartPacket)pckt;
            // The node is looked up first, so a missing node is reported even when the fisher is
            // missing too.
            if (!UnitySingleton<WorldManager>.Instance.Ents.TryGetValue(p.FishNodeEntNetId, out var fishNodeEnt))
            {
                Debug.LogWarning("[FishingManager] Failed to handle FishingStartPacket, fish node ent could not be found.");
                return;
            }
            
            if (!UnitySingleton<WorldManager>.Instance.Ents.TryGetValue(p.FisherEntNetId, out var fisherEnt))
            {
                Debug.LogWarning("[FishingManager] Failed to handle FishingStartPacket, fisher ent could not be found.");
                return;
            }
            
            var fisher = fisherEnt.Fisher;
            if (fisher != null)
            {
                Debug.Log($"[FishingManager] Net ent {p.FisherEntNetId} ({fisherEnt.name}) starting fishing on net ent {p.FishNodeEntNetId} ({fishNodeEnt.name})");
                // The bobber position is built from the packet's X and Z, the horizontal plane in
                // Unity, so X 3 and Z -2 give (3, -2); no height is passed.
                var bobberPosition = new Vector2(p.BobberPositionX, p.BobberPositionZ);
                fisher.StartFishing(p.FishNodeEntNetId, bobberPosition);
                
                _resourceManager.FishingStartAudioEvent.Play(fisher.transform.position, -1);
            }
            else
            {
                Debug.LogWarning($"[FishingManager] Failed to handle fishing start packet for net ent {p.FisherEntNetId} ({fisherEnt.name}) because that entity had no FisherComponent");
            }
        }

        public void HandleFishingStopPacket(NetworkPacket pckt)
        {
            var p = (FishingStopPacket)pckt;
            if (!UnitySingleton<WorldManager>.Instance.Ents.TryGetValue(p.FisherEntNetId, out var fisherEnt))
            {
                Debug.LogWarning("[FishingManager] Failed to handle FishingStopPacket, fisher ent could not be found");
                return;
            }
            
            var fisher = fisherEnt.Fisher;
            // Stopping does not need the fish node, only the fisher.
            if (fisher != null)
            {
                Debug.Log($"[FishingManager] Net ent {p.FisherEntNetId} ({fisherEnt.name}) stopped fishing");
                fisher.StopFishing();
                
                _resourceManager.FishingStopAudioEvent.Play(fisher.transform.position, -1);
            }
            else
            {
                Debug.LogWarning($"[FishingManager] Failed to handle fishing stop packet for net ent {p.FisherEntNetId} ({fisherEnt.name}) because that entity had no FisherComponent");
            }
        }

        public override void Initialize()
        {
        }
    }
}
