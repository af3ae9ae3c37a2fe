/*
 * Decodes one quest's details, id 95: first the description string, then a UInt64 line count and
 * that many journal strings, kept in order.
 */
using System.Collections.Generic;

namespace VelteTo.Network.Packets;

public class QuestPacket : NetworkPacket
{
    public override byte PacketId => 95;

    public string Description {get;set;}
    public List<string> JournalLines {get;set;}

    public override void Serialize(NetworkBufferWriter writer)
    {
    }

    public static QuestPacket Deserialize(NetworkBufferReader reader)
    {
        string description = reader.ReadString();
        // A count of zero leaves JournalLines empty, not null.
        ulong lineCount = reader.ReadUInt64();

        List<string> journalLines = new List<string>();

        for (ulong i = 0; i < lineCount; i++)
        {
            journalLines.Add(reader.ReadString());
        }

        return new QuestPacket
        {
            Description = description,
            JournalLines = journalLines
        };
    }
}
