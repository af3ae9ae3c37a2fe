/*
 * Handles cooking packets for the cooking window taken from UIManager in Initialize. Opening needs
 * the station entity named in the packet to exist in WorldManager's entity table; the window is
 * then filled with that station, the cookware and ingredient slots and the skill, and opened.
 * Close shuts the window, and add, remove, begin and finish packets are passed to the window.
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
    public class CookingManager : UnitySingleton<CookingManager>
    {
        private CookingUIComponent _cookingUi;
        
        public void HandleCookingOpenPacket(NetworkPacket pckt)
        {
            var p = (CookingOpenPacket)pckt;
            // An unknown station net id drops the whole packet after a warning, and nothing is
            // initialized or opened.
            if (!UnitySingleton<WorldManager>.Instance.Ents.TryGetValue(p.StationEntNetId, out var stationEnt))
            {
                Debug.LogWarning("[CookingManager] Failed to handle CookingOpenPacket, station ent could not be found.");
                return;
            }
            
            _cookingUi.Init(stationEnt, p.CookwareSlots, p.IngredientSlots, p.Skill);
            UnitySingleton<UIManager>.Instance.OpenWindow(_cookingUi);
        }

        public void HandleCookingClosePacket(NetworkPacket pckt)
        {
            // The close packet carries nothing this handler reads.
            UnitySingleton<UIManager>.Instance.CloseWindow(_cookingUi);
        }
        
        public void HandleCookingAddItemPacket(NetworkPacket pckt)
        {
            var p = (CookingAddItemPacket)pckt;
            _cookingUi.HandleCookingAddItemPacket(p);
        }
        
        public void HandleCookingRemoveItemPacket(NetworkPacket pckt)
        {
            var p = (CookingRemoveItemPacket)pckt;
            _cookingUi.HandleCookingRemoveItemPacket(p);
        }
        
        public void HandleCookingBeginPacket(NetworkPacket pckt)
        {
            var p = (CookingBeginPacket)pckt;
            _cookingUi.HandleCookingBeginPacket(p);
        }
        
        public void HandleCookingFinishPacket(NetworkPacket pckt)
        {
            var p = (CookingFinishPacket)pckt;
            _cookingUi.HandleCookingFinishPacket(p);
        }
        
        public override void Initialize()
        {
            _cookingUi = UnitySingleton<UIManager>.Instance.CookingUI;
        }
    }
}
