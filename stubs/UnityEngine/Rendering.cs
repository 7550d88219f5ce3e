// Stands in for Unity's rendering types (Camera, renderers, materials, textures, sprites, meshes, Gizmos, WWW): they hold what is set on them and draw nothing.
using System.Collections.Generic;
using System.Linq;
using System.Net;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        // The first enabled camera on an active GameObject.
        public static Camera main => Engine.objects.Where(g => g.activeInHierarchy).SelectMany(g => g.components.OfType<Camera>()).FirstOrDefault(c => c.enabled);

        public Rect rect { get; set; } = new Rect(0, 0, 1, 1);
        public float aspect => rect.width * Screen.width / (rect.height * Screen.height);
        public float fieldOfView { get; set; } = 60;

        /// <summary>
        /// The screen position is ignored: every ray starts at the camera and runs along its
        /// forward axis, while Unity's ray passes through the given screen point.
        /// </summary>
        public Ray ScreenPointToRay(Vector3 position) => new Ray(transform.position, transform.forward);
        /// <summary>
        /// Gives the camera's own position for any input, and WorldToScreenPoint gives zero. Unity
        /// maps between screen pixels and world space.
        /// </summary>
        public Vector3 ScreenToWorldPoint(Vector3 position) => transform.position;
        public Vector3 WorldToScreenPoint(Vector3 position) => Vector3.zero;
    }

    public class Canvas : Behaviour
    {
        public Camera worldCamera { get; set; }
    }

    public class Shader : Object { }

    public class Texture : Object
    {
        public int width { get; internal set; }
        public int height { get; internal set; }
    }

    public class Texture2D : Texture { }

    public class Sprite : Object
    {
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new Sprite();
    }

    public class Material : Object
    {
        public Color color { get; set; } = Color.white;
        public Shader shader { get; set; }
        public Texture mainTexture { get; set; }
        public Vector2 mainTextureScale { get; set; } = Vector2.one;
    }

    public class Renderer : Component
    {
        Material[] shared = { new Material() };
        Material[] own;

        public bool enabled { get; set; } = true;
        /// <summary>
        /// A zero-size box at the object's position. Unity's bounds enclose the rendered mesh in
        /// world space.
        /// </summary>
        public Bounds bounds => new Bounds(transform.position, Vector3.zero);
        public Material sharedMaterial { get => shared.FirstOrDefault(); set => sharedMaterials = new[] { value }; }
        public Material[] sharedMaterials { get => shared; set { shared = value; own = null; } }
        // Like Unity, the first use of material/materials gives this renderer its own copies.
        public Material[] materials { get => own ??= shared.Select(m => m ? Instantiate(m) : m).ToArray(); set => own = shared = value; }
        public Material material { get => materials.FirstOrDefault(); set => materials = new[] { value }; }
        public Rendering.ShadowCastingMode shadowCastingMode { get; set; }
        public Rendering.ReflectionProbeUsage reflectionProbeUsage { get; set; }
        public bool receiveShadows { get; set; } = true;
    }

    public class MeshRenderer : Renderer { }

    public class SpriteRenderer : Renderer
    {
        public Color color { get; set; } = Color.white;
    }

    public class TrailRenderer : Renderer
    {
        public void Clear() { }
    }

    public class SkinnedMeshRenderer : Renderer
    {
        readonly Dictionary<int, float> weights = new Dictionary<int, float>();

        public Mesh sharedMesh { get; set; }
        public float GetBlendShapeWeight(int index) => weights.TryGetValue(index, out var w) ? w : 0;
        public void SetBlendShapeWeight(int index, float value) => weights[index] = value;
    }

    public class Mesh : Object
    {
        int[][] subMeshes = { new int[0] };

        public Vector3[] vertices { get; set; } = new Vector3[0];
        public Vector3[] normals { get; set; } = new Vector3[0];
        public Vector4[] tangents { get; set; } = new Vector4[0];
        public Vector2[] uv { get; set; } = new Vector2[0];
        public int[] triangles { get => subMeshes.SelectMany(t => t).ToArray(); set => subMeshes = new[] { value }; }
        public int subMeshCount => subMeshes.Length;
        public int blendShapeCount => 0;

        public int[] GetTriangles(int submesh) => subMeshes[submesh];
        public void SetTriangles(int[] triangles, int submesh)
        {
            if (submesh >= subMeshes.Length) System.Array.Resize(ref subMeshes, submesh + 1);
            subMeshes[submesh] = triangles;
        }
        public int GetBlendShapeIndex(string blendShapeName) => -1;
        public string GetBlendShapeName(int shapeIndex) => throw new System.ArgumentException("Index out of bounds.");
        /// <summary>
        /// Leaves this mesh unchanged. Unity fills it with the given meshes merged into one.
        /// </summary>
        public void CombineMeshes(CombineInstance[] combine) { }
        public void RecalculateBounds() { }
    }

    public struct CombineInstance
    {
        public Mesh mesh { get; set; }
        public Matrix4x4 transform { get; set; }
    }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }
    }

    public class TextMesh : Component
    {
        public string text { get; set; }
    }

    public static class Gizmos
    {
        public static Color color { get; set; }
        public static void DrawCube(Vector3 center, Vector3 size) { }
        public static void DrawLine(Vector3 from, Vector3 to) { }
    }

    public class Gradient
    {
        public Color Evaluate(float time) => Color.white;
    }

    public class AnimationCurve
    {
        public float Evaluate(float time) => 0;
    }

    // Fetches nothing: it is done at once with a blank texture.
    public class WWW : CustomYieldInstruction
    {
        public WWW(string url) { }
        public Texture2D texture => new Texture2D();
        public override bool keepWaiting => false;
        public static string EscapeURL(string s) => WebUtility.UrlEncode(s);
    }
}

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off }
    public enum ReflectionProbeUsage { Off }
}
