/*
 * Builds a move request with id 4 carrying one destination, written as the X float then the Y
 * float.
 */
using UnityEngine;

namespace VelteTo.Network.Packets;

public class MoveRequestPacket : NetworkPacket
{
    public override byte PacketId => 4;

    public float X { get; set; }
    public float Y { get; set; }

    public override void Serialize(NetworkBufferWriter writer)
    {
        writer.WriteFloat(X);
        writer.WriteFloat(Y);
    }
}
