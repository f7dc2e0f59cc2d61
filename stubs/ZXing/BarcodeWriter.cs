// Stand-in for ZXing.Net's Unity build: BarcodeWriter writes Color32[] pixels. Encoding is handed on to the ZXing.Net package;
// only the rendering into Unity colours is here.
using System;
using UnityEngine;
using ZXing.Common;
using ZXing.Rendering;

namespace ZXing
{
	public partial class BarcodeWriter : BarcodeWriter<Color32[]>
	{
		public BarcodeWriter() { Renderer = new Unity.Color32Renderer(); }
	}
}

namespace ZXing.Unity
{
	/// <summary>One Color32 per module pixel; rows run bottom-up as in a Texture2D, so the code reads upright.</summary>
	public partial class Color32Renderer : IBarcodeRenderer<Color32[]>
	{
		static readonly Color32 Foreground = new Color32(0, 0, 0, 255), Background = new Color32(255, 255, 255, 255);

		public Color32[] Render(BitMatrix matrix, BarcodeFormat format, string content) => Render(matrix, format, content, null);
		public Color32[] Render(BitMatrix matrix, BarcodeFormat format, string content, EncodingOptions options)
		{
			int w = matrix.Width, h = matrix.Height;
			var pixels = new Color32[w * h];
			for (int y = 0; y < h; y++)
				for (int x = 0; x < w; x++)
					pixels[(h - 1 - y) * w + x] = matrix[x, y] ? Foreground : Background;
			return pixels;
		}
	}
}
