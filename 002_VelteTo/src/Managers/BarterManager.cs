/*
 * Drives the barter window that Initialize takes from UIManager: opening closes every other window
 * before filling and showing it, while close and item-move packets are passed to the window to
 * update the trade.
 */
using System;
using VelteTo.Attributes;
using VelteTo.Events;
using VelteTo.Network.Packets;
using VelteTo.UI;
using VelteTo.Utility;
using UnityEngine;

namespace VelteTo.Managers
{
    [UnitySingleton(UnitySingletonAttribute.Type.ExistsInScene, true)]
    public class BarterManager : UnitySingleton<BarterManager>
    {
        private BarterUIComponent _barterUi;
        
        public void HandleBarterOpenPacket(NetworkPacket pckt)
        {
            var p = (BarterOpenPacket)pckt;

            var ourUi = UnitySingleton<UIManager>.Instance;
            ourUi.CloseAllOpenWindows();
            _barterUi.Init(p);
            ourUi.OpenWindow(_barterUi);
        }

        public void HandleBarterClosePacket(NetworkPacket pckt)
        {
            var p = (BarterClosePacket)pckt;
            
            Debug.Log("[BarterManager] Handling BarterClosePacket with status " + Enum.GetName(typeof(BarterCloseStatus), p.Status));
            
            _barterUi.HandleBarterClosePacket(p);
        }
        
        public void HandleBarterMoveItemPacket(NetworkPacket pckt)
        {
            var p = (BarterMoveItemPacket)pckt;
            // Coin offers are refreshed before the item moves, and each (source index, target
            // index, quantity) entry in Moved is then applied in order within the single source
            // area the packet names, so one packet can move several stacks out of one area.
            _barterUi.UpdateCoinOffers(p.NewShopperCoinOffer, p.NewShopCoinOffer);
            foreach (var (srcIndex, tgtIndex, quantity) in p.Moved)
            {
                _barterUi.MoveItem(p.SrcArea, srcIndex, tgtIndex, quantity);
            }
        }

        public override void Initialize()
        {
            _barterUi = UnitySingleton<UIManager>.Instance.BarterUI;
        }
    }
}
