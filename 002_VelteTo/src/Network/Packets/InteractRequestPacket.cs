/*
 * Builds an interaction request with id 11. It writes the target entity's network id as UInt64,
 * then the interaction type narrowed to one byte.
 */
using VelteTo.Network;
using UnityEngine;

namespace VelteTo.Network.Packets;

public class InteractRequestPacket : NetworkPacket
{
    public override byte PacketId => 11;

    public ulong TargetEntNetId { get; set; }
    public InteractionType interactionType {get; set;}

    public override void Serialize(NetworkBufferWriter writer)
    {
        writer.WriteUInt64(TargetEntNetId);
        writer.WriteUInt8((byte)interactionType);
    }
}
