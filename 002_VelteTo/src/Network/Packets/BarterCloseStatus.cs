/*
 * Why the server answers a barter close request.
 */
namespace VelteTo.Network.Packets
{
    public enum BarterCloseStatus : byte
    {
        ErrorNotEnoughInventorySpace,
        ErrorNotEnoughCoins,
    }
}
