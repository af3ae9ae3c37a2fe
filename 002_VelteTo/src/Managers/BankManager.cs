/*
 * Routes bank packets to the bank inventory window that Initialize takes from UIManager: open
 * fills the window with the packet's items and bank size and then opens it, close shuts it, and
 * deposits and withdrawals are passed to the window to apply.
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
    public class BankManager : UnitySingleton<BankManager>
    {
        private BankInventoryUIComponent _bankUi;
        
        public void HandleBankInventoryOpenPacket(NetworkPacket pckt)
        {
            // The direct cast throws InvalidCastException when given any other packet type.
            var p = (BankInventoryOpenPacket)pckt;
            _bankUi.Init(p.Items, p.BankSize);
            UnitySingleton<UIManager>.Instance.OpenWindow(_bankUi);
        }

        public void HandleBankInventoryClosePacket(NetworkPacket pckt)
        {
            UnitySingleton<UIManager>.Instance.CloseWindow(_bankUi);
        }

        public void HandleBankInventoryDepositPacket(NetworkPacket pckt)
        {
            var p = (BankInventoryDepositPacket)pckt;
            _bankUi.HandleBankInventoryDepositPacket(p);
        }

        public void HandleBankInventoryWithdrawPacket(NetworkPacket pckt)
        {
            var p = (BankInventoryWithdrawPacket)pckt;
            _bankUi.HandleBankInventoryWithdrawPacket(p);
        }

        public override void Initialize()
        {
            // Every handler reads this field, so Initialize must have run before any bank packet
            // is handled.
            _bankUi = UnitySingleton<UIManager>.Instance.BankUI;
        }
    }
}
