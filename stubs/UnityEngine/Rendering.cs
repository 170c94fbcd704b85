// Stand-in for the Unity engine's renderers and assets (Renderer, MeshRenderer, LineRenderer, Mesh, Material,
// Shader, Sprite, LODGroup): they keep their fields and their boxes; nothing is drawn.
using System.Linq;

namespace UnityEngine
{
    public class Mesh : Object
    {
        /// <summary>The box around the mesh in its own space.</summary>
        public Bounds bounds;
    }

    public class Shader : Object
    {
        /// <summary>The engine's built-in shader, and any that the game adds with this constructor.</summary>
        public Shader(string name)
        {
            this.name = name;
        }

        public static Shader Find(string name) =>
            Todos.OfType<Shader>().FirstOrDefault(s => s && s.name == name) ?? (name == "Standard" ? new Shader(name) : null);
    }

    public class Material : Object
    {
        public Shader shader;

        public Material(Shader shader)
        {
            this.shader = shader;
            name = shader != null ? shader.name : "";
        }
    }

    public class Sprite : Object
    {
    }

    public class LODGroup : Component
    {
    }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh;
    }

    public abstract class Renderer : Component
    {
        public bool enabled = true;
        [SerializeField] private Material[] m_Materials = new Material[0];
        public UnityEngine.Rendering.ShadowCastingMode shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.On;

        public Material[] sharedMaterials
        {
            get => (Material[])m_Materials.Clone();
            set => m_Materials = (Material[])value.Clone();
        }

        public Material sharedMaterial
        {
            get => m_Materials.FirstOrDefault();
            set => m_Materials = new[] { value };
        }

        /// <summary>The world-space box around what the renderer draws.</summary>
        public abstract Bounds bounds { get; }
    }

    public class MeshRenderer : Renderer
    {
        /// <summary>Gives the object a blank box of that size to draw, with that material or else the standard one.</summary>
        internal static void CaixaEmBranco(GameObject go, string nome, Vector3 tamanho, Material material = null)
        {
            go.AddComponent<MeshFilter>().sharedMesh = new Mesh { name = nome, bounds = new Bounds(Vector3.zero, tamanho) };
            go.AddComponent<MeshRenderer>().sharedMaterial = material ?? new Material(Shader.Find("Standard"));
        }

        public override Bounds bounds
        {
            get
            {
                Mesh malha = GetComponent<MeshFilter>()?.sharedMesh;
                return malha != null ? Collider.NoMundo(transform, malha.bounds) : new Bounds(transform.position, Vector3.zero);
            }
        }
    }

    public class AnimationCurve
    {
    }

    public enum LineTextureMode
    {
        Stretch,
        Tile,
    }

    public class LineRenderer : Renderer
    {
        public float widthMultiplier = 1f;
        public AnimationCurve widthCurve = new AnimationCurve();
        public LineTextureMode textureMode;
        public int numCapVertices;
        public bool useWorldSpace = true;
        [SerializeField] private Vector3[] m_Positions = new Vector3[0];

        public int positionCount
        {
            get => m_Positions.Length;
            set => System.Array.Resize(ref m_Positions, value);
        }

        public void SetPosition(int index, Vector3 position) => m_Positions[index] = position;
        public Vector3 GetPosition(int index) => m_Positions[index];

        public override Bounds bounds
        {
            get
            {
                var b = new Bounds(m_Positions.FirstOrDefault(), Vector3.zero);
                foreach (Vector3 p in m_Positions) b.Encapsulate(p);
                return b;
            }
        }
    }
}

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode
    {
        Off,
        On,
    }
}
