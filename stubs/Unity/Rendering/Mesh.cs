// Stand-in for Unity's Mesh, MeshFilter and the renderers: meshes are data (vertices, triangles,
// normals, uvs, bounds); nothing is drawn.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Rendering;

namespace UnityEngine
{
    namespace Rendering
    {
        public enum ShadowCastingMode { Off, On, TwoSided, ShadowsOnly }
    }

    public sealed class Mesh : Object
    {
        Vector3[] m_Vertices = Array.Empty<Vector3>();
        int[] m_Triangles = Array.Empty<int>();
        Vector3[] m_Normals = Array.Empty<Vector3>();
        Vector2[] m_Uv = Array.Empty<Vector2>();
        internal int m_Version;

        public Mesh() { name = ""; }

        public Bounds bounds { get; set; }
        public int vertexCount => m_Vertices.Length;

        /// <summary>
        /// Bounds are recalculated when vertices are set; setting triangles leaves them as they are
        /// here, unlike Unity, where assigning triangles recalculates the bounds.
        /// </summary>
        public Vector3[] vertices { get => (Vector3[])m_Vertices.Clone(); set { m_Vertices = (Vector3[])(value ?? Array.Empty<Vector3>()).Clone(); m_Version++; RecalculateBounds(); } }
        public int[] triangles
        {
            get => (int[])m_Triangles.Clone();
            set
            {
                int[] t = value ?? Array.Empty<int>();
                if (t.Any(i => i < 0 || i >= m_Vertices.Length))
                {
                    Debug.LogError("Failed setting triangles. Some indices are referencing out of bounds vertices.");
                    return;
                }
                m_Triangles = (int[])t.Clone(); m_Version++;
            }
        }
        public Vector3[] normals { get => (Vector3[])m_Normals.Clone(); set => m_Normals = (Vector3[])(value ?? Array.Empty<Vector3>()).Clone(); }
        public Vector2[] uv { get => (Vector2[])m_Uv.Clone(); set => m_Uv = (Vector2[])(value ?? Array.Empty<Vector2>()).Clone(); }

        internal Vector3[] RawVertices => m_Vertices;
        internal int[] RawTriangles => m_Triangles;

        public void Clear() => Clear(true);
        public void Clear(bool keepVertexLayout)
        {
            m_Vertices = Array.Empty<Vector3>(); m_Triangles = Array.Empty<int>(); m_Normals = Array.Empty<Vector3>();
            m_Uv = Array.Empty<Vector2>();
            bounds = default; m_Version++;
        }

        public void RecalculateBounds()
        {
            if (m_Vertices.Length == 0) { bounds = default; return; }
            Vector3 mn = m_Vertices[0], mx = m_Vertices[0];
            foreach (Vector3 v in m_Vertices) { mn = Vector3.Min(mn, v); mx = Vector3.Max(mx, v); }
            bounds = new Bounds((mn + mx) * 0.5f, mx - mn);
        }

        /// <summary>Each vertex gets the normalised sum of the normals of the triangles that use it.</summary>
        public void RecalculateNormals()
        {
            var n = new Vector3[m_Vertices.Length];
            for (int i = 0; i + 2 < m_Triangles.Length; i += 3)
            {
                int a = m_Triangles[i], b = m_Triangles[i + 1], c = m_Triangles[i + 2];
                Vector3 fn = Vector3.Cross(m_Vertices[b] - m_Vertices[a], m_Vertices[c] - m_Vertices[a]).normalized;
                n[a] += fn; n[b] += fn; n[c] += fn;
            }
            m_Normals = n.Select(v => v.normalized).ToArray();
        }

        internal static Mesh Primitive(PrimitiveType type)
        {
            var m = new Mesh { name = type.ToString() };
            if (type == PrimitiveType.Quad || type == PrimitiveType.Plane)
            {
                // Unity's plane is a 10 by 10 grid of quads; here both the quad and the plane are
                // a single quad of four vertices.
                float h = type == PrimitiveType.Quad ? 0.5f : 5f;
                m.vertices = type == PrimitiveType.Quad
                    ? new[] { new Vector3(-h, -h, 0), new Vector3(h, -h, 0), new Vector3(-h, h, 0), new Vector3(h, h, 0) }
                    : new[] { new Vector3(-h, 0, -h), new Vector3(h, 0, -h), new Vector3(-h, 0, h), new Vector3(h, 0, h) };
                m.triangles = new[] { 0, 2, 1, 2, 3, 1 };
                m.uv = new[] { new Vector2(0, 0), new Vector2(1, 0), new Vector2(0, 1), new Vector2(1, 1) };
            }
            else
            {
                // Unity's cube has 24 vertices with per-face normals and uvs; here 8 shared
                // corners get normals along the diagonals and no uvs, and every type other than
                // quad and plane, such as a sphere or capsule, becomes this cube.
                var v = new List<Vector3>();
                for (int i = 0; i < 8; i++) v.Add(new Vector3((i & 1) - 0.5f, ((i >> 1) & 1) - 0.5f, ((i >> 2) & 1) - 0.5f));
                m.vertices = v.ToArray();
                m.triangles = new[] { 0, 2, 1, 1, 2, 3, 4, 5, 6, 5, 7, 6, 0, 1, 4, 1, 5, 4, 2, 6, 3, 3, 6, 7, 0, 4, 2, 2, 4, 6, 1, 3, 5, 3, 7, 5 };
            }
            m.RecalculateNormals();
            return m;
        }
    }

    public sealed class MeshFilter : Component
    {
        Mesh m_SharedMesh;
        bool m_Instanced;
        public Mesh sharedMesh { get => m_SharedMesh; set { m_SharedMesh = value; m_Instanced = false; } }
        /// <summary>The renderer's own copy of the shared mesh, made on first use, as in Unity.</summary>
        public Mesh mesh
        {
            get
            {
                if (m_SharedMesh == null) { m_SharedMesh = new Mesh(); m_Instanced = true; }
                else if (!m_Instanced) { m_SharedMesh = Instantiate(m_SharedMesh); m_Instanced = true; }
                return m_SharedMesh;
            }
            set { m_SharedMesh = value; m_Instanced = true; }
        }
    }

    public class Renderer : Component
    {
        [SerializeField] Material[] m_Materials = Array.Empty<Material>();
        bool m_Instanced;
        public ShadowCastingMode shadowCastingMode { get; set; } = ShadowCastingMode.On;
        public bool receiveShadows { get; set; } = true;

        public Material sharedMaterial { get => m_Materials.Length > 0 ? m_Materials[0] : null; set { m_Materials = new[] { value }; m_Instanced = false; } }
        public Material[] sharedMaterials { get => (Material[])m_Materials.Clone(); set { m_Materials = (Material[])value.Clone(); m_Instanced = false; } }

        /// <summary>The renderer's own copies of its materials, made on first use, as in Unity.</summary>
        public Material material { get { Instance(); return sharedMaterial; } set => sharedMaterial = value; }
        public Material[] materials { get { Instance(); return sharedMaterials; } set => sharedMaterials = value; }

        void Instance()
        {
            if (m_Instanced) return;
            if (m_Materials.Length == 0) m_Materials = new[] { new Material(Shader.Find("Standard")) };
            m_Materials = m_Materials.Select(m => m == null ? null : new Material(m)).ToArray();
            m_Instanced = true;
        }
    }

    public class MeshRenderer : Renderer { }
}
