/*
 * The world library's own calls, start to end: make a map, build its terrain, query and edit it,
 * place entities, save it, load it back and build it again, printing what each step gives.
 * Usage: dotnet run --project examples/WorldMap [map file]
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Galrevia.World;
using Galrevia.World.Data;
using Galrevia.World.Utility;
using UnityEngine;

namespace WorldMap
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            string path = args.Length > 0 ? args[0] : "worldmap.cwrld";
            GalreviaResources resources = WorldMapScene.LoadResources();

            // Make: a 2 x 2 chunk map at sea level 3 with a prop, a map blip, an ambient sound and a zone.
            var map = new GameTerrainData(1, 2, 3);
            GameTerrainChunkData first = map.Chunks[new Vector2Int(0, 0)];
            first.Props.Add(new GamePropData { ModelId = 0, Layer = PropLayer.Decoration, PositionX = 6, PositionY = 7.5f, PositionZ = 6, ScaleX = 1, ScaleY = 1, ScaleZ = 1 });
            first.MapBlips.Add(new GameMapBlipData { IconId = 0, PositionX = 20, PositionY = 7.5f, PositionZ = 20 });
            first.AudioSources.Add(new AudioSourceData { AudioClipId = 0, PositionX = 30, PositionZ = 30, DistanceMin = 1, DistanceMax = 20, IsLooping = true });
            map.Zones.Entries.Add(new ZoneData.ZoneDataEntry { Id = map.Zones.ZoneIdCounter++, Name = "Harbour", MusicTrackId = 1, ColorR = 0.2f, ColorG = 0.4f, ColorB = 0.8f });
            Console.WriteLine($"Made a map: version {map.Version}, {map.Size} x {map.Size} chunks ({map.Chunks.Count}), sea level {map.SeaLevel}, {map.Zones.Entries.Count} zones");

            // Build: every chunk within the view distance gets its surface and side meshes.
            TerrainComponent terrain = WorldMapScene.CreateTerrain();
            terrain.Initialize(map, resources, 1);
            Report(terrain, "Built");

            // Query.
            var centre = new Vector3(24f, 0f, 24f);
            Console.WriteLine($"Height at {centre}: {terrain.GetHeightAtPosition(centre)}; tile {terrain.WorldPositionToTileCoords(centre)} in chunk {terrain.WorldPositionToChunkCoords(centre)}");
            TerrainTile tile = terrain.GetTile(new Vector2Int(8, 8));
            Console.WriteLine($"Tile (8, 8): corners {tile.bl} {tile.br} {tile.tl} {tile.tr}, centre {tile.Center}, flat {tile.IsFlat}");

            // Edit: raise a hill, lift a corner with the slope kept, dig below the sea, smooth, paint and zone.
            terrain.SetTileHeight(new Vector2Int(8, 8), 9);
            terrain.AddTileHeight(new Vector2Int(9, 8), TileSelectionArea.BottomLeft, 3);
            terrain.SmoothTiles();
            terrain.SetTileHeight(new Vector2Int(20, 20), 1);
            terrain.WriteToPaintmap(new Vector2Int(8, 8), 2);
            terrain.GetChunk(1, 1).SetZoneId(1);
            terrain.GenerateWalkmap();
            terrain.ReconstructDirtyChunks();
            tile = terrain.GetTile(new Vector2Int(9, 8));
            Console.WriteLine($"After editing: height at {centre} is {terrain.GetHeightAtPosition(centre)}; tile (9, 8) corners {tile.bl} {tile.br} {tile.tl} {tile.tr}; " +
                              $"tile (20, 20) walkable {terrain.GetChunk(1, 1).GetTileWalkability(4, 4)}; tile (8, 8) paint {terrain.GetChunk(0, 0).GetTilePaint(8, 8)}");
            Report(terrain, "Rebuilt");

            // Entities placed in the world, shown or hidden with their chunk.
            terrain.Entities.Initialize(map, terrain);
            terrain.Entities.CreateEntity("npc-harbourmaster", "{\"dialog\":7}", new Vector3(70f, 7.5f, 70f), new Vector3(0f, 90f, 0f), Vector3.one);
            terrain.SetVisibleChunkRegion(new Vector2Int(1, 1));
            Console.WriteLine($"Entities: {terrain.Entities.Ents.Count}, active {terrain.Entities.Ents.Count(e => e.gameObject.activeSelf)} with view on chunk (1, 1)");

            // Save and load.
            GameTerrainData full = terrain.GetFullData();
            full.Serialize(out List<byte> bytes, terrain.Entities.Ents);
            File.WriteAllBytes(path, bytes.ToArray());
            GameTerrainData loaded = GameTerrainData.Deserialize(File.ReadAllBytes(path));
            Console.WriteLine($"Saved {bytes.Count} bytes to {path}; loaded version {loaded.Version}, {loaded.Chunks.Count} chunks, " +
                              $"{loaded.Entities.Count} entities ({loaded.Entities[0].ResourceName}), zones {string.Join(", ", loaded.Zones.Entries.Select(z => z.Name))}, " +
                              $"chunk (1, 1) zone {loaded.Chunks[new Vector2Int(1, 1)].ZoneId}, tile (8, 8) height {loaded.Chunks[new Vector2Int(0, 0)].Heightmap[8 * 16 + 8].tl}");

            // Resize and build the loaded map again.
            TerrainComponent again = WorldMapScene.CreateTerrain();
            again.Initialize(loaded, resources, 2);
            again.ResizeTerrain(3);
            Report(again, "Loaded and resized");

            // Mesh utilities.
            Mesh quad = MeshGenerator.Quad(Vector3.zero, Vector3.right, Vector3.forward, new Vector3(1, 0, 1));
            Mesh rect = MeshGenerator.OutlineRect(Vector3.forward, new Vector3(1, 0, 1), Vector3.zero, Vector3.right);
            Mesh ring = MeshGenerator.OutlineCircle(1f, 0.1f);
            Console.WriteLine($"Meshes: quad {quad.vertexCount} vertices, outline rect {rect.triangles.Length / 3} triangles, outline circle {ring.vertexCount} vertices");
        }

        private static void Report(TerrainComponent terrain, string what)
        {
            IReadOnlyList<TerrainChunk> active = terrain.GetActiveChunks();
            int surface = active.Sum(c => c.TileMesh.vertexCount);
            Console.WriteLine($"{what}: {terrain.Size} x {terrain.Size} chunks, {active.Count} active, {active.Sum(c => c.Tiles.Count)} tiles, " +
                              $"{surface} surface vertices, props {terrain.GetComponentsInChildren<PropComponent>().Length}, " +
                              $"map blips {terrain.GetComponentsInChildren<Galrevia.World.Components.MapBlipComponent>().Length}, " +
                              $"audio sources {terrain.GetComponentsInChildren<AudioSourceComponent>().Length}");
        }
    }
}
