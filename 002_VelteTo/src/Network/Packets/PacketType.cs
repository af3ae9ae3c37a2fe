/*
 * Packet ids of the packets that name theirs through this enum; the other packets write the id as a number.
 * The ids of incoming packets are the cases of NetworkManager.DeserializePacket. The bank and barter
 * requests here take ids that no packet uses.
 */
namespace VelteTo.Network.Packets
{
    public enum PacketType : byte
    {
        Attack = 11,
        BarterCloseRequest = 44,
        BarterClose = 45,
        BarterMoveItem = 47,
        BankInventoryOpen = 65,
        BankInventoryClose = 66,
        BankInventoryDepositRequest = 67,
        BankInventoryDeposit = 68,
        BankInventoryWithdrawRequest = 69,
        BankInventoryWithdraw = 70,
        BankInventoryCloseRequest = 71,
        BankInventoryDepositAllRequest = 79,
        BankInventoryItemMoveRequest = 87,
        AnimatorSetBool = 96,
    }
}
