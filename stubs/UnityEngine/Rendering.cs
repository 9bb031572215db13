// Stand-in for UnityEngine rendering: Camera (Camera.main, perspective/orthographic projection of points), Renderer,
// MeshRenderer, SkinnedMeshRenderer, MeshFilter, Mesh, Material, Shader and LineRenderer as plain state. Nothing is
// drawn. A renderer on a placeholder object (missing art) hands out a blank material and mesh, as the art would.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        public float fieldOfView { get; set; } = 60f;
        public bool orthographic { get; set; }
        public float orthographicSize { get; set; } = 5f;
        public RenderTexture targetTexture { get; set; }
        /// <summary>
        /// Pixel size always follows the screen and ignores targetTexture. In Unity, a camera
        /// rendering to a texture reports that texture's size.
        /// </summary>
        public int pixelWidth => Screen.width;
        public int pixelHeight => Screen.height;
        public float aspect => pixelHeight > 0 ? (float)pixelWidth / pixelHeight : 1f;

        /// <summary>The first enabled camera on an active object tagged MainCamera.</summary>
        public static Camera main
        {
            get
            {
                foreach (var go in GameObject.s_All.ToArray())
                {
                    if (go.m_Destroyed || go.tag != "MainCamera" || !go.activeInHierarchy) continue;
                    foreach (var c in go.m_Components)
                        if (c is Camera cam && !cam.m_Destroyed && cam.enabled) return cam;
                }
                return null;
            }
        }

        /// <summary>Viewport point: x, y in 0..1 across the view, z the distance in front of the camera.</summary>
        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float halfH = orthographic ? orthographicSize : Math.Abs(local.z) * Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            if (halfH < 1e-6f) halfH = 1e-6f;
            return new Vector3(0.5f + local.x / (halfH * aspect) * 0.5f, 0.5f + local.y / halfH * 0.5f, local.z);
        }
    }

    public class Shader : Object { }

    public class Material : Object
    {
        readonly Dictionary<string, object> m_Props = new Dictionary<string, object>();

        public Material(Shader shader) { this.shader = shader; }
        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            foreach (var kv in source.m_Props) m_Props[kv.Key] = kv.Value;
        }
        Material() { }

        public Shader shader { get; set; }

        public void SetFloat(string name, float value) => m_Props[name] = value;
        public void SetColor(string name, Color value) => m_Props[name] = value;
        public Color GetColor(string name) => m_Props.TryGetValue(name, out var v) && v is Color c ? c : Color.white;
    }

    public class Mesh : Object
    {
        Vector3[] m_Vertices = new Vector3[0];
        public Vector3[] vertices
        {
            get => (Vector3[])m_Vertices.Clone();
            set { m_Vertices = value ?? new Vector3[0]; }
        }
    }

    public class Renderer : Component
    {
        Material m_Shared;
        bool m_Instanced;

        public bool enabled { get; set; } = true;
        public Material sharedMaterial
        {
            get => m_Shared ?? (m_Shared = Blank<Material>(this, () => new Material((Shader)null)));
            set { m_Shared = value; m_Instanced = false; }
        }
        /// <summary>Like Unity: the first read gives this renderer its own copy of the shared material.</summary>
        public Material material
        {
            get
            {
                if (!m_Instanced && sharedMaterial != null)
                {
                    m_Shared = new Material(m_Shared) { name = m_Shared.name + " (Instance)" };
                    m_Instanced = true;
                }
                return m_Shared;
            }
            set { m_Shared = value; m_Instanced = true; }
        }

        internal static T Blank<T>(Component owner, Func<T> make) where T : Object
        {
            if (owner.gameObject == null || !owner.gameObject.m_Placeholder) return null;
            var o = make();
            o.name = "Placeholder";
            return o;
        }
    }

    public class MeshRenderer : Renderer { }

    public class SkinnedMeshRenderer : Renderer
    {
        Mesh m_Mesh;
        public Transform[] bones { get; set; } = new Transform[0];
        public Mesh sharedMesh { get => m_Mesh ?? (m_Mesh = Blank(this, () => new Mesh())); set => m_Mesh = value; }
    }

    public class MeshFilter : Component
    {
        Mesh m_Shared;
        bool m_Instanced;
        public Mesh sharedMesh { get => m_Shared ?? (m_Shared = Renderer.Blank(this, () => new Mesh())); set { m_Shared = value; m_Instanced = false; } }
        /// <summary>Like Unity: the first read gives this filter its own copy of the shared mesh.</summary>
        public Mesh mesh
        {
            get
            {
                if (!m_Instanced)
                {
                    var copy = new Mesh { name = sharedMesh != null ? sharedMesh.name + " Instance" : "" };
                    if (m_Shared != null) copy.vertices = m_Shared.vertices;
                    m_Shared = copy;
                    m_Instanced = true;
                }
                return m_Shared;
            }
            set { m_Shared = value; m_Instanced = true; }
        }
    }

    public class LineRenderer : Renderer
    {
        List<Vector3> m_Positions = new List<Vector3>();
        internal override void ResetForClone(GameObject owner)
        {
            base.ResetForClone(owner);
            m_Positions = new List<Vector3>(m_Positions);
        }
        public float widthMultiplier { get; set; } = 1f;
        public int positionCount
        {
            get => m_Positions.Count;
            set
            {
                while (m_Positions.Count > value) m_Positions.RemoveAt(m_Positions.Count - 1);
                while (m_Positions.Count < value) m_Positions.Add(Vector3.zero);
            }
        }
        public void SetPosition(int index, Vector3 position) => m_Positions[index] = position;
        public Vector3 GetPosition(int index) => m_Positions[index];
        public void SetPositions(Vector3[] positions)
        {
            for (int i = 0; i < positions.Length && i < m_Positions.Count; i++) m_Positions[i] = positions[i];
        }
    }
}
