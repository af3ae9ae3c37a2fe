using System.Linq;
using Galrevia.World;
using Galrevia.World.Components;
using Galrevia.World.Data;
using UnityEngine;
using Xunit;

namespace Tests.World
{
    public class TerrainTests : WorldTestBase
    {
        [Fact]
        public void VisibleChunksAreBuiltWithMeshesCollidersAndTheirPlacedObjects()
        {
            Terrain.Initialize(MakeMap(3), Resources, 1);

            Assert.Equal(new[] { (0, 0), (1, 0), (0, 1), (1, 1) }, Terrain.GetActiveChunks().Select(c => (c.Coords.x, c.Coords.y)));
            TerrainChunk chunk = Terrain.GetChunk(0, 0);
            Transform surface = chunk.GameObject.transform.Find("SurfaceMesh");
            Assert.Equal(("TerrainSurface", LayerMask.NameToLayer("Terrain")), (surface.tag, surface.gameObject.layer));
            Assert.Equal(1024, surface.GetComponent<MeshCollider>().sharedMesh.vertexCount);
            Assert.False(chunk.GameObject.transform.Find("SideMesh").gameObject.activeSelf);
            Assert.All(chunk.TileMesh.normals, n => Assert.Equal(Vector3.up, n));
            PropComponent prop = chunk.GameObject.GetComponentInChildren<PropComponent>();
            Assert.Equal(("Prop (0-rock)", new Vector3(3f, 7.5f, 4f)), (prop.name, prop.transform.position));
            Assert.NotNull(chunk.GameObject.GetComponentInChildren<MapBlipComponent>());
            Assert.Equal("Audio Source (0)", chunk.GameObject.GetComponentInChildren<AudioSourceComponent>().name);
            Assert.Null(Terrain.GetChunk(2, 2).GameObject);
        }

        [Fact]
        public void MovingTheVisibleRegionBuildsAndRemovesChunksAndShowsTheirEntities()
        {
            GameTerrainData map = MakeMap(3);
            Terrain.Initialize(map, Resources, 1);
            Terrain.Entities.Initialize(map, Terrain);
            EntityComponent near = Terrain.Entities.CreateEntity("near", "", new Vector3(5f, 0f, 5f), Vector3.zero, Vector3.one);
            EntityComponent far = Terrain.Entities.CreateEntity("far", "", new Vector3(100f, 0f, 100f), Vector3.zero, Vector3.one);
            Terrain.GetChunk(0, 0).GameObject.GetComponentInChildren<PropComponent>().transform.position = new Vector3(9f, 7.5f, 4f);

            Terrain.SetVisibleChunkRegion(new Vector2Int(2, 2));

            Assert.Equal(new[] { (1, 1), (2, 1), (1, 2), (2, 2) }, Terrain.GetActiveChunks().Select(c => (c.Coords.x, c.Coords.y)));
            TerrainChunk first = Terrain.GetChunk(0, 0);
            Assert.Equal((false, (GameObject)null), (first.IsConstructed, first.GameObject));
            Assert.Equal(9f, Assert.Single(first.Data.Props).PositionX);
            Assert.NotNull(Terrain.GetChunk(2, 2).GameObject);
            Assert.Equal((false, true), (near.gameObject.activeSelf, far.gameObject.activeSelf));

            Terrain.ChunkViewDistance = 2;
            Terrain.ActivateVisibleChunks();
            Assert.Equal(9, Terrain.GetActiveChunks().Count);
            Assert.True(near.gameObject.activeSelf);
        }

        [Fact]
        public void AMissingChunkStopsTheBuild()
        {
            GameTerrainData map = MakeMap(3);
            map.Chunks.Remove(new Vector2Int(1, 1));
            Terrain.Initialize(map, Resources, 1);
            Assert.Equal(4, Terrain.Chunks.Count);
        }

        [Fact]
        public void HeightsComeFromTheTerrainCollidersAndTheWaterPlane()
        {
            Terrain.Initialize(MakeMap(2), Resources, 1);
            Assert.Equal(7.5f, Terrain.GetHeightAtPosition(new Vector3(24f, 0f, 24f)));
            Assert.Equal(0f, Terrain.GetHeightAtPosition(new Vector3(-10f, 0f, -10f)));

            Terrain.SetTileHeight(new Vector2Int(8, 8), 9);
            Terrain.ReconstructDirtyChunks();
            Assert.Equal(13.5f, Terrain.GetHeightAtPosition(new Vector3(25.5f, 0f, 25.5f)));

            Terrain.SetSeaLevel(10, false);
            Assert.Equal(15.75f, Terrain.WaterPlane.transform.position.y);
            Assert.Equal(15.75f, Terrain.GetHeightAtPosition(new Vector3(40f, 0f, 40f), true));
            Assert.Equal(7.5f, Terrain.GetHeightAtPosition(new Vector3(40f, 0f, 40f)));
        }

        [Fact]
        public void TilesAndChunksAreFoundByCoordinates()
        {
            Terrain.Initialize(MakeMap(2), Resources, 1);
            TerrainTile tile = Terrain.GetTile(new Vector2Int(17, 3));
            Assert.Equal((new Vector2Int(1, 3), new Vector2Int(17, 3), new Vector2Int(1, 0)), (tile.localCoords, tile.worldCoords, tile.Chunk.Coords));
            Assert.Null(Terrain.GetTile(new Vector2Int(-1, 0)));
            Assert.Null(Terrain.GetTile(new Vector2Int(40, 0)));
            Assert.Null(Terrain.GetChunk(2, 0));
            Assert.Null(Terrain.GetChunk(-1, 0));
            Assert.Equal(new Vector2Int(1, 2), Terrain.WorldPositionToChunkCoords(new Vector3(50f, 0f, 100f)));
            Assert.Equal(new Vector2Int(16, 33), Terrain.WorldPositionToTileCoords(new Vector3(50f, 0f, 100f)));
            Assert.Equal(new Vector2Int(1, 2), Terrain.TileCoordsToChunkCoords(new Vector2Int(16, 33)));

            Terrain.AddTileHeight(new Vector2Int(17, 3), TileSelectionArea.TopRight, 1);
            tile = Terrain.GetTile(new Vector2Int(17, 3));
            Assert.Equal((new Vector3(51f, 7.5f, 9f), new Vector3(54f, 9f, 12f), new Vector3(3f, 7.5f, 9f)), (tile.BottomLeft, tile.TopRight, tile.LocalBottomLeft));
            Assert.Equal((7.875f, false), (tile.AverageHeight, tile.IsFlat));
            Assert.Equal(new Vector3(52.5f, 7.875f, 10.5f), tile.Center);
        }
    }
}
