/*
 * Holds one map chunk: its grid position, a zone id, three per-tile lists and lists of props, map
 * blips and audio sources. The short constructor builds a fresh chunk. The long one takes back
 * everything GameTerrainData.Deserialize reads.
 */
using System.Collections.Generic;
using UnityEngine;
using Galrevia.World.Data;

namespace Galrevia.World.Data;

public class GameTerrainChunkData
{
    public int X { get; set; }
    public int Y { get; set; }
    public ulong ZoneId { get; set; }
    
    public List<TileHeightData> Heightmap { get; set; } = new();
    public List<byte> Walkmap { get; set; } = new();
    public List<byte> Paintmap { get; set; } = new();
    
    public List<GamePropData> Props { get; set; } = new();
    public List<GameMapBlipData> MapBlips { get; set; } = new();
    public List<AudioSourceData> AudioSources { get; set; } = new();

    public GameTerrainChunkData(int x, int y, ulong zoneId)
    {
        X = x;
        Y = y;
        
        // Each per-tile list gets one entry per tile, and index i means the same tile in all
        // three. A new chunk is flat at height 5 with walk and paint values of 1. Props, blips and
        // audio sources keep their empty initial lists.
        int tileCount = 256;
        
        List<TileHeightData> heightmap = new List<TileHeightData>();
        for (int i = 0; i < tileCount; i++)
        {
            heightmap.Add(new TileHeightData
            {
                bl = 5,
                br = 5,
                tl = 5,
                tr = 5
            });
        }

        List<byte> walkmap = new List<byte>();
        for (int i = 0; i < tileCount; i++)
        {
            walkmap.Add(1);
        }
        
        List<byte> paintmap = new List<byte>();
        for (int i = 0; i < tileCount; i++)
        {
            paintmap.Add(1);
        }

        Heightmap = heightmap;
        Walkmap = walkmap;
        Paintmap = paintmap;
        ZoneId = zoneId;
    }
    
    /// <summary>
    /// Stores the passed lists by reference without checking their lengths. A file with other tile
    /// counts therefore loads exactly as it was written.
    /// </summary>
    public GameTerrainChunkData(
        int x, 
        int y, 
        List<TileHeightData> heightmap, 
        List<byte> walkmap,
        List<byte> paintmap,
        List<GamePropData> props,
        List<GameMapBlipData> mapBlips,
        List<AudioSourceData> audioSources,
        ulong zoneId
    )
    {
        X = x;
        Y = y;
        
        Heightmap = heightmap;
        Walkmap = walkmap;
        Paintmap = paintmap;
        
        Props = props;
        MapBlips = mapBlips;
        AudioSources = audioSources;
        
        ZoneId = zoneId;
    }
}
