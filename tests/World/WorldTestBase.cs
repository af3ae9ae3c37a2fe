using System;
using Galrevia.World;
using Galrevia.World.Data;
using UnityEngine;
using WorldMap;

namespace Tests.World
{
    /// <summary>A fresh engine with the library's placeholder resources and a terrain object.</summary>
    public abstract class WorldTestBase : IDisposable
    {
        protected readonly GalreviaResources Resources;
        protected readonly TerrainComponent Terrain;

        protected WorldTestBase()
        {
            EngineHost.Reset();
            Resources = WorldMapScene.LoadResources();
            Terrain = WorldMapScene.CreateTerrain();
        }

        /// <summary>A map of size x size chunks at sea level 3 with one prop, map blip and audio source in chunk (0, 0).</summary>
        protected static GameTerrainData MakeMap(int size)
        {
            var map = new GameTerrainData(7, size, 3);
            GameTerrainChunkData chunk = map.Chunks[new Vector2Int(0, 0)];
            chunk.Props.Add(new GamePropData { ModelId = 0, Layer = PropLayer.Flora, PositionX = 3, PositionY = 7.5f, PositionZ = 4, RotationY = 90, ScaleX = 1, ScaleY = 2, ScaleZ = 1 });
            chunk.MapBlips.Add(new GameMapBlipData { IconId = 0, PositionX = 10, PositionY = 7.5f, PositionZ = 11 });
            chunk.AudioSources.Add(new AudioSourceData { AudioClipId = 0, PositionX = 20, PositionY = 1, PositionZ = 21, DistanceMin = 2, DistanceMax = 30, IsLooping = true });
            return map;
        }

        public void Dispose() => EngineHost.Reset();
    }
}
