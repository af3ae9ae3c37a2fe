/*
 * Builds the login request, id 1, writing Email and then EncryptedPassword as strings in that
 * order.
 */
namespace VelteTo.Network.Packets;

public class LoginPacket : NetworkPacket
{
    public override byte PacketId => 1;

    public string Email { get; set; }
    public string EncryptedPassword { get; set; }

    public override void Serialize(NetworkBufferWriter writer)
    {
        writer.WriteString(Email);
        writer.WriteString(EncryptedPassword);
    }

}
