// Stand-in for the Unity engine's graphics and audio types: plain (nothing is drawn or played). Mesh keeps its data,
// Texture2D keeps its pixels (LoadImage and EncodeToPNG/JPG hand on to StbImageSharp and StbImageWriteSharp), missing art is blank.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
	/// <summary>
	/// Keeps mesh, texture, material and audio data in plain arrays and dictionaries, with no GPU
	/// or audio device behind them. Texture2D stores pixels bottom-up as Unity does, so loading and
	/// encoding flip rows when converting to and from top-down image files.
	/// </summary>
	public enum MeshTopology { Triangles = 0, Quads = 2, Lines = 3, LineStrip = 4, Points = 5 }
	public enum TextureFormat { Alpha8 = 1, RGB24 = 3, RGBA32 = 4, ARGB32 = 5, RGB565 = 7, R16 = 9, BGRA32 = 14, RGBAHalf = 17, RGBAFloat = 20, R8 = 63 }
	public enum FilterMode { Point, Bilinear, Trilinear }
	public enum TextureWrapMode { Repeat, Clamp, Mirror, MirrorOnce }
	public enum SpriteMeshType { FullRect, Tight }

	public partial class Mesh : Object
	{
		Vector3[] m_Vertices = new Vector3[0];
		Vector3[] m_Normals = new Vector3[0];
		Vector4[] m_Tangents = new Vector4[0];
		Vector2[] m_UV = new Vector2[0], m_UV2 = new Vector2[0];
		Color[] m_Colors = new Color[0];
		readonly List<int[]> m_SubMeshes = new List<int[]> { new int[0] };
		public Mesh() { name = ""; }
		public bool isReadable => true;
		public Rendering.IndexFormat indexFormat { get; set; }
		public int vertexCount => m_Vertices.Length;
		public Vector3[] vertices { get => (Vector3[])m_Vertices.Clone(); set => m_Vertices = (Vector3[])(value ?? new Vector3[0]).Clone(); }
		public Vector3[] normals { get => (Vector3[])m_Normals.Clone(); set => m_Normals = (Vector3[])(value ?? new Vector3[0]).Clone(); }
		public Vector4[] tangents { get => (Vector4[])m_Tangents.Clone(); set => m_Tangents = (Vector4[])(value ?? new Vector4[0]).Clone(); }
		public Vector2[] uv { get => (Vector2[])m_UV.Clone(); set => m_UV = (Vector2[])(value ?? new Vector2[0]).Clone(); }
		public Vector2[] uv2 { get => (Vector2[])m_UV2.Clone(); set => m_UV2 = (Vector2[])(value ?? new Vector2[0]).Clone(); }
		public Color[] colors { get => (Color[])m_Colors.Clone(); set => m_Colors = (Color[])(value ?? new Color[0]).Clone(); }
		public Color32[] colors32 { get => m_Colors.Select(c => (Color32)c).ToArray(); set => m_Colors = (value ?? new Color32[0]).Select(c => (Color)c).ToArray(); }
		/// <summary>
		/// Unlike Unity, which rejects indices that point past the vertex array with an error, this
		/// setter stores any indices.
		/// </summary>
		public int[] triangles { get => m_SubMeshes.SelectMany(s => s).ToArray(); set { m_SubMeshes.Clear(); m_SubMeshes.Add((int[])(value ?? new int[0]).Clone()); RecalculateBounds(); } }
		public int subMeshCount { get => m_SubMeshes.Count; set { while (m_SubMeshes.Count < value) m_SubMeshes.Add(new int[0]); while (m_SubMeshes.Count > value && value > 0) m_SubMeshes.RemoveAt(m_SubMeshes.Count - 1); } }
		public Bounds bounds { get; set; }
		public int[] GetTriangles(int submesh) => (int[])m_SubMeshes[submesh].Clone();
		public int[] GetIndices(int submesh) => GetTriangles(submesh);
		public void SetTriangles(int[] tris, int submesh) => SetTriangles(tris, submesh, true);
		public void SetTriangles(int[] tris, int submesh, bool calculateBounds) { subMeshCount = Math.Max(subMeshCount, submesh + 1); m_SubMeshes[submesh] = (int[])tris.Clone(); if (calculateBounds) RecalculateBounds(); }
		public void SetTriangles(List<int> tris, int submesh) => SetTriangles(tris.ToArray(), submesh);
		/// <summary>
		/// The topology is ignored: indices are kept as if they were triangles, whatever mode Unity
		/// would record.
		/// </summary>
		public void SetIndices(int[] indices, MeshTopology topology, int submesh) => SetTriangles(indices, submesh);
		public void SetVertices(List<Vector3> v) => vertices = v.ToArray();
		public void SetNormals(List<Vector3> v) => normals = v.ToArray();
		public void SetUVs(int channel, List<Vector2> uvs) { if (channel == 0) uv = uvs.ToArray(); else uv2 = uvs.ToArray(); }
		public void SetColors(List<Color> c) => colors = c.ToArray();
		public void GetVertices(List<Vector3> v) { v.Clear(); v.AddRange(m_Vertices); }
		public void GetNormals(List<Vector3> v) { v.Clear(); v.AddRange(m_Normals); }
		public void GetUVs(int channel, List<Vector2> uvs) { uvs.Clear(); uvs.AddRange(channel == 0 ? m_UV : m_UV2); }
		readonly Dictionary<int, List<Vector4>> m_UVn = new Dictionary<int, List<Vector4>>();
		public void SetUVs(int channel, List<Vector4> uvs) => m_UVn[channel] = new List<Vector4>(uvs);
		public void GetUVs(int channel, List<Vector4> uvs) { uvs.Clear(); if (m_UVn.TryGetValue(channel, out var l)) uvs.AddRange(l); }
		public void Clear() => Clear(true);
		public void Clear(bool keepVertexLayout) { m_Vertices = new Vector3[0]; m_Normals = new Vector3[0]; m_UV = new Vector2[0]; m_UV2 = new Vector2[0]; m_Colors = new Color[0]; m_Tangents = new Vector4[0]; m_SubMeshes.Clear(); m_SubMeshes.Add(new int[0]); bounds = default; }
		public void RecalculateBounds()
		{
			if (m_Vertices.Length == 0) { bounds = default; return; }
			var b = new Bounds(m_Vertices[0], Vector3.zero);
			foreach (var v in m_Vertices) b.Encapsulate(v);
			bounds = b;
		}
		public void RecalculateNormals()
		{
			var n = new Vector3[m_Vertices.Length];
			foreach (var sub in m_SubMeshes)
				for (int i = 0; i + 2 < sub.Length; i += 3)
				{
					var fn = Vector3.Cross(m_Vertices[sub[i + 1]] - m_Vertices[sub[i]], m_Vertices[sub[i + 2]] - m_Vertices[sub[i]]);
					n[sub[i]] += fn; n[sub[i + 1]] += fn; n[sub[i + 2]] += fn;
				}
			m_Normals = n.Select(v => v.normalized).ToArray();
		}
		/// <summary>
		/// Fills zero vectors, where Unity computes tangents from the normals and UVs.
		/// </summary>
		public void RecalculateTangents() { m_Tangents = new Vector4[m_Vertices.Length]; }
		public void Optimize() { }
		public void OptimizeReorderVertexBuffer() { }
		public void MarkDynamic() { }
		/// <summary>
		/// Nothing is uploaded and the mesh stays readable; in Unity, passing true makes the mesh
		/// data unreadable afterwards.
		/// </summary>
		public void UploadMeshData(bool markNoLongerReadable) { }
		/// <summary>
		/// mergeSubMeshes is ignored and everything lands in one submesh; colors, tangents and uv2
		/// are dropped. Normals and UVs are kept only if every source had a full set.
		/// </summary>
		public void CombineMeshes(CombineInstance[] combine, bool mergeSubMeshes = true, bool useMatrices = true)
		{
			var verts = new List<Vector3>(); var tris = new List<int>(); var norms = new List<Vector3>(); var uvs = new List<Vector2>();
			foreach (var ci in combine)
			{
				if (ci.mesh == null) continue;
				int off = verts.Count;
				verts.AddRange(ci.mesh.m_Vertices.Select(v => useMatrices ? ci.transform.MultiplyPoint3x4(v) : v));
				norms.AddRange(ci.mesh.m_Normals.Select(v => useMatrices ? ci.transform.MultiplyVector(v).normalized : v));
				uvs.AddRange(ci.mesh.m_UV);
				tris.AddRange(ci.mesh.GetTriangles(ci.subMeshIndex).Select(i => i + off));
			}
			vertices = verts.ToArray(); normals = norms.Count == verts.Count ? norms.ToArray() : new Vector3[0]; uv = uvs.Count == verts.Count ? uvs.ToArray() : new Vector2[0]; triangles = tris.ToArray();
		}
	}
	public struct CombineInstance { public Mesh mesh; public int subMeshIndex; public Matrix4x4 transform; }

	public partial class MeshFilter : Component
	{
		public Mesh sharedMesh { get; set; }
		public Mesh mesh { get { if (sharedMesh == null) sharedMesh = new Mesh(); return sharedMesh; } set => sharedMesh = value; }
	}

	public partial class Renderer : Component
	{
		Material[] m_Materials = new Material[] { new Material((Shader)null) };
		public bool enabled { get; set; } = true;
		/// <summary>
		/// Here this depends only on enabled and the active state, while Unity's isVisible means
		/// some camera sees the renderer.
		/// </summary>
		public bool isVisible => enabled && gameObject.activeInHierarchy;
		/// <summary>
		/// Returns the shared instance itself, unlike Unity, where reading material gives this
		/// renderer its own copy.
		/// </summary>
		public Material material { get => m_Materials.Length > 0 ? m_Materials[0] : null; set => m_Materials = new[] { value }; }
		public Material sharedMaterial { get => material; set => material = value; }
		public Material[] materials { get => m_Materials; set => m_Materials = value ?? new Material[0]; }
		public Material[] sharedMaterials { get => m_Materials; set => m_Materials = value ?? new Material[0]; }
		public int sortingOrder { get; set; }
		public string sortingLayerName { get; set; } = "Default";
		public Rendering.ShadowCastingMode shadowCastingMode { get; set; }
		public bool receiveShadows { get; set; } = true;
		public virtual Bounds bounds
		{
			get
			{
				var mf = GetComponent<MeshFilter>();
				if (mf == null || mf.sharedMesh == null) return new Bounds(transform.position, Vector3.zero);
				var lb = mf.sharedMesh.bounds; var m = transform.localToWorldMatrix;
				var b = new Bounds(m.MultiplyPoint3x4(lb.center), Vector3.zero);
				for (int i = 0; i < 8; i++) b.Encapsulate(m.MultiplyPoint3x4(lb.center + Vector3.Scale(lb.extents, new Vector3((i & 1) == 0 ? -1 : 1, (i & 2) == 0 ? -1 : 1, (i & 4) == 0 ? -1 : 1))));
				return b;
			}
		}
		public void GetPropertyBlock(MaterialPropertyBlock block) { }
		public void SetPropertyBlock(MaterialPropertyBlock block) { }
	}
	public partial class MeshRenderer : Renderer { }
	public partial class SkinnedMeshRenderer : Renderer { public Mesh sharedMesh { get; set; } }
	public partial class LineRenderer : Renderer
	{
		Vector3[] m_Positions = new Vector3[0];
		public int positionCount { get => m_Positions.Length; set => Array.Resize(ref m_Positions, value); }
		public float startWidth { get; set; } = 1f;
		public float endWidth { get; set; } = 1f;
		public float widthMultiplier { get; set; } = 1f;
		public Color startColor { get; set; } = Color.white;
		public Color endColor { get; set; } = Color.white;
		public bool useWorldSpace { get; set; } = true;
		public bool loop { get; set; }
		public void SetPosition(int index, Vector3 p) => m_Positions[index] = p;
		public Vector3 GetPosition(int index) => m_Positions[index];
		public void SetPositions(Vector3[] p) { m_Positions = (Vector3[])p.Clone(); }
		public int GetPositions(Vector3[] p) { Array.Copy(m_Positions, p, Math.Min(p.Length, m_Positions.Length)); return m_Positions.Length; }
	}
	public sealed class MaterialPropertyBlock { public void SetColor(string name, Color value) { } public void SetFloat(string name, float value) { } public void Clear() { } }

	public partial class Shader : Object
	{
		/// <summary>
		/// Always returns a new shader, even for a name that does not exist, where Unity returns
		/// null.
		/// </summary>
		public static Shader Find(string name) => new Shader { name = name };
		public static int PropertyToID(string name) => name.GetHashCode();
	}

	public partial class Material : Object
	{
		readonly Dictionary<string, object> m_Props = new Dictionary<string, object>();
		public Material(Shader shader) { this.shader = shader; }
		public Material(Material source) { shader = source.shader; foreach (var kv in source.m_Props) m_Props[kv.Key] = kv.Value; name = source.name; }
		public Shader shader { get; set; }
		public int renderQueue { get; set; }
		public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
		public Texture mainTexture { get => GetTexture("_MainTex"); set => SetTexture("_MainTex", value); }
		public Vector2 mainTextureScale { get; set; } = Vector2.one;
		public Vector2 mainTextureOffset { get; set; }
		public string[] shaderKeywords { get; set; } = new string[0];
		/// <summary>
		/// True only for names set on this material, whereas Unity checks the properties its shader
		/// declares.
		/// </summary>
		public bool HasProperty(string name) => m_Props.ContainsKey(name);
		public void SetColor(string name, Color value) => m_Props[name] = value;
		public Color GetColor(string name) => m_Props.TryGetValue(name, out var v) && v is Color c ? c : Color.white;
		public void SetFloat(string name, float value) => m_Props[name] = value;
		public float GetFloat(string name) => m_Props.TryGetValue(name, out var v) && v is float f ? f : 0f;
		public void SetInt(string name, int value) => m_Props[name] = value;
		public int GetInt(string name) => m_Props.TryGetValue(name, out var v) && v is int i ? i : 0;
		public void SetVector(string name, Vector4 value) => m_Props[name] = value;
		public Vector4 GetVector(string name) => m_Props.TryGetValue(name, out var v) && v is Vector4 x ? x : Vector4.zero;
		public void SetTexture(string name, Texture value) => m_Props[name] = value;
		public Texture GetTexture(string name) => m_Props.TryGetValue(name, out var v) ? v as Texture : null;
		public void SetTextureScale(string name, Vector2 value) => m_Props[name + "_ST"] = value;
		public void EnableKeyword(string keyword) { }
		public void DisableKeyword(string keyword) { }
		public void SetOverrideTag(string tag, string val) { }
	}

	public partial class Texture : Object
	{
		public virtual int width { get; set; }
		public virtual int height { get; set; }
		public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
		public TextureWrapMode wrapMode { get; set; }
		public int anisoLevel { get; set; }
	}

	public partial class Texture2D : Texture
	{
		Color32[] m_Pixels;
		int m_Width, m_Height;
		public TextureFormat format { get; private set; } = TextureFormat.RGBA32;
		public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, false) { }
		public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) { format = textureFormat; Resize(width, height); }
		public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear) : this(width, height, textureFormat, mipChain) { }
		public override int width { get => m_Width; set { } }
		public override int height { get => m_Height; set { } }
		public bool isReadable => true;
		public static Texture2D whiteTexture { get { var t = new Texture2D(4, 4); t.SetPixels32(Enumerable.Repeat(new Color32(255, 255, 255, 255), 16).ToArray()); return t; } }
		public static Texture2D blackTexture => new Texture2D(4, 4);
		public bool Reinitialize(int w, int h) { Resize(w, h); return true; }
		public bool Reinitialize(int w, int h, TextureFormat f, bool mip) { format = f; Resize(w, h); return true; }
		public bool Resize(int w, int h) { m_Width = Math.Max(0, w); m_Height = Math.Max(0, h); m_Pixels = new Color32[m_Width * m_Height]; return true; }
		public Color GetPixel(int x, int y) => m_Pixels[Mathf.Clamp(y, 0, m_Height - 1) * m_Width + Mathf.Clamp(x, 0, m_Width - 1)];
		/// <summary>
		/// Samples the nearest pixel without filtering, unlike Unity, which interpolates between
		/// the four nearest pixels.
		/// </summary>
		public Color GetPixelBilinear(float u, float v) => GetPixel((int)(u * m_Width), (int)(v * m_Height));
		public void SetPixel(int x, int y, Color c) { if (x >= 0 && y >= 0 && x < m_Width && y < m_Height) m_Pixels[y * m_Width + x] = c; }
		public Color[] GetPixels() => m_Pixels.Select(p => (Color)p).ToArray();
		public Color[] GetPixels(int x, int y, int w, int h) { var r = new Color[w * h]; for (int j = 0; j < h; j++) for (int i = 0; i < w; i++) r[j * w + i] = GetPixel(x + i, y + j); return r; }
		public Color32[] GetPixels32() => (Color32[])m_Pixels.Clone();
		public void SetPixels(Color[] colors) { for (int i = 0; i < Math.Min(colors.Length, m_Pixels.Length); i++) m_Pixels[i] = colors[i]; }
		public void SetPixels(int x, int y, int w, int h, Color[] colors) { for (int j = 0; j < h; j++) for (int i = 0; i < w; i++) SetPixel(x + i, y + j, colors[j * w + i]); }
		public void SetPixels32(Color32[] colors) { for (int i = 0; i < Math.Min(colors.Length, m_Pixels.Length); i++) m_Pixels[i] = colors[i]; }
		/// <summary>
		/// Always four bytes per pixel in RGBA order whatever format says, unlike Unity, which lays
		/// the bytes out by the texture's format.
		/// </summary>
		public byte[] GetRawTextureData() { var b = new byte[m_Pixels.Length * 4]; for (int i = 0; i < m_Pixels.Length; i++) { b[i * 4] = m_Pixels[i].r; b[i * 4 + 1] = m_Pixels[i].g; b[i * 4 + 2] = m_Pixels[i].b; b[i * 4 + 3] = m_Pixels[i].a; } return b; }
		public void LoadRawTextureData(byte[] data) { for (int i = 0; i < m_Pixels.Length && i * 4 + 3 < data.Length; i++) m_Pixels[i] = new Color32(data[i * 4], data[i * 4 + 1], data[i * 4 + 2], data[i * 4 + 3]); }
		public void Apply() { }
		public void Apply(bool updateMipmaps) { }
		public void Apply(bool updateMipmaps, bool makeNoLongerReadable) { }
		public void ReadPixels(Rect source, int destX, int destY) { }
		public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps) { }

		// Unity's rows run bottom-up; image files run top-down.
		internal bool LoadImageData(byte[] data)
		{
			try
			{
				var img = StbImageSharp.ImageResult.FromMemory(data, StbImageSharp.ColorComponents.RedGreenBlueAlpha);
				Resize(img.Width, img.Height);
				for (int y = 0; y < img.Height; y++)
					for (int x = 0; x < img.Width; x++)
					{
						int s = ((img.Height - 1 - y) * img.Width + x) * 4;
						m_Pixels[y * img.Width + x] = new Color32(img.Data[s], img.Data[s + 1], img.Data[s + 2], img.Data[s + 3]);
					}
				return true;
			}
			catch (Exception) { Resize(8, 8); return false; }
		}
		internal byte[] TopDownRGBA()
		{
			var b = new byte[m_Pixels.Length * 4];
			for (int y = 0; y < m_Height; y++)
				for (int x = 0; x < m_Width; x++)
				{
					var p = m_Pixels[(m_Height - 1 - y) * m_Width + x]; int d = (y * m_Width + x) * 4;
					b[d] = p.r; b[d + 1] = p.g; b[d + 2] = p.b; b[d + 3] = p.a;
				}
			return b;
		}
	}

	public static class ImageConversion
	{
		public static bool LoadImage(this Texture2D tex, byte[] data) => tex.LoadImageData(data);
		public static bool LoadImage(this Texture2D tex, byte[] data, bool markNonReadable) => tex.LoadImageData(data);
		public static byte[] EncodeToPNG(this Texture2D tex)
		{
			using var ms = new MemoryStream();
			new StbImageWriteSharp.ImageWriter().WritePng(tex.TopDownRGBA(), tex.width, tex.height, StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, ms);
			return ms.ToArray();
		}
		public static byte[] EncodeToJPG(this Texture2D tex) => EncodeToJPG(tex, 75);
		public static byte[] EncodeToJPG(this Texture2D tex, int quality)
		{
			using var ms = new MemoryStream();
			new StbImageWriteSharp.ImageWriter().WriteJpg(tex.TopDownRGBA(), tex.width, tex.height, StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, ms, quality);
			return ms.ToArray();
		}
	}

	public partial class RenderTexture : Texture
	{
		public RenderTexture(int width, int height, int depth) { this.width = width; this.height = height; }
		public static RenderTexture active { get; set; }
		public bool Create() => true;
		public void Release() { }
		public static RenderTexture GetTemporary(int width, int height, int depthBuffer = 0) => new RenderTexture(width, height, depthBuffer);
		public static void ReleaseTemporary(RenderTexture temp) { }
	}

	public partial class Sprite : Object
	{
		public Texture2D texture { get; private set; }
		public Rect rect { get; private set; }
		public Rect textureRect => rect;
		public Vector2 pivot { get; private set; }
		public float pixelsPerUnit { get; private set; } = 100f;
		/// <summary>
		/// Centered at the origin whatever the pivot is, while Unity shifts sprite bounds by the
		/// pivot.
		/// </summary>
		public Bounds bounds => new Bounds(Vector3.zero, new Vector3(rect.width / pixelsPerUnit, rect.height / pixelsPerUnit, 0));
		public Vector4 border => Vector4.zero;
		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => Create(texture, rect, pivot, 100f);
		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit) => new Sprite { texture = texture, rect = rect, pivot = pivot, pixelsPerUnit = pixelsPerUnit };
		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude, SpriteMeshType meshType) => Create(texture, rect, pivot, pixelsPerUnit);
	}

	public partial class AudioClip : Object
	{
		float[] m_Data;
		public int samples { get; private set; }
		public int channels { get; private set; }
		public int frequency { get; private set; }
		public float length => frequency > 0 ? (float)samples / frequency : 0f;
		public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) => new AudioClip { name = name, samples = lengthSamples, channels = channels, frequency = frequency, m_Data = new float[lengthSamples * channels] };
		public bool SetData(float[] data, int offsetSamples) { Array.Copy(data, 0, m_Data, offsetSamples * channels, Math.Min(data.Length, m_Data.Length - offsetSamples * channels)); return true; }
		public bool GetData(float[] data, int offsetSamples) { Array.Copy(m_Data, offsetSamples * channels, data, 0, Math.Min(data.Length, m_Data.Length - offsetSamples * channels)); return true; }
	}

	public partial class AudioSource : Behaviour
	{
		public AudioClip clip { get; set; }
		public float volume { get; set; } = 1f;
		public float pitch { get; set; } = 1f;
		public bool loop { get; set; }
		public bool mute { get; set; }
		public bool playOnAwake { get; set; } = true;
		public float spatialBlend { get; set; }
		public bool isPlaying { get; private set; }
		public float time { get; set; }
		public int timeSamples { get; set; }
		/// <summary>
		/// Only sets the flag: it stays true until Stop or Pause, because no playback ever reaches
		/// the end of the clip as it would in Unity.
		/// </summary>
		public void Play() { isPlaying = clip != null; }
		public void Play(ulong delay) => Play();
		public void PlayOneShot(AudioClip c) { }
		public void PlayOneShot(AudioClip c, float volumeScale) { }
		public void Stop() { isPlaying = false; }
		public void Pause() { isPlaying = false; }
		public void UnPause() { isPlaying = clip != null; }
	}
	public partial class AudioListener : Behaviour { public static float volume { get; set; } = 1f; }
}

namespace UnityEngine.Rendering
{
	public enum ShadowCastingMode { Off, On, TwoSided, ShadowsOnly }
	public enum IndexFormat { UInt16, UInt32 }
	public enum CompareFunction { Disabled, Never, Less, Equal, LessEqual, Greater, NotEqual, GreaterEqual, Always }
}
