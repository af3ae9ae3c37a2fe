/*
 * Decodes the login reply, which also uses id 1: a status byte cast to LoginResponseStatus, then
 * PlayerId as a UInt64. Serialize writes nothing.
 */
namespace VelteTo.Network.Packets;

public class LoginResponsePacket : NetworkPacket
{
    public override byte PacketId => 1;
    
    public LoginResponseStatus Status { get; set; }
    public ulong PlayerId { get; set; }

    public override void Serialize(NetworkBufferWriter writer)
    {
    }

    public static LoginResponsePacket Deserialize(NetworkBufferReader reader) => new LoginResponsePacket()
    {
        Status = (LoginResponseStatus)reader.ReadUInt8(),
        PlayerId = reader.ReadUInt64(),
    };
}
