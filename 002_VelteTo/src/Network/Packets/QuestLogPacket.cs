/*
 * Decodes the quest log, id 93, as a UInt64 count followed by that many entries. Each entry is a
 * quest resource id as Int64, a name string and a one-byte completion state.
 */
using System.Collections.Generic;

namespace VelteTo.Network.Packets;

public class QuestLogPacket : NetworkPacket
{
    public override byte PacketId => 93;

    public List<(long, string, QuestCompletionState)> Quests { get; set; }

    public override void Serialize(NetworkBufferWriter writer)
    {
    }

    public static QuestLogPacket Deserialize(NetworkBufferReader reader)
    {
        ulong questCount = reader.ReadUInt64();

        List<(long, string, QuestCompletionState)> quests = new List<(long, string, QuestCompletionState)>();

        for (ulong i = 0; i < questCount; i++)
        {
            long resId = reader.ReadInt64();
            string name = reader.ReadString();
            // The byte is cast without a range check, so values outside the named
            // QuestCompletionState members pass through unchanged.
            QuestCompletionState state = (QuestCompletionState)reader.ReadUInt8();

            quests.Add((resId, name, state));
        }

        return new QuestLogPacket
        {
            Quests = quests
        };
    }
}
