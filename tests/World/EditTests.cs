/*
 * Edits the terrain of a small map with two chunks per side and checks heights, meshes,
 * walkability, paint, zones and resizing. Each test starts from a fresh map built by MakeMap(2),
 * whose tiles all have height 5 at every corner, with one prop in chunk (0, 0). Edits mark chunks
 * dirty, and meshes are rebuilt only by ReconstructDirtyChunks.
 */
using System.Linq;
using Galrevia.World;
using Galrevia.World.Data;
using UnityEngine;
using Xunit;

namespace Tests.World
{
    public class EditTests : WorldTestBase
    {
        public EditTests() => Terrain.Initialize(MakeMap(2), Resources, 1);

        /// <summary>
        /// Maps a tile to its chunk and local tile at 16 tiles per chunk: tile (20, 3) is tile (4,
        /// 3) of chunk (1, 0).
        /// </summary>
        private TileHeightData Heights(int x, int y) => Terrain.GetChunk(x / 16, y / 16).GetTileHeight(x % 16, y % 16);
        private static (int, int, int, int) Corners(TileHeightData h) => (h.bl, h.br, h.tl, h.tr);

        [Fact]
        public void TileHeightsAreSetClampedAndRebuiltWhenDirty()
        {
            Terrain.SetTileHeight(new Vector2Int(3, 3), 300);
            Terrain.SetTileHeight(new Vector2Int(20, 3), -5);
            // Heights are clamped to 0..255, so 300 stores as 255 and −5 as 0.
            Assert.Equal((255, 255, 255, 255), Corners(Heights(3, 3)));
            Assert.Equal((0, 0, 0, 0), Corners(Heights(20, 3)));
            Assert.True(Terrain.GetChunk(0, 0).IsDirty);

            Terrain.ReconstructDirtyChunks();
            Assert.False(Terrain.GetChunk(0, 0).IsDirty);
            // Each height step is 1.5 units in the mesh, so 255 gives a top vertex at 382.5.
            Assert.Equal(255 * 1.5f, Terrain.GetChunk(0, 0).TileMesh.vertices.Max(v => v.y));
            Assert.True(Terrain.GetChunk(0, 0).GameObject.transform.Find("SideMesh").gameObject.activeSelf);

            Terrain.SetTileHeight(new Vector2Int(40, 40), 9);
            // Tile (40, 40) is outside the map, so nothing changes and the last tile keeps 5.
            Assert.Equal((5, 5, 5, 5), Corners(Heights(31, 31)));
        }

        [Fact]
        public void RaisingOrLoweringACornerKeepsTheSlopeOfTheTile()
        {
            Terrain.AddTileHeight(new Vector2Int(2, 2), TileSelectionArea.BottomLeft, 2);
            // The chosen corner moves by the full amount, the two beside it by half and the
            // opposite one not at all: bl 5+2, br and tl 5+1, tr 5.
            Assert.Equal((7, 6, 6, 5), Corners(Heights(2, 2)));
            Terrain.AddTileHeight(new Vector2Int(4, 2), TileSelectionArea.TopRight, -2);
            Assert.Equal((5, 4, 4, 3), Corners(Heights(4, 2)));
            Terrain.AddTileHeight(new Vector2Int(6, 2), TileSelectionArea.Full, 3);
            Assert.Equal((8, 8, 8, 8), Corners(Heights(6, 2)));
            Terrain.AddTileHeight(new Vector2Int(8, 2), TileSelectionArea.Full, -9);
            // Lowering 5 by 9 clamps to 0 rather than going negative.
            Assert.Equal((0, 0, 0, 0), Corners(Heights(8, 2)));
        }

        [Fact]
        public void SmoothingRaisesTheLowerCornersAroundARaisedTile()
        {
            Terrain.SetTileHeight(new Vector2Int(16, 8), 9);
            Terrain.SmoothTiles();
            // The corners touching the raised tile, on neighbours and on the diagonal, rise from 5
            // to 6, while tile (12, 8) further off keeps 5.
            Assert.Equal(6, Heights(16, 9).bl);
            Assert.Equal(6, Heights(15, 8).br);
            Assert.Equal(6, Heights(17, 7).tl);
            Assert.Equal((5, 5, 5, 5), Corners(Heights(12, 8)));

            Terrain.ReconstructDirtyChunks();
            // Tile 16 lies in chunk (1, 0), which is the mesh rebuilt to the raised height.
            Assert.Equal(9 * 1.5f, Terrain.GetChunk(1, 0).TileMesh.vertices.Max(v => v.y));
        }

        [Fact]
        public void WalkabilityFollowsTheSeaAndTheWrittenWalkmap()
        {
            Terrain.SetTileHeight(new Vector2Int(1, 1), 2);
            Terrain.WriteToWalkmap(new Vector2Int(3, 1), 0);
            Terrain.WriteToWalkmap(new Vector2Int(-1, 1), 0);
            Terrain.GenerateWalkmap();
            TerrainChunk chunk = Terrain.GetChunk(0, 0);
            // Height 2 is below the sea, and tile (3, 1) was written unwalkable; the write to x =
            // −1 lies outside the map and is ignored.
            Assert.Equal((0, 0, 1, 1), (chunk.GetTileWalkability(1, 1), chunk.GetTileWalkability(3, 1), chunk.GetTileWalkability(2, 1), chunk.GetTileWalkability(15, 0)));

            Terrain.SetSeaLevel(6, true);
            Assert.Equal(9.75f, Terrain.WaterPlane.transform.position.y);
            // A sea level of 6 is above the default height of 5, so no tile anywhere stays
            // walkable.
            Assert.All(Terrain.Chunks, c => Assert.All(c.Data.Walkmap, w => Assert.Equal(0, w)));
        }

        [Fact]
        public void PaintAndZonesAreCollectedForSaving()
        {
            Terrain.WriteToPaintmap(new Vector2Int(17, 2), 3);
            Terrain.GetChunk(1, 1).SetZoneId(4);
            GameTerrainData data = Terrain.GetFullData();
            // Tile (17, 2) is local tile (1, 2) of chunk (1, 0), stored at index 2 × 16 + 1 = 33.
            Assert.Equal(3, data.Chunks[new Vector2Int(1, 0)].Paintmap[2 * 16 + 1]);
            Assert.Equal(4UL, data.Chunks[new Vector2Int(1, 1)].ZoneId);
            Assert.Single(data.Chunks[new Vector2Int(0, 0)].Props);
        }

        [Fact]
        public void ResizingAddsDefaultChunksOrRemovesTheOnesOutside()
        {
            Terrain.ResizeTerrain(3);
            Assert.Equal((3, 9, 9), (Terrain.Size, Terrain.Data.Chunks.Count, Terrain.Chunks.Count));
            // Chunks added by growing have the default height 5 at every corner.
            Assert.Equal((5, 5, 5, 5), Corners(Terrain.Data.Chunks[new Vector2Int(2, 2)].Heightmap[0]));

            Terrain.ResizeTerrain(1);
            Assert.Equal((1, 1, 1), (Terrain.Size, Terrain.Data.Chunks.Count, Terrain.Chunks.Count));
            // Shrinking to one chunk keeps chunk (0, 0) together with its prop.
            Assert.Single(Terrain.Data.Chunks[new Vector2Int(0, 0)].Props);
        }
    }
}
