/*
 * Decodes one dialog screen. It reads the speaking entity's 64-bit network id, then a
 * count-prefixed list of text lines, then a count-prefixed list of response option strings.
 */
using System.Collections.Generic;

namespace VelteTo.Network.Packets
{
    public class DialogPacket : NetworkPacket
    {
        public override byte PacketId => 58;

        public ulong EntNetId { get; set; }
        public List<string> Lines { get; set; }
        public List<string> ResponseOptions { get; set; }

        public override void Serialize(NetworkBufferWriter writer)
        {
        }

        public static DialogPacket Deserialize(NetworkBufferReader reader)
        {
            var entNetId = reader.ReadUInt64();

            List<string> lines = new List<string>();
            // Each list starts with a 64-bit count. For example, 2, "a", "b", then 0 yields two
            // lines and an empty option list. ResponseOptions is then empty but not null.
            var numLines = reader.ReadUInt64();
            for (ulong i = 0; i < numLines; i++)
            {
                lines.Add(reader.ReadString());
            }

            List<string> responseOptions = new List<string>();
            var numOptions = reader.ReadUInt64();
            for (ulong i = 0; i < numOptions; i++)
            {
                responseOptions.Add(reader.ReadString());
            }

            return new DialogPacket
            {
                EntNetId = entNetId,
                Lines = lines,
                ResponseOptions = responseOptions
            };
        }
    }
}
