/*
 * Smooths mesh normals by angle: a vertex takes the average of the face normals of the triangles
 * that share its position, counting only faces within the given angle of its own face, so hard
 * edges such as cliff tops stay sharp. The combined form does the same across several meshes in
 * world space, so that adjacent chunks get the same normals along their seams.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Galrevia.World.Utility
{
    public static class NormalSolver
    {
        public static void RecalculateNormals(Mesh mesh, int angle)
        {
            var points = new List<Vector3>(mesh.vertices);
            Vector3[] normals = Solve(points, new List<int>(mesh.triangles), angle);
            mesh.normals = normals;
        }

        public static void RecalculateNormalsCombined(List<MeshFilter> meshFilters, int angle = 45)
        {
            var points = new List<Vector3>();
            var triangles = new List<int>();
            foreach (MeshFilter filter in meshFilters)
            {
                Mesh mesh = filter.sharedMesh;
                int offset = points.Count;
                foreach (Vector3 v in mesh.vertices) points.Add(filter.transform.TransformPoint(v));
                foreach (int i in mesh.triangles) triangles.Add(offset + i);
            }

            Vector3[] normals = Solve(points, triangles, angle);

            int start = 0;
            foreach (MeshFilter filter in meshFilters)
            {
                Mesh mesh = filter.sharedMesh;
                var local = new Vector3[mesh.vertexCount];
                for (int i = 0; i < local.Length; i++)
                    local[i] = filter.transform.InverseTransformDirection(normals[start + i]).normalized;
                mesh.normals = local;
                start += local.Length;
            }
        }

        private static Vector3[] Solve(List<Vector3> points, List<int> triangles, int angle)
        {
            float minDot = Mathf.Cos(angle * Mathf.Deg2Rad);
            int faceCount = triangles.Count / 3;

            // Face normals, the faces that use each vertex, and the faces that touch each position.
            var faceNormals = new Vector3[faceCount];
            var vertexFaces = new List<int>[points.Count];
            var positionFaces = new Dictionary<Vector3Int, List<int>>();
            for (int f = 0; f < faceCount; f++)
            {
                Vector3 a = points[triangles[f * 3]], b = points[triangles[f * 3 + 1]], c = points[triangles[f * 3 + 2]];
                faceNormals[f] = Vector3.Cross(b - a, c - a).normalized;
                for (int k = 0; k < 3; k++)
                {
                    int v = triangles[f * 3 + k];
                    (vertexFaces[v] ??= new List<int>()).Add(f);
                    Vector3Int key = Key(points[v]);
                    if (!positionFaces.TryGetValue(key, out var list)) positionFaces[key] = list = new List<int>();
                    if (!list.Contains(f)) list.Add(f);
                }
            }

            var normals = new Vector3[points.Count];
            for (int v = 0; v < points.Count; v++)
            {
                if (vertexFaces[v] == null)
                {
                    normals[v] = Vector3.up;
                    continue;
                }

                Vector3 own = Vector3.zero;
                foreach (int f in vertexFaces[v]) own += faceNormals[f];
                own = own.normalized;

                Vector3 sum = Vector3.zero;
                foreach (int f in positionFaces[Key(points[v])])
                {
                    if (Vector3.Dot(faceNormals[f], own) >= minDot - 1E-05f)
                    {
                        sum += faceNormals[f];
                    }
                }

                normals[v] = sum.sqrMagnitude > 0f ? sum.normalized : faceNormals[vertexFaces[v][0]];
            }

            return normals;
        }

        private static Vector3Int Key(Vector3 p)
        {
            return new Vector3Int(Mathf.RoundToInt(p.x * 1000f), Mathf.RoundToInt(p.y * 1000f), Mathf.RoundToInt(p.z * 1000f));
        }
    }
}
