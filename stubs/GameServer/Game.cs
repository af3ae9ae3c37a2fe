// Stand-in of the game's server: what a logged-in player does.
using VelteTo.Network;

namespace GameServer
{
    public partial class Session
    {
        private partial bool HandleGame(byte packetId, NetworkBufferReader reader)
        {
            return false;
        }
    }
}
