// Stand-in for the Unity engine: textures, materials, meshes, cameras and the immediate-mode GUI.
// A renderer is not rebuilt: nothing is drawn. Each frame's GUI draws (texture, rect, colour, text)
// are recorded so that the host can show them, placed by GUI.matrix and in the order of GUI.depth.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;

namespace UnityEngine
{
	public enum TextureWrapMode { Repeat, Clamp }
	public enum TextureFormat { ARGB32 = 5, RGBA32 = 4 }
	public enum ScaleMode { StretchToFill, ScaleAndCrop, ScaleToFit }
	public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }
	public enum EventType { MouseDown = 0, MouseUp = 1, MouseDrag = 3, KeyDown = 4, KeyUp = 5, Repaint = 7, Layout = 8, repaint = 7 }

	public class Texture : Object
	{
		public virtual int width { get; set; }
		public virtual int height { get; set; }
		public TextureWrapMode wrapMode { get; set; }
	}

	public class Texture2D : Texture
	{
		Color[] pixels;
		public Texture2D(int width, int height)
		{
			this.width = width;
			this.height = height;
			pixels = new Color[width * height];
		}
		public Texture2D(int width, int height, TextureFormat format, bool mipmap) : this(width, height) { }
		internal static Texture2D FromPng(byte[] data)
		{
			var t = new Texture2D(0, 0);
			return t.LoadImage(data) ? t : null;
		}
		/// <summary>Reads the size from a PNG header; a failed load leaves Unity's 8x8 error texture.</summary>
		public bool LoadImage(byte[] data)
		{
			// Unity's LoadImage also decodes JPG and fills in the pixels; here only a PNG's size
			// is read, and every pixel stays (0, 0, 0, 0).
			bool png = data != null && data.Length >= 24 && data[0] == 0x89 && data[1] == 'P' && data[2] == 'N' && data[3] == 'G';
			width = png ? BigEndian(data, 16) : 8;
			height = png ? BigEndian(data, 20) : 8;
			pixels = new Color[width * height];
			return png;
		}
		static int BigEndian(byte[] d, int at) { return d[at] << 24 | d[at + 1] << 16 | d[at + 2] << 8 | d[at + 3]; }
		public void SetPixel(int x, int y, Color color) { if (x >= 0 && y >= 0 && x < width && y < height) pixels[y * width + x] = color; }
		/// <summary>
		/// Out-of-range coordinates are always clamped here; Unity repeats them instead when
		/// wrapMode is Repeat.
		/// </summary>
		public Color GetPixel(int x, int y) { return pixels[Mathf.Clamp(y, 0, height - 1) * width + Mathf.Clamp(x, 0, width - 1)]; }
		/// <summary>
		/// Does nothing here; in Unity, Apply uploads the pixels changed by SetPixel to the GPU.
		/// </summary>
		public void Apply() { }
	}

	/// <summary>Writes blank PNG files (placeholder art and screenshots).</summary>
	public static class Png
	{
		public static byte[] Blank(int width, int height)
		{
			var raw = new MemoryStream();
			using (var z = new ZLibStream(raw, CompressionLevel.Fastest, true))
				for (int y = 0; y < height; y++) z.Write(new byte[1 + width * 4], 0, 1 + width * 4);
			var png = new MemoryStream();
			png.Write(new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A }, 0, 8);
			Chunk(png, "IHDR", new[] { (byte)(width >> 24), (byte)(width >> 16), (byte)(width >> 8), (byte)width,
				(byte)(height >> 24), (byte)(height >> 16), (byte)(height >> 8), (byte)height, (byte)8, (byte)6, (byte)0, (byte)0, (byte)0 });
			Chunk(png, "IDAT", raw.ToArray());
			Chunk(png, "IEND", new byte[0]);
			return png.ToArray();
		}
		static void Chunk(Stream s, string type, byte[] data)
		{
			byte[] head = { (byte)(data.Length >> 24), (byte)(data.Length >> 16), (byte)(data.Length >> 8), (byte)data.Length,
				(byte)type[0], (byte)type[1], (byte)type[2], (byte)type[3] };
			s.Write(head, 0, 8);
			s.Write(data, 0, data.Length);
			uint crc = 0xFFFFFFFF;
			foreach (byte b in new ArraySegment<byte>(head, 4, 4)) crc = Crc(crc, b);
			foreach (byte b in data) crc = Crc(crc, b);
			crc ^= 0xFFFFFFFF;
			s.Write(new[] { (byte)(crc >> 24), (byte)(crc >> 16), (byte)(crc >> 8), (byte)crc }, 0, 4);
		}
		static uint Crc(uint crc, byte b)
		{
			crc ^= b;
			for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1;
			return crc;
		}
	}

	public class Shader : Object
	{
		/// <summary>
		/// Always gives a new shader with the given name, even a name no shader has; Unity's Find
		/// returns null then.
		/// </summary>
		public static Shader Find(string name) { return new Shader { name = name }; }
	}

	public class Material : Object
	{
		readonly Dictionary<string, float> floats = new Dictionary<string, float>();
		public Shader shader { get; set; }
		public Texture mainTexture { get; set; }
		public Color color { get; set; } = Color.white;
		/// <summary>The float properties a shader of this material declares (set up by the host).</summary>
		public List<string> properties = new List<string>();
		public Material() { }
		/// <summary>
		/// Values set with SetFloat are not copied, unlike Unity's copy constructor, so a copy,
		/// including the ones Renderer.materials makes, reads 0 for every float.
		/// </summary>
		public Material(Material source) { shader = source.shader; mainTexture = source.mainTexture; color = source.color; properties = new List<string>(source.properties); name = source.name; }
		public bool HasProperty(string propertyName) { return properties.Contains(propertyName); }
		public void SetFloat(string propertyName, float value) { floats[propertyName] = value; }
		public float GetFloat(string propertyName) { return floats.TryGetValue(propertyName, out float v) ? v : 0; }
	}

	public class Renderer : Component
	{
		Material[] shared = { new Material() };
		bool instanced;
		public bool enabled { get; set; } = true;
		public Material sharedMaterial { get { return shared[0]; } set { shared[0] = value; } }
		public Material[] sharedMaterials { get { return shared; } set { shared = value; instanced = false; } }
		/// <summary>Like Unity, the first read gives this renderer its own copies of its materials.</summary>
		public Material[] materials
		{
			get
			{
				if (!instanced) { shared = Array.ConvertAll(shared, m => m == null ? null : new Material(m)); instanced = true; }
				return shared;
			}
			set { shared = value; instanced = true; }
		}
		public Material material { get { return materials[0]; } set { materials[0] = value; } }
	}
	public class MeshRenderer : Renderer { }

	public class Mesh : Object
	{
		public Vector3[] vertices { get; set; } = new Vector3[0];
		public Vector2[] uv { get; set; } = new Vector2[0];
		public int[] triangles { get; set; } = new int[0];
		public Color[] colors { get; set; } = new Color[0];
		public Vector3[] normals { get; private set; } = new Vector3[0];
		public void Clear() { vertices = new Vector3[0]; uv = new Vector2[0]; triangles = new int[0]; colors = new Color[0]; normals = new Vector3[0]; }
		public void RecalculateBounds() { }
		/// <summary>
		/// Every normal is set to (0, 0, -1) whatever the triangles; Unity computes the normals
		/// from the triangles.
		/// </summary>
		public void RecalculateNormals() { normals = Array.ConvertAll(vertices, v => new Vector3(0, 0, -1)); }
	}
	public class MeshFilter : Component
	{
		/// <summary>
		/// Unlike Unity, reading mesh does not make a copy of a shared mesh, so mesh and sharedMesh
		/// are always the same object.
		/// </summary>
		public Mesh mesh { get; set; } = new Mesh();
		public Mesh sharedMesh { get { return mesh; } set { mesh = value; } }
	}

	/// <summary>A perspective or orthographic camera looking along its forward axis.</summary>
	public class Camera : Behaviour
	{
		public static Camera main { get { return (Camera)Object.FindObjectsOfType(typeof(Camera)).FirstOrDefaultCamera(); } }
		public bool orthographic { get; set; }
		public float orthographicSize { get; set; } = 5;
		public float fieldOfView { get; set; } = 60;
		public float fov { get { return fieldOfView; } set { fieldOfView = value; } }
		public float depth { get; set; }
		public Color backgroundColor { get; set; }
		float Aspect { get { return (float)Screen.width / Screen.height; } }

		public Vector3 WorldToScreenPoint(Vector3 position)
		{
			Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
			float halfHeight = orthographic ? orthographicSize : local.z * MathF.Tan(fieldOfView * Mathf.Deg2Rad / 2);
			float halfWidth = halfHeight * Aspect;
			return new Vector3((local.x / halfWidth + 1) * Screen.width / 2, (local.y / halfHeight + 1) * Screen.height / 2, local.z);
		}
		public Ray ScreenPointToRay(Vector3 position)
		{
			float nx = position.x / Screen.width * 2 - 1, ny = position.y / Screen.height * 2 - 1;
			if (orthographic)
				return new Ray(transform.position + transform.rotation * new Vector3(nx * orthographicSize * Aspect, ny * orthographicSize, 0), transform.forward);
			float t = MathF.Tan(fieldOfView * Mathf.Deg2Rad / 2);
			return new Ray(transform.position, transform.rotation * new Vector3(nx * t * Aspect, ny * t, 1));
		}
	}
	static class CameraListExtensions
	{
		internal static Object FirstOrDefaultCamera(this Object[] cameras)
		{
			foreach (Object c in cameras) if (((Camera)c).enabled && ((Camera)c).gameObject.tag == "MainCamera") return c;
			return null;
		}
	}

	/// <summary>One recorded GUI draw: a texture in a rect, or a label.</summary>
	public struct GUIDraw
	{
		public string kind, texture, text;
		public Rect rect;
		public Color color;
		public int depth;
		public override string ToString()
		{
			return string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0} {1} ({2:0.#}, {3:0.#}, {4:0.#}, {5:0.#}) rgba({6:0.##}, {7:0.##}, {8:0.##}, {9:0.##}){10}",
				kind, kind == "label" ? "\"" + text + "\"" : texture ?? "null", rect.x, rect.y, rect.width, rect.height, color.r, color.g, color.b, color.a, depth != 0 ? " depth " + depth : "");
		}
	}

	public class Event
	{
		public EventType type { get; internal set; } = EventType.Repaint;
		public static Event current { get; internal set; } = new Event();
	}

	public static class GUI
	{
		static List<GUIDraw> building = new List<GUIDraw>();
		/// <summary>The draws of the last complete frame's OnGUI calls.</summary>
		public static IReadOnlyList<GUIDraw> LastFrame { get; private set; } = new List<GUIDraw>();
		public static Color color { get; set; } = Color.white;
		public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;
		public static int depth { get; set; }

		internal static void Reset() { building = new List<GUIDraw>(); LastFrame = building; }
		internal static void BeginFrame() { building = new List<GUIDraw>(); Event.current = new Event(); }
		/// <summary>Like the engine, a lower depth is drawn on top; draws of one depth keep their order.</summary>
		internal static void EndFrame() { LastFrame = building.OrderByDescending(d => d.depth).ToList(); }
		internal static void BeginOnGUI() { color = Color.white; matrix = Matrix4x4.identity; depth = 0; }
		/// <summary>The draws recorded so far in this frame's OnGUI calls.</summary>
		public static IReadOnlyList<GUIDraw> ThisFrame { get { return building; } }
		/// <summary>The rect is placed and scaled by GUI.matrix about its centre; a rotation is not recorded.</summary>
		internal static void Record(string kind, Texture texture, Rect rect, Color tint, string text = null)
		{
			Vector3 centre = matrix.MultiplyPoint(new Vector3(rect.center.x, rect.center.y, 0));
			float width = rect.width * new Vector2(matrix.m00, matrix.m10).magnitude, height = rect.height * new Vector2(matrix.m01, matrix.m11).magnitude;
			rect = new Rect(centre.x - width / 2, centre.y - height / 2, width, height);
			building.Add(new GUIDraw { kind = kind, texture = texture == null ? null : texture.name, rect = rect, color = tint, text = text, depth = depth });
		}

		public static void DrawTexture(Rect position, Texture image) { Record("texture", image, position, color); }
		/// <summary>
		/// These overloads ignore the scale mode, alpha blend and aspect and record the whole rect;
		/// Unity fits ScaleToFit and ScaleAndCrop images inside it.
		/// </summary>
		public static void DrawTexture(Rect position, Texture image, ScaleMode scaleMode) { Record("texture", image, position, color); }
		public static void DrawTexture(Rect position, Texture image, ScaleMode scaleMode, bool alphaBlend) { Record("texture", image, position, color); }
		public static void DrawTexture(Rect position, Texture image, ScaleMode scaleMode, bool alphaBlend, float imageAspect) { Record("texture", image, position, color); }
		public static void DrawTextureWithTexCoords(Rect position, Texture image, Rect texCoords) { Record("texture", image, position, color); }
		public static void Label(Rect position, string text) { Record("label", null, position, color, text); }
	}

	public static class GUILayout
	{
		/// <summary>
		/// Records a zero rect and returns the text unchanged; Unity's TextField takes a layout
		/// rect and returns the text as the user edited it.
		/// </summary>
		public static string TextField(string text) { GUI.Record("textfield", null, new Rect(0, 0, 0, 0), GUI.color, text); return text; }
	}

	public static class GUIUtility
	{
		public static void RotateAroundPivot(float angle, Vector2 pivotPoint)
		{
			GUI.matrix = Matrix4x4.TRS(pivotPoint, Quaternion.Euler(0, 0, angle), Vector3.one) * Matrix4x4.TRS(-pivotPoint, Quaternion.identity, Vector3.one) * GUI.matrix;
		}
	}

	public static class Graphics
	{
		public static void DrawTexture(Rect screenRect, Texture texture, Rect sourceRect, int leftBorder, int rightBorder, int topBorder, int bottomBorder, Color color)
		{
			// sourceRect and the four borders are ignored; only the screen rect, texture and
			// colour are recorded.
			GUI.Record("texture", texture, screenRect, color);
		}
	}

	public static class Gizmos
	{
		public static Color color { get; set; }
		public static void DrawLine(Vector3 from, Vector3 to) { }
	}
}
