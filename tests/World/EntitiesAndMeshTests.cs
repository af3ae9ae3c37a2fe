/*
 * Tests for world entities and terrain meshes, each building its own map or mesh and checking the
 * result. Entities are placed from a map's entity list and then removed in two ways; the
 * generator's quads, outlines and normal smoothing are checked against hand-worked numbers, ending
 * with a two-chunk terrain whose shared edge must get matching normals.
 */
using System.Collections.Generic;
using System.Linq;
using Galrevia.World;
using Galrevia.World.Data;
using Galrevia.World.Utility;
using UnityEngine;
using Xunit;

namespace Tests.World
{
    public class EntitiesAndMeshTests : WorldTestBase
    {
        [Fact]
        public void EntitiesArePlacedFromTheMapAndClearedOrRemovedWithTheirObjects()
        {
            GameTerrainData map = MakeMap(2);
            map.Entities.Add(new GameEntityData { ResourceName = "well", DataString = "d", PositionX = 60, PositionZ = 4, RotationY = 30, ScaleX = 1, ScaleY = 1, ScaleZ = 1 });
            map.Entities.Add(new GameEntityData { ResourceName = "sign", PositionX = 2, PositionZ = 70, ScaleX = 2, ScaleY = 2, ScaleZ = 2 });
            Terrain.Initialize(map, Resources, 1);
            Terrain.Entities.Initialize(map, Terrain);

            Assert.Equal(new[] { "Entity (well)", "Entity (sign)" }, Terrain.Entities.Ents.Select(e => e.name));
            // Positions 60 and 70 fall in the second chunk along x and z, while 4 and 2 stay in
            // the first.
            Assert.Equal(new[] { new Vector2Int(1, 0), new Vector2Int(0, 1) }, Terrain.Entities.Ents.Select(e => e.ChunkCoords));
            GameEntityData data = Terrain.Entities.Ents[0].GetFullData();
            Assert.Equal(("well", "d", 60f, 30f), (data.ResourceName, data.DataString, data.PositionX, data.RotationY));

            GameObject sign = Terrain.Entities.Ents[1].gameObject;
            // Destroying the object at once must drop its entity from the list straight away.
            Object.DestroyImmediate(sign);
            Assert.Single(Terrain.Entities.Ents);

            EntityComponent well = Terrain.Entities.Ents[0];
            // Clearing empties the list at once, but the object is only gone after the next tick,
            // so the null check waits for Tick.
            Terrain.Entities.ClearEntities();
            Assert.Empty(Terrain.Entities.Ents);
            EngineHost.Tick(0.1f);
            Assert.True(well == null);
        }

        [Fact]
        public void QuadsSplitAlongTheFlatterDiagonalAndPackIntoOneMesh()
        {
            Mesh quad = MeshGenerator.Quad(Vector3.zero, Vector3.right, Vector3.forward, new Vector3(1, 0, 1));
            // Four corners give four vertices and two triangles, six indices.
            Assert.Equal((4, 6), (quad.vertexCount, quad.triangles.Length));
            Assert.Equal(new[] { new Vector2(0, 0), new Vector2(1, 0), new Vector2(0, 1), new Vector2(1, 1) }, quad.uv);

            var vertices = new List<Vector3>(); var triangles = new List<int>(); var normals = new List<Vector3>(); var uvs = new List<Vector2>();
            // Corner heights 0, 1, 1 and 2: the diagonal between the middle corners differs by 0
            // against 2 for the other, so both triangles share corners 1 and 2.
            MeshGenerator.AddQuad(vertices, triangles, normals, uvs, new Vector3(0, 0, 0), new Vector3(1, 1, 0), new Vector3(0, 1, 1), new Vector3(1, 2, 1));
            // Heights 0, 2, 0 and 0 make the first-to-last diagonal the flat one, so its triangles
            // share 4 and 7 (indices run on after the first quad's four vertices).
            MeshGenerator.AddQuad(vertices, triangles, normals, uvs, new Vector3(0, 0, 0), new Vector3(1, 2, 0), new Vector3(0, 0, 1), new Vector3(1, 0, 1),
                new Vector2(0.25f, 0.5f), new Vector2(0.25f, 0.25f));
            Assert.Equal(new[] { 0, 2, 1, 2, 3, 1, 4, 6, 7, 4, 7, 5 }, triangles);
            // The last corner takes offset plus size: (0.25 + 0.25, 0.5 + 0.25).
            Assert.Equal(new Vector2(0.5f, 0.75f), uvs[7]);
            Assert.All(normals, n => Assert.Equal(Vector3.up, n));
        }

        [Fact]
        public void OutlinesHaveTheirRingOfVertices()
        {
            Mesh rect = MeshGenerator.OutlineRect(new Vector3(0, 0, 2), new Vector3(2, 0, 2), Vector3.zero, new Vector3(2, 0, 0));
            // Inner and outer rings of four give eight vertices and eight triangles, two per side.
            Assert.Equal((8, 24), (rect.vertexCount, rect.triangles.Length));
            Assert.Equal(new Vector3(0.15f, 0f, 0.15f), rect.vertices[2]);

            Mesh ring = MeshGenerator.OutlineCircle(1f, 0.1f);
            // Twelve segments give 24 triangles; 26 vertices because the last pair repeats the
            // first, at radius 1 + 0.1.
            Assert.Equal((26, 72), (ring.vertexCount, ring.triangles.Length));
            Assert.Equal(1.1f, ring.vertices[0].magnitude, 4);
            Assert.True(ring.vertices[0] == ring.vertices[24]);
        }

        [Fact]
        public void NormalsAreSmoothedWithinTheAngleAndMatchAcrossChunkSeams()
        {
            // The second quad rises 0.3 over 1 unit, about 17 degrees against the flat one.
            var flatThenSteep = new Mesh
            {
                vertices = new[] { new Vector3(0, 0, 0), new Vector3(1, 0, 0), new Vector3(0, 0, 1), new Vector3(1, 0, 1),
                                   new Vector3(1, 0, 0), new Vector3(2, 0.3f, 0), new Vector3(1, 0, 1), new Vector3(2, 0.3f, 1) },
                triangles = new[] { 0, 2, 1, 2, 3, 1, 4, 6, 5, 6, 7, 5 },
            };
            // Within 45 degrees the shared-edge vertices are averaged and tilt toward −x; at 5
            // degrees they stay up.
            NormalSolver.RecalculateNormals(flatThenSteep, 45);
            Assert.Equal(Vector3.up, flatThenSteep.normals[0]);
            Assert.True(flatThenSteep.normals[1].x < -0.05f);
            Assert.Equal(flatThenSteep.normals[1], flatThenSteep.normals[4]);
            NormalSolver.RecalculateNormals(flatThenSteep, 5);
            Assert.Equal(Vector3.up, flatThenSteep.normals[1]);

            Terrain.Initialize(MakeMap(2), Resources, 1);
            for (int y = 0; y < 16; y++)
            {
                Terrain.SetTileHeight(new Vector2Int(16, y), 6);
                Terrain.AddTileHeight(new Vector2Int(15, y), TileSelectionArea.BottomRight, 1);
                Terrain.AddTileHeight(new Vector2Int(15, y), TileSelectionArea.TopRight, 1);
            }
            Terrain.ReconstructDirtyChunks();
            TerrainChunk left = Terrain.GetChunk(0, 0), right = Terrain.GetChunk(1, 0);
            // Finds the vertex at the seam point in a chunk's mesh and returns its normal in world
            // space.
            Vector3 Seam(TerrainChunk c) => c.TileMeshFilter.transform.TransformDirection(
                c.TileMesh.normals[c.TileMesh.vertices.ToList().FindIndex(v => c.TileMeshFilter.transform.TransformPoint(v) == new Vector3(48f, 9f, 24f))]);
            // Each chunk first sees only its own triangles, so the seam normals differ until
            // CalculateNormals(true).
            Assert.False(Seam(left) == Seam(right));
            left.CalculateNormals(true);
            Assert.True(Seam(left) == Seam(right));
            Assert.False(Seam(left) == Vector3.up);
        }
    }
}
