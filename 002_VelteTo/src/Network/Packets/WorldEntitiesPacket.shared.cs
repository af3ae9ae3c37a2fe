/*
 * Decodes a per-chunk entity update, id 29. The packet holds two Int32 chunk coordinates, a
 * counted list of entity records, a counted list of removed entity ids and a trailing full-sync
 * flag. Each entity record is an EntityData: its network id, then a counted list of states.
 * EntityState.Deserialize reads both the id and the body of each state.
 */
using System.Collections.Generic;
using UnityEngine;

namespace VelteTo.Network.Packets;

public class EntityData
{
    public ulong EntNetId { get; set; }
    public List<(uint, EntityState)> State { get; set; }


    public static EntityData Deserialize(NetworkBufferReader reader)
    {
        ulong entNetId = reader.ReadUInt64();
        ulong listLen = reader.ReadUInt64();

        List<(uint, EntityState)> entityStates = new List<(uint, EntityState)>();

        for (ulong i = 0; i < listLen; i++)
        {
            // dont need to read the id, it will be done in the call
            var state = EntityState.Deserialize(reader);
            // A state whose second item is null stops decoding. The error is logged with the state
            // id, the whole entity returns null, and the rest of its states stay unread.
            if (state.Item2 is null)
            {
                Debug.LogError($"Failed to deserialize EntityState! stateId was {state.Item1}");
                return null;
            }
            
            entityStates.Add(state);
        }

        return new EntityData()
        {
            EntNetId = entNetId,
            State = entityStates
            
        };
    }
}

public class WorldEntitiesPacket : NetworkPacket
{
    public override byte PacketId => 29;

    public Vector2Int ChunkCoords
    {
        get;
        private set;
    }

    public List<EntityData> Ents
    {
        get;
        private set;
    }

    public List<ulong> RemovedEnts
    {
        get;
        private set;
    }
    
    public bool IsFullSync
    {
        get;
        private set;
    }

    public override void Serialize(NetworkBufferWriter writer)
    {
    }

    public static WorldEntitiesPacket Deserialize(NetworkBufferReader reader)
    {
        // Read Chunk Coords
        var cX = reader.ReadInt32();
        var cY = reader.ReadInt32();

        // The counts are UInt64, and a count of zero produces an empty Ents or RemovedEnts list.
        var listLen = reader.ReadUInt64();

        List<EntityData> tData = new List<EntityData>();

        for (ulong i = 0; i < listLen; i++)
        {
            tData.Add(EntityData.Deserialize(reader));
        }

        listLen = reader.ReadUInt64();
        List<ulong> rData = new List<ulong>();
        
        for (ulong i = 0; i < listLen; i++)
        {
            rData.Add(reader.ReadUInt64());
        }

        // IsFullSync is read only after both lists, so it lands on the right byte only if every
        // entity and removed id before it was consumed exactly.
        bool isFullSync = reader.ReadBool();

        return new WorldEntitiesPacket()
        {
            ChunkCoords = new Vector2Int(cX, cY),
            Ents = tData,
            RemovedEnts = rData,
            IsFullSync = isFullSync
        };
    }
}
