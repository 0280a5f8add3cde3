// Stands in for the Unity engine: textures, materials, meshes, renderers and lights (stored values; drawing is a no-op).
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine {
	public enum HideFlags { HideAndDontSave = 61 }
	public enum DepthTextureMode { Depth = 1 }

	public class Texture : Object {
		public virtual TextureDimension dimension { get; set; }
	}

	public class RenderTexture : Texture {
		/// <summary>
		/// The width, height and depth are ignored and not kept on the texture, unlike Unity, where
		/// they become its size and depth buffer bits.
		/// </summary>
		public RenderTexture(int width, int height, int depth) { }
		public override TextureDimension dimension { get; set; }
		public static RenderTexture GetTemporary(RenderTextureDescriptor desc) => new RenderTexture(0, 0, 0) { dimension = desc.dimension };
		public static void ReleaseTemporary(RenderTexture temp) { }
	}

	public enum RenderTextureFormat { Default = 7 }

	public struct RenderTextureDescriptor {
		public RenderTextureDescriptor(int width, int height, RenderTextureFormat colorFormat, int depthBufferBits) : this() { }
		public TextureDimension dimension { get; set; }
	}

	public sealed class Cubemap : Texture { }
	public sealed class Sprite : Object { }

	public sealed class Shader : Object {
		internal static readonly List<string> ids = new List<string>();
		// The shaders the host or a test made; Find knows only these, as Unity knows only the shaders in the build.
		internal static readonly List<Shader> loaded = new List<Shader>();
		public Shader() { loaded.Add(this); }
		public static Shader Find(string name) => loaded.Find(s => s.name == name);
		public static int PropertyToID(string name) { if (!ids.Contains(name)) ids.Add(name); return ids.IndexOf(name); }
	}

	// Property values are kept by name in properties, where tests can read or seed them.
	public class Material : Object {
		public readonly Dictionary<string, object> properties;
		/// <summary>
		/// The shader argument is ignored and the material does not keep it, unlike Unity, where it
		/// becomes the material's shader.
		/// </summary>
		public Material(Shader shader) { properties = new Dictionary<string, object>(); }
		internal Material(Material source) { name = source.name + " (Instance)"; properties = new Dictionary<string, object>(source.properties); }
		public Color GetColor(string name) => properties.TryGetValue(name, out object v) ? (Color)v : default(Color);
		public void SetColor(string name, Color value) { properties[name] = value; }
		public void SetFloat(int nameID, float value) { properties[Shader.ids[nameID]] = value; }
		public void SetTexture(string name, Texture value) { properties[name] = value; }
		public void SetVector(string name, Vector4 value) { properties[name] = value; }
	}

	// The arrays are copied in and out, as Unity does.
	public sealed class Mesh : Object {
		Vector3[] v = new Vector3[0], n = new Vector3[0];
		Color[] c = new Color[0];
		public Vector3[] vertices { get => (Vector3[])v.Clone(); set => v = (Vector3[])value.Clone(); }
		public Vector3[] normals { get => (Vector3[])n.Clone(); set => n = (Vector3[])value.Clone(); }
		public Color[] colors { get => (Color[])c.Clone(); set => c = (Color[])value.Clone(); }
		public bool isReadable => true;
	}

	public sealed class MeshFilter : Component {
		public Mesh mesh { get; set; }
	}

	public class Renderer : Component {
		Material m;
		bool own;
		/// <summary>
		/// The box is the transform's world position and scale, not the mesh's extent, unlike
		/// Unity, which gives the world bounds of the rendered mesh.
		/// </summary>
		public Bounds bounds => new Bounds { center = transform.position, size = transform.lossyScale };
		// Reading material gives this renderer its own copy of an assigned one, as Unity does.
		public Material material { get { if (!own && m != null) { m = new Material(m); own = true; } return m; } set { m = value; own = false; } }
		public bool receiveShadows { get; set; } = true;
	}

	public class SkinnedMeshRenderer : Renderer {
		readonly Dictionary<int, float> weights = new Dictionary<int, float>();
		public Mesh sharedMesh { get; set; }
		public float GetBlendShapeWeight(int index) => weights.TryGetValue(index, out float w) ? w : 0;
		public void SetBlendShapeWeight(int index, float value) { weights[index] = value; }
	}

	public sealed class Light : Behaviour {
		public Color color { get; set; } = Color.white;
		public float intensity { get; set; } = 1;
		public float range { get; set; } = 10;
	}

	public sealed class ParticleSystem : Component {
		public void Play() { }
		public void Pause() { }
	}

	public sealed class Graphics {
		public static void Blit(Texture source, RenderTexture dest) { }
		public static void Blit(Texture source, RenderTexture dest, Material mat) { }
	}
}

namespace UnityEngine.Rendering {
	public enum TextureDimension { Cube = 4 }
}
