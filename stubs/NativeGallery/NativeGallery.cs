// Stand-in for NativeGallery (the global gallery class): there is no device gallery. Permissions are granted, saving to the gallery
// reports failure, and images are read from the given file paths (scaled down to maxSize).
using System;
using System.IO;
using UnityEngine;

public static partial class NativeGallery
{
	public enum Permission { Denied = 0, Granted = 1, ShouldAsk = 2 }
	public enum PermissionType { Read = 0, Write = 1 }
	public delegate void MediaSaveCallback(bool success, string path);

	public static Permission CheckPermission(PermissionType permissionType) => Permission.Granted;
	public static Permission RequestPermission(PermissionType permissionType) => Permission.Granted;

	public static Permission SaveImageToGallery(byte[] mediaBytes, string album, string filename, MediaSaveCallback callback = null)
	{
		callback?.Invoke(false, null);
		return Permission.Granted;
	}

	/// <summary>Returns null when the file is missing or is not an image.</summary>
	public static Texture2D LoadImageAtPath(string imagePath, int maxSize = -1, bool markTextureNonReadable = true, bool generateMipmaps = true, bool linearColorSpace = false)
	{
		if (string.IsNullOrEmpty(imagePath) || !File.Exists(imagePath)) return null;
		var tex = new Texture2D(2, 2);
		if (!tex.LoadImage(File.ReadAllBytes(imagePath))) return null;
		return maxSize > 0 && Math.Max(tex.width, tex.height) > maxSize ? ScaleDown(tex, maxSize) : tex;
	}

	/// <summary>The file's bytes, or a PNG of the image scaled down to maxSize when it is larger.</summary>
	public static byte[] GetImageByteArray(string imagePath, int maxSize = -1)
	{
		if (string.IsNullOrEmpty(imagePath) || !File.Exists(imagePath)) return null;
		var bytes = File.ReadAllBytes(imagePath);
		var tex = new Texture2D(2, 2);
		if (maxSize <= 0 || !tex.LoadImage(bytes) || Math.Max(tex.width, tex.height) <= maxSize) return bytes;
		return ScaleDown(tex, maxSize).EncodeToPNG();
	}

	static Texture2D ScaleDown(Texture2D source, int maxSize)
	{
		float f = (float)maxSize / Math.Max(source.width, source.height);
		int w = Math.Max(1, (int)(source.width * f)), h = Math.Max(1, (int)(source.height * f));
		var pixels = new Color[w * h];
		for (int y = 0; y < h; y++)
			for (int x = 0; x < w; x++)
				pixels[y * w + x] = source.GetPixel(x * source.width / w, y * source.height / h);
		var result = new Texture2D(w, h);
		result.SetPixels(pixels);
		result.Apply();
		return result;
	}
}
