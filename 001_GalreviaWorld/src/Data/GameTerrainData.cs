/*
 * Holds a whole terrain map and converts it to and from a binary layout of big-endian
 * fixed-width fields, counts and strings through BincodeWriter and BincodeReader. The constructor
 * builds a Size × Size grid of default chunks, with an empty entity list and a new ZoneData.
 * Serialize writes the header, every chunk in row order, the entities taken from live
 * EntityComponents, and then the zones. Deserialize reads the same fields in the same order and
 * rebuilds the object. Any field added, removed or reordered must change in both methods together,
 * or every later read lands on the wrong bytes.
 */
using System;
using System.Collections.Generic;
using Galrevia.World.Data;
using UnityEngine;
using Galrevia.World.Utility;

namespace Galrevia.World.Data
{
    /// <summary>
    /// Holds a tile's four corner heights as bytes, with corners named as in MeshGenerator's quads.
    /// </summary>
    public struct TileHeightData
    {
        public byte bl;
        public byte br;
        public byte tl;
        public byte tr;
        
        /// <summary>
        /// The sum is an int, so it cannot wrap: at most 4 × 255 = 1020, which divides to 255.
        /// Integer division truncates, so heights 5, 5, 6, 6 give 22 / 4 = 5.
        /// </summary>
        public int AverageHeight => ((bl + br + tl + tr) / 4);
    }
    
    public class GameTerrainData
    {
        public uint Version { get; set; }
        /// <summary>
        /// Size is the number of chunks along each side of the grid, not a count of tiles.
        /// </summary>
        public int Size { get; set; }
        public byte SeaLevel { get; set; }
        
        /// <summary>
        /// Each key holds the same x and y as its chunk's X and Y.
        /// </summary>
        public Dictionary<Vector2Int, GameTerrainChunkData> Chunks { get; set; }
        public List<GameEntityData> Entities { get; set; }

        public ZoneData Zones { get; set; }

        public GameTerrainData(uint version, int size, int seaLevel)
        {
            Version = version;
            Size = size;

            // seaLevel is clamped to 0–255 before the cast to byte, so 300 becomes 255 and -4
            // becomes 0 instead of wrapping.
            SeaLevel = (byte) Mathf.Clamp(seaLevel, 0, 255);

            Chunks = new Dictionary<Vector2Int, GameTerrainChunkData>();
            
            // Fills the grid with y in the outer loop. For example, Size 4 gives 16 chunks of 256
            // tiles each. A Size of 0 or less leaves the dictionary empty.
            for (int cY = 0; cY < Size; cY++)
            {
                for (int cX = 0; cX < Size; cX++)
                {
                    Vector2Int coord = new Vector2Int(cX, cY);
                    GameTerrainChunkData chunk = new GameTerrainChunkData(
                        x: cX,
                        y: cY,
                        zoneId: 0
                    );
                    
                    Chunks.Add(coord, chunk);
                }
            }

            Entities = new List<GameEntityData>();
            Zones = new ZoneData();
        }

        /// <summary>
        /// The entity records come from ents through GetFullData, not from the Entities property.
        /// This means a map loaded by Deserialize writes out only the entities passed in here.
        /// </summary>
        public void Serialize(out List<byte> bytes, IReadOnlyList<EntityComponent> ents)
        {
            bytes = new List<byte>();
            BincodeWriter writer = new BincodeWriter(bytes);
            
            writer.WriteUInt32(Version);
            writer.WriteInt32(Size);
            writer.WriteUInt8(SeaLevel);
            
            // The count is taken from the dictionary, while the loop visits every (x, y) in the
            // Size × Size grid. Chunks[...] throws KeyNotFoundException if a grid cell has no
            // chunk.
            writer.WriteUInt64((ulong) Chunks.Count);
            for (int y = 0; y < Size; y++)
            {
                for (int x = 0; x < Size; x++)
                {
                    GameTerrainChunkData chunk = Chunks[new Vector2Int(x, y)];
                    writer.WriteInt32(x);
                    writer.WriteInt32(y);
                    writer.WriteUInt64(chunk.ZoneId);
                    
                    // Every list is written as a u64 count followed by its elements. A default
                    // heightmap is 8 + 256 × 4 = 1032 bytes, with corners in bl, br, tl, tr order.
                    writer.WriteUInt64((ulong) chunk.Heightmap.Count);
                    foreach (TileHeightData tile in chunk.Heightmap)
                    {
                        writer.WriteUInt8(tile.bl);
                        writer.WriteUInt8(tile.br);
                        writer.WriteUInt8(tile.tl);
                        writer.WriteUInt8(tile.tr);
                    }

                    writer.WriteUInt64((ulong) chunk.Walkmap.Count);
                    foreach (byte walktile in chunk.Walkmap)
                    {
                        writer.WriteUInt8(walktile);
                    }
                    
                    writer.WriteUInt64((ulong) chunk.Paintmap.Count);
                    foreach (byte paintTile in chunk.Paintmap)
                    {
                        writer.WriteUInt8(paintTile);
                    }
                    
                    writer.WriteUInt64((ulong) chunk.Props.Count);
                    foreach (GamePropData prop in chunk.Props)
                    {
                        // Each prop record is a u16 model id, the layer as one byte, then
                        // position, rotation and scale as nine floats: 39 bytes in all.
                        writer.WriteUInt16(prop.ModelId);
                        writer.WriteUInt8((byte) prop.Layer);
                        writer.WriteFloat(prop.PositionX);
                        writer.WriteFloat(prop.PositionY);
                        writer.WriteFloat(prop.PositionZ);
                        writer.WriteFloat(prop.RotationX);
                        writer.WriteFloat(prop.RotationY);
                        writer.WriteFloat(prop.RotationZ);
                        writer.WriteFloat(prop.ScaleX);
                        writer.WriteFloat(prop.ScaleY);
                        writer.WriteFloat(prop.ScaleZ);
                    }
                    
                    writer.WriteUInt64((ulong) chunk.MapBlips.Count);
                    foreach (GameMapBlipData mapBlip in chunk.MapBlips)
                    {
                        // Each blip record is an i64 icon id and three position floats.
                        writer.WriteInt64(mapBlip.IconId);
                        writer.WriteFloat(mapBlip.PositionX);
                        writer.WriteFloat(mapBlip.PositionY);
                        writer.WriteFloat(mapBlip.PositionZ);
                    }
                    
                    writer.WriteUInt64((ulong) chunk.AudioSources.Count);
                    foreach (AudioSourceData audioSource in chunk.AudioSources)
                    {
                        // Each audio source record is an i64 clip id, position, minimum and
                        // maximum distance, then the looping flag.
                        writer.WriteInt64(audioSource.AudioClipId);
                        writer.WriteFloat(audioSource.PositionX);
                        writer.WriteFloat(audioSource.PositionY);
                        writer.WriteFloat(audioSource.PositionZ);
                        writer.WriteFloat(audioSource.DistanceMin);
                        writer.WriteFloat(audioSource.DistanceMax);
                        writer.WriteBool(audioSource.IsLooping);
                    }
                }
            }

            writer.WriteUInt64((ulong) ents.Count);
            foreach (EntityComponent entity in ents)
            {
                GameEntityData ent = entity.GetFullData();
                // Both strings come first, then the nine transform floats in the same order as for
                // props.
                writer.WriteString(ent.ResourceName);
                writer.WriteString(ent.DataString);
                writer.WriteFloat(ent.PositionX);
                writer.WriteFloat(ent.PositionY);
                writer.WriteFloat(ent.PositionZ);
                writer.WriteFloat(ent.RotationX);
                writer.WriteFloat(ent.RotationY);
                writer.WriteFloat(ent.RotationZ);
                writer.WriteFloat(ent.ScaleX);
                writer.WriteFloat(ent.ScaleY);
                writer.WriteFloat(ent.ScaleZ);
            }
            
            // The zone id counter is written before the entry count. Each entry then writes its
            // fields in the order Deserialize reads them back.
            writer.WriteUInt64(Zones.ZoneIdCounter);
            
            writer.WriteUInt64((ulong) Zones.Entries.Count);
            foreach (ZoneData.ZoneDataEntry zone in Zones.Entries)
            {
                writer.WriteUInt64(zone.Id);
                writer.WriteString(zone.Name);
                writer.WriteUInt64(zone.ParentZoneId);
                writer.WriteUInt8(zone.MusicTrackId);
                writer.WriteUInt8(zone.AmbienceId);
                writer.WriteFloat(zone.ColorR);
                writer.WriteFloat(zone.ColorG);
                writer.WriteFloat(zone.ColorB);
                writer.WriteBool(zone.IsRestZone);
            }
        }

        /// <summary>
        /// Reads fields strictly in the order Serialize wrote them. The chunk coordinates come from
        /// the file, not from the loop index.
        /// </summary>
        public static GameTerrainData Deserialize(byte[] bytes)
        {
            BincodeReader reader = new BincodeReader(bytes);
            
            uint version = reader.ReadUInt32();
            int size = reader.ReadInt32();
            byte seaLevel = reader.ReadUInt8();
            
            Dictionary<Vector2Int, GameTerrainChunkData> chunks = new Dictionary<Vector2Int, GameTerrainChunkData>();
            // Builds the chunk dictionary from the file. Two chunks with the same (x, y) make
            // Dictionary.Add throw ArgumentException.
            ulong chunkCount = reader.ReadUInt64();
            for (ulong i = 0; i < chunkCount; i++)
            {
                int x = reader.ReadInt32();
                int y = reader.ReadInt32();
                ulong zoneId = reader.ReadUInt64();
            
                List<TileHeightData> heightmap = new List<TileHeightData>();
                // Four bytes are read per tile.
                ulong tileCount = reader.ReadUInt64();
                for (ulong j = 0; j < tileCount; j++)
                {
                    heightmap.Add(new TileHeightData
                    {
                        bl = reader.ReadUInt8(),
                        br = reader.ReadUInt8(),
                        tl = reader.ReadUInt8(),
                        tr = reader.ReadUInt8(),
                    });
                }
            
                List<byte> walkmap = new List<byte>();
                ulong walkCount = reader.ReadUInt64();
                for (ulong j = 0; j < walkCount; j++)
                {
                    walkmap.Add(reader.ReadUInt8());
                }
            
                List<byte> paintmap = new List<byte>();
                ulong paintCount = reader.ReadUInt64();
                for (ulong j = 0; j < paintCount; j++)
                {
                    paintmap.Add(reader.ReadUInt8());
                }
            
                List<GamePropData> props = new List<GamePropData>();
                ulong propCount = reader.ReadUInt64();
                for (ulong j = 0; j < propCount; j++)
                {
                    // C# evaluates object-initializer members in the order they are written, so
                    // this order is the byte order. Swapping two lines here would swap the fields
                    // they receive.
                    props.Add(new GamePropData()
                    {
                        ModelId = reader.ReadUInt16(),
                        Layer = (PropLayer) reader.ReadUInt8(),
                        PositionX = reader.ReadFloat(),
                        PositionY = reader.ReadFloat(),
                        PositionZ = reader.ReadFloat(),
                        RotationX = reader.ReadFloat(),
                        RotationY = reader.ReadFloat(),
                        RotationZ = reader.ReadFloat(),
                        ScaleX = reader.ReadFloat(),
                        ScaleY = reader.ReadFloat(),
                        ScaleZ = reader.ReadFloat()
                    });
                }
            
                List<GameMapBlipData> mapBlips = new List<GameMapBlipData>();
                ulong mapBlipCount = reader.ReadUInt64();
                for (ulong j = 0; j < mapBlipCount; j++)
                {
                    mapBlips.Add(new GameMapBlipData()
                    {
                        IconId = reader.ReadInt64(),
                        PositionX = reader.ReadFloat(),
                        PositionY = reader.ReadFloat(),
                        PositionZ = reader.ReadFloat(),
                    });
                }
            
                List<AudioSourceData> audioSources = new List<AudioSourceData>();
                ulong audioSourceCount = reader.ReadUInt64();
                for (ulong j = 0; j < audioSourceCount; j++)
                {
                    audioSources.Add(new AudioSourceData()
                    {
                        AudioClipId = reader.ReadInt64(),
                        PositionX = reader.ReadFloat(),
                        PositionY = reader.ReadFloat(),
                        PositionZ = reader.ReadFloat(),
                        DistanceMin = reader.ReadFloat(),
                        DistanceMax = reader.ReadFloat(),
                        IsLooping = reader.ReadBool()
                    });
                }

                GameTerrainChunkData chunk = new GameTerrainChunkData(
                    x, y, 
                    heightmap, 
                    walkmap, 
                    paintmap, 
                    props, 
                    mapBlips,
                    audioSources,
                    zoneId
                );
                
                chunks.Add(new Vector2Int(x, y), chunk);
            }
            
            List<GameEntityData> entities = new List<GameEntityData>();
            ulong entityCount = reader.ReadUInt64();
            for (ulong i = 0; i < entityCount; i++)
            {
                entities.Add(new GameEntityData()
                {
                    ResourceName = reader.ReadString(),
                    DataString = reader.ReadString(),
                    PositionX = reader.ReadFloat(),
                    PositionY = reader.ReadFloat(),
                    PositionZ = reader.ReadFloat(),
                    RotationX = reader.ReadFloat(),
                    RotationY = reader.ReadFloat(),
                    RotationZ = reader.ReadFloat(),
                    ScaleX = reader.ReadFloat(),
                    ScaleY = reader.ReadFloat(),
                    ScaleZ = reader.ReadFloat()
                });
            }
            
            ZoneData zones = new ZoneData();
            // Entries is cleared first, so after loading only the zones from the file remain,
            // whatever a new ZoneData starts with.
            zones.Entries.Clear();
            zones.ZoneIdCounter = reader.ReadUInt64();
            
            ulong zoneEntryCount = reader.ReadUInt64();
            for (ulong i = 0; i < zoneEntryCount; i++)
            {
                zones.Entries.Add(new ZoneData.ZoneDataEntry()
                {
                    Id = reader.ReadUInt64(),
                    Name = reader.ReadString(),
                    ParentZoneId = reader.ReadUInt64(),
                    MusicTrackId = reader.ReadUInt8(),
                    AmbienceId = reader.ReadUInt8(),
                    ColorR = reader.ReadFloat(),
                    ColorG = reader.ReadFloat(),
                    ColorB = reader.ReadFloat(),
                    IsRestZone = reader.ReadBool()
                });
            }
            
            // The constructor first builds a default Size × Size grid, then the initializer
            // replaces Chunks, Entities and Zones with the loaded ones. The byte seaLevel passes
            // through the clamp unchanged.
            return new GameTerrainData(version, size, seaLevel)
            {
                Chunks = chunks,
                Entities = entities,
                Zones = zones
            };
        }
    }
}
