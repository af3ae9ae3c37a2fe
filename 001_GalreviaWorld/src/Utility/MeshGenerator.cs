/*
 * Builds flat, upward-facing Unity meshes: single quads, rectangular outlines and ring-shaped
 * circle outlines. The AddQuad overloads only append to four caller-owned lists (vertices,
 * triangle indices, normals, UVs), so many quads can be packed into one mesh. Every AddQuad call
 * ends in AddQuadCustomUvs, which does the actual appending. Quad is a wrapper that feeds one quad
 * into fresh lists and turns them into a Mesh. OutlineRect and OutlineCircle build their own
 * arrays directly. Every vertex gets Vector3.up as its normal, whatever its height.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Galrevia.World.Utility
{
    public static class MeshGenerator
    {
        /// <summary>
        /// Corner order is bottom-left, bottom-right, top-left, top-right. The quad maps the whole
        /// texture, because the short AddQuad overload passes UV offset 0 and size 1.
        /// </summary>
        public static Mesh Quad(Vector3 bl, Vector3 br, Vector3 tl, Vector3 tr)
        {
            List<Vector3> vertices = new List<Vector3>();
            List<int> triangles = new List<int>();
            List<Vector3> normals = new List<Vector3>();
            List<Vector2> uvs = new List<Vector2>();
            
            AddQuad(vertices, triangles, normals, uvs, bl, br, tl, tr);

            Mesh mesh = new Mesh
            {
                vertices = vertices.ToArray(),
                triangles = triangles.ToArray(),
                normals = normals.ToArray(),
                uv = uvs.ToArray()
            };
            
            return mesh;
        }

        /// <summary>
        /// Maps the whole texture by calling the sprite overload with offset (0,0) and size (1,1).
        /// </summary>
        public static void AddQuad(
            List<Vector3> vertices,
            List<int> triangles,
            List<Vector3> normals,
            List<Vector2> uvs,
            Vector3 bl,
            Vector3 br,
            Vector3 tl,
            Vector3 tr
            )
        {
            AddQuad(vertices, triangles, normals, uvs, bl, br, tl, tr, Vector2.zero, Vector2.one);
        }

        /// <summary>
        /// Turns a sprite rectangle in the texture into corner UVs. For example, offset (0.25, 0.5)
        /// and size (0.25, 0.25) give bl (0.25, 0.5), br (0.5, 0.5), tl (0.25, 0.75) and tr (0.5,
        /// 0.75).
        /// </summary>
        public static void AddQuad(
            List<Vector3> vertices,
            List<int> triangles,
            List<Vector3> normals,
            List<Vector2> uvs,
            Vector3 bl,
            Vector3 br,
            Vector3 tl,
            Vector3 tr,
            Vector2 uvSpriteOffset,
            Vector2 uvSpriteSize
            )
        {
            float u0 = uvSpriteOffset.x;
            float v0 = uvSpriteOffset.y;
            float uw = uvSpriteSize.x;
            float vw = uvSpriteSize.y;

            AddQuadCustomUvs(vertices, triangles, normals, uvs, bl, br, tl, tr, 
                new Vector2(u0, v0), new Vector2(u0 + uw, v0), new Vector2(u0, v0 + vw), new Vector2(u0 + uw, v0 + vw));
        }
    
        /// <summary>
        /// Appends exactly four vertices, four normals and four UVs, plus six indices. This keeps
        /// the three per-vertex lists the same length, which the Mesh assignment needs.
        /// </summary>
        public static void AddQuadCustomUvs(
            List<Vector3> vertices,
            List<int> triangles,
            List<Vector3> normals,
            List<Vector2> uvs,
            Vector3 bl,
            Vector3 br,
            Vector3 tl,
            Vector3 tr,
            Vector2 bottomLeftUvs,
            Vector2 bottomRightUvs,
            Vector2 topLeftUvs,
            Vector2 topRightUvs
        )
        {
            // New indices are offset by the current vertex count, so they point at this quad's
            // vertices even when the lists already hold earlier quads.
            int startVertIndex = vertices.Count;
            vertices.Add(bl);
            vertices.Add(br);
            vertices.Add(tl);
            vertices.Add(tr);
            
            // brTlDist is the height difference across the br–tl diagonal, and blTrDist is the
            // difference across the bl–tr diagonal. The quad is split along the diagonal whose
            // ends differ less in height, and a tie goes to br–tl. Example: bl.y 0, tr.y 2, br.y 1,
            // tl.y 1 gives 2 ≥ 0, so the split runs along br–tl.
            float brTlDist = Mathf.Abs(br.y - tl.y);
            float blTrDist = Mathf.Abs(bl.y - tr.y);
            if (blTrDist >= brTlDist)
            {
                // Triangles bl-tl-br and tl-tr-br share the br–tl edge.
                triangles.Add(startVertIndex + 0);
                triangles.Add(startVertIndex + 2);
                triangles.Add(startVertIndex + 1);
                triangles.Add(startVertIndex + 2);
                triangles.Add(startVertIndex + 3);
                triangles.Add(startVertIndex + 1);
            }
            else
            {
                // Triangles bl-tl-tr and bl-tr-br share the bl–tr edge.
                triangles.Add(startVertIndex + 0);
                triangles.Add(startVertIndex + 2);
                triangles.Add(startVertIndex + 3);
                triangles.Add(startVertIndex + 0);
                triangles.Add(startVertIndex + 3);
                triangles.Add(startVertIndex + 1);
            }
            
            // The normals stay up even on a sloped quad, so lighting treats it as flat.
            normals.Add(Vector3.up);
            normals.Add(Vector3.up);
            normals.Add(Vector3.up);
            normals.Add(Vector3.up);

            uvs.Add(bottomLeftUvs);
            uvs.Add(bottomRightUvs);
            uvs.Add(topLeftUvs);
            uvs.Add(topRightUvs);
        }

        /// <summary>
        /// Unlike Quad, the parameters come top corners first. The inner offsets push inward only
        /// if left has the smaller x and bottom the smaller z.
        /// </summary>
        public static Mesh OutlineRect(Vector3 topLeft, Vector3 topRight, Vector3 bottomLeft, Vector3 bottomRight)
        {
            float thickness = 0.15f;

            // Vertices 0–3 are the bottom edge, outer then inner. Vertices 4–7 are the top edge in
            // the same order. The inner corners sit 0.15 in from the outer ones on both x and z.
            Vector3[] vertices =
            {
                bottomLeft,
                bottomRight,
                bottomLeft + new Vector3(thickness, 0f, thickness),
                bottomRight + new Vector3(-thickness, 0f, thickness),
                
                topLeft,
                topRight,
                topLeft + new Vector3(thickness, 0f, -thickness),
                topRight + new Vector3(-thickness, 0f, -thickness),
            };
            
            // Four two-triangle strips, in order: bottom (0-1-2-3), left (0-2-4-6), top (4-5-6-7)
            // and right (1-3-5-7). The middle stays open.
            int[] triangles =
            {
                0, 2, 1, 2, 3, 1,
                0, 4, 2, 2, 4, 6,
                6, 4, 7, 4, 5, 7,
                3, 7, 1, 1, 7, 5
            };

            Vector3[] normals =
            {
                Vector3.up,
                Vector3.up,
                Vector3.up,
                Vector3.up,
                Vector3.up,
                Vector3.up,
                Vector3.up,
                Vector3.up,
            };
            
            // On the top and bottom strips, v is 0 on the outer edge and 1 on the inner edge. The
            // side strips reuse these corners, so their texture stretches diagonally.
            Vector2[] uvs =
            {
                new Vector2(0f, 0f),
                new Vector2(1f, 0f),
                new Vector2(0f, 1f),
                new Vector2(1f, 1f),
                
                new Vector2(0f, 0f),
                new Vector2(1f, 0f),
                new Vector2(0f, 1f),
                new Vector2(1f, 1f)
            };
            
            Mesh mesh = new Mesh
            {
                vertices = vertices,
                triangles = triangles,
                normals = normals,
                uv = uvs
            };
            
            return mesh;
        }

        /// <summary>
        /// The ring's inner radius is radius and its outer radius is radius + thickness, lying in
        /// the XZ plane around the origin.
        /// </summary>
        public static Mesh OutlineCircle(float radius, float thickness, int segments = 12)
        {
            List<Vector3> vertices = new List<Vector3>();
            List<int> triangles = new List<int>();
            List<Vector3> normals = new List<Vector3>();
            List<Vector2> uvs = new List<Vector2>();

            // The angle step for 12 segments is 30° in radians.
            float angleRad = ((Mathf.Deg2Rad) * (360f / segments));
            // Runs segments + 1 times, so the last vertex pair repeats the first position and
            // closes the ring. For 12 segments that is 13 pairs, 26 vertices and 72 indices.
            for (int i = 0; i < segments + 1; i++)
            {
                Vector3 dir = new Vector3(Mathf.Cos(i * angleRad), 0f, Mathf.Sin(i * angleRad));
                
                int startVertIndex = vertices.Count;
                vertices.Add(dir * (radius + thickness));
                vertices.Add(dir * radius);
                
                // Each pair is joined to the next one, so the final pair starts no quad of its
                // own.
                if (i != segments)
                {
                    triangles.Add(startVertIndex + 0);
                    triangles.Add(startVertIndex + 1);
                    triangles.Add(startVertIndex + 2);
                    triangles.Add(startVertIndex + 2);
                    triangles.Add(startVertIndex + 1);
                    triangles.Add(startVertIndex + 3);
                }
            
                normals.Add(Vector3.up);
                normals.Add(Vector3.up);
                
                // v alternates between 0 and 1 from one pair to the next, so each segment maps the
                // texture once. With an odd segment count, the closing pair gets v = 1 while the
                // first pair has v = 0.
                if (i % 2 == 0)
                {
                    uvs.Add(new Vector2(0f, 0f));
                    uvs.Add(new Vector2(1f, 0f));
                }
                else
                {
                    uvs.Add(new Vector2(0f, 1f));
                    uvs.Add(new Vector2(1f, 1f));
                }
            }

            Mesh mesh = new Mesh
            {
                vertices = vertices.ToArray(),
                triangles = triangles.ToArray(),
                normals = normals.ToArray(),
                uv = uvs.ToArray()
            };
            
            return mesh;
        }
    }
}
