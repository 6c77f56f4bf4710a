// Stand-in for Unity's renderers, materials, shaders, textures and meshes (see README): plain holders, no drawing.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;

namespace UnityEngine
{
	public class Renderer : Component
	{
		public bool enabled = true;
		public Material[] sharedMaterials = new Material[0];

		public Material sharedMaterial
		{
			get { return sharedMaterials != null && sharedMaterials.Length > 0 ? sharedMaterials[0] : null; }
			set
			{
				if (sharedMaterials == null || sharedMaterials.Length == 0) sharedMaterials = new Material[1];
				sharedMaterials[0] = value;
			}
		}

		public Material material
		{
			get
			{
				Material m = sharedMaterial;
				if (m == null || m.owner != this) sharedMaterial = m = Own(m);
				return m;
			}
			set { sharedMaterial = value; }
		}

		public Material[] materials
		{
			get
			{
				if (sharedMaterials == null || sharedMaterials.Length == 0) sharedMaterial = null;
				for (int i = 0; i < sharedMaterials.Length; i++)
					if (sharedMaterials[i] == null || sharedMaterials[i].owner != this) sharedMaterials[i] = Own(sharedMaterials[i]);
				return (Material[])sharedMaterials.Clone();
			}
			set { sharedMaterials = value == null ? new Material[0] : (Material[])value.Clone(); }
		}

		public Bounds bounds
		{
			// A fixed unit-size box at the transform's position; Unity's bounds enclose the
			// rendered geometry in world space.
			get { return new Bounds(transform.position, Vector3.one); }
		}

		Material Own(Material m)
		{
			// The copy keeps the source's name; Unity names an instanced material with "
			// (Instance)" appended.
			Material copy = m == null ? new Material() : new Material(m);
			copy.owner = this;
			return copy;
		}
	}

	public class MeshRenderer : Renderer
	{
	}

	public class SkinnedMeshRenderer : Renderer
	{
	}

	public class LineRenderer : Renderer
	{
		internal int vertexCount = 2;
		internal Vector3[] positions;
		internal float startWidth = 1f, endWidth = 1f;
		internal Color startColor = Color.white, endColor = Color.white;

		public void SetVertexCount(int count)
		{
			vertexCount = Math.Max(0, count);
			positions = new Vector3[vertexCount];
		}

		public void SetPosition(int index, Vector3 position)
		{
			if (positions == null || positions.Length != vertexCount) positions = new Vector3[vertexCount];
			if (index >= 0 && index < vertexCount) positions[index] = position;
			else Debug.LogError("LineRenderer.SetPosition index out of bounds");
		}

		public void SetWidth(float start, float end)
		{
			startWidth = start;
			endWidth = end;
		}

		public void SetColors(Color start, Color end)
		{
			startColor = start;
			endColor = end;
		}
	}

	public class TrailRenderer : Renderer
	{
		public float startWidth = 1f;
	}

	public class Material : Object
	{
		internal Renderer owner;
		public Shader shader;
		Dictionary<string, float> floats;
		Dictionary<string, Vector4> vectors;
		Dictionary<string, Color> colors;
		Dictionary<string, Texture> textures;
		Dictionary<string, Vector2> scales;

		internal Material()
		{
		}

		internal Material(Material source)
		{
			name = source.name;
			shader = source.shader;
			if (source.floats != null) floats = new Dictionary<string, float>(source.floats);
			if (source.vectors != null) vectors = new Dictionary<string, Vector4>(source.vectors);
			if (source.colors != null) colors = new Dictionary<string, Color>(source.colors);
			if (source.textures != null) textures = new Dictionary<string, Texture>(source.textures);
			if (source.scales != null) scales = new Dictionary<string, Vector2>(source.scales);
		}

		public Color color
		{
			get { return GetColor("_Color"); }
			set { SetColor("_Color", value); }
		}

		public Vector2 mainTextureScale
		{
			get { return scales != null && scales.TryGetValue("_MainTex", out Vector2 s) ? s : Vector2.one; }
			set { (scales ??= new Dictionary<string, Vector2>())["_MainTex"] = value; }
		}

		public void SetFloat(string propertyName, float value)
		{
			(floats ??= new Dictionary<string, float>())[propertyName] = value;
		}

		public float GetFloat(string propertyName)
		{
			return floats != null && floats.TryGetValue(propertyName, out float f) ? f : 0f;
		}

		public void SetColor(string propertyName, Color value)
		{
			(colors ??= new Dictionary<string, Color>())[propertyName] = value;
		}

		public Color GetColor(string propertyName)
		{
			return colors != null && colors.TryGetValue(propertyName, out Color c) ? c : Color.white;
		}

		public void SetVector(string propertyName, Vector4 value)
		{
			(vectors ??= new Dictionary<string, Vector4>())[propertyName] = value;
		}

		public void SetTexture(string propertyName, Texture value)
		{
			(textures ??= new Dictionary<string, Texture>())[propertyName] = value;
		}

		public bool HasProperty(string propertyName)
		{
			// "_Color" and "_MainTex" always count as present, whatever the shader; Unity answers
			// from the material's shader.
			return propertyName == "_Color" || propertyName == "_MainTex"
				|| (floats != null && floats.ContainsKey(propertyName))
				|| (vectors != null && vectors.ContainsKey(propertyName))
				|| (colors != null && colors.ContainsKey(propertyName))
				|| (textures != null && textures.ContainsKey(propertyName));
		}
	}

	public class Shader : Object
	{
		static readonly Dictionary<string, int> ids = new Dictionary<string, int>();

		internal Shader()
		{
		}

		public static Shader Find(string name)
		{
			// Any name gives a new Shader, never null; Unity returns null when no shader has that
			// name.
			return new Shader { name = name };
		}

		public static int PropertyToID(string name)
		{
			lock (ids)
			{
				if (!ids.TryGetValue(name, out int id)) ids[name] = id = ids.Count + 1;
				return id;
			}
		}

		/// <summary>
		/// Does nothing here; Unity sets the color as a global shader property.
		/// </summary>
		public static void SetGlobalColor(int nameID, Color color)
		{
		}
	}

	public class Texture : Object
	{
		internal int w, h;

		internal Texture()
		{
		}

		public int width
		{
			get { return w; }
		}

		public int height
		{
			get { return h; }
		}
	}

	public class Texture2D : Texture
	{
		public Texture2D(int width, int height)
		{
			w = width;
			h = height;
		}

		/// <summary>
		/// Copies nothing; Unity reads pixels from the active render target into the texture.
		/// </summary>
		public void ReadPixels(Rect source, int destX, int destY)
		{
		}

		public void Apply()
		{
		}

		public byte[] EncodeToPNG()
		{
			MemoryStream png = new MemoryStream();
			png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });
			MemoryStream header = new MemoryStream();
			WriteInt(header, Math.Max(1, w));
			WriteInt(header, Math.Max(1, h));
			header.Write(new byte[] { 8, 6, 0, 0, 0 });
			WriteChunk(png, "IHDR", header.ToArray());
			MemoryStream data = new MemoryStream();
			using (ZLibStream z = new ZLibStream(data, CompressionLevel.Fastest, true))
			{
				// Every row is zero bytes, so the image holds none of the texture's content, and a
				// zero width or height becomes 1; Unity encodes the texture's pixels.
				byte[] row = new byte[1 + 4 * Math.Max(1, w)];
				for (int y = 0; y < Math.Max(1, h); y++) z.Write(row);
			}
			WriteChunk(png, "IDAT", data.ToArray());
			WriteChunk(png, "IEND", new byte[0]);
			return png.ToArray();
		}

		static void WriteInt(Stream s, int v)
		{
			s.Write(new byte[] { (byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v });
		}

		static void WriteChunk(Stream s, string type, byte[] data)
		{
			byte[] typeBytes = System.Text.Encoding.ASCII.GetBytes(type);
			WriteInt(s, data.Length);
			s.Write(typeBytes);
			s.Write(data);
			uint crc = 0xFFFFFFFF;
			foreach (byte[] part in new[] { typeBytes, data })
				foreach (byte b in part)
				{
					crc ^= b;
					for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320 : crc >> 1;
				}
			WriteInt(s, (int)~crc);
		}
	}

	public class RenderTexture : Texture
	{
		/// <summary>
		/// The depth argument is ignored; Unity uses it to size the depth buffer.
		/// </summary>
		public RenderTexture(int width, int height, int depth)
		{
			w = width;
			h = height;
		}
	}

	public class Mesh : Object
	{
		internal MeshFilter owner;
		Vector3[] vertexArray = new Vector3[0];
		Vector3[] normalArray = new Vector3[0];
		int[] triangleArray = new int[0];

		internal Mesh()
		{
		}

		internal Mesh(Mesh source)
		{
			name = source.name;
			vertexArray = (Vector3[])source.vertexArray.Clone();
			normalArray = (Vector3[])source.normalArray.Clone();
			triangleArray = (int[])source.triangleArray.Clone();
		}

		public Vector3[] vertices
		{
			get { return (Vector3[])vertexArray.Clone(); }
			set { vertexArray = value == null ? new Vector3[0] : (Vector3[])value.Clone(); }
		}

		public Vector3[] normals
		{
			get { return (Vector3[])normalArray.Clone(); }
			set { normalArray = value == null ? new Vector3[0] : (Vector3[])value.Clone(); }
		}

		public int[] triangles
		{
			get { return (int[])triangleArray.Clone(); }
			set { triangleArray = value == null ? new int[0] : (int[])value.Clone(); }
		}

		public int vertexCount
		{
			get { return vertexArray.Length; }
		}
	}

	public class MeshFilter : Component
	{
		public Mesh sharedMesh;

		public Mesh mesh
		{
			get
			{
				if (sharedMesh == null || sharedMesh.owner != this)
					sharedMesh = new Mesh(sharedMesh ?? new Mesh()) { owner = this };
				return sharedMesh;
			}
			set { sharedMesh = value; }
		}
	}
}
