// Stand-in for the Unity engine's textures, WWW over file:// addresses, asset bundles, caching,
// quality settings, Handheld and WaitForEndOfFrame. Textures hold their pixels in memory (row 0 at
// the bottom, as in Unity); images are decoded with StbImageSharp; the screen is blank.
using System;
using System.IO;
using StbImageSharp;

namespace UnityEngine
{
	public enum TextureFormat { RGB24 = 3, RGBA32 = 4 }

	public class Texture2D : Object
	{
		Color[] _pixels;

		public int width { get; private set; }
		public int height { get; private set; }
		public TextureFormat format { get; private set; }

		public Texture2D(int width, int height, TextureFormat format, bool mipmap)
		{
			this.format = format;
			Resize(width, height);
		}

		public bool Resize(int width, int height)
		{
			this.width = width;
			this.height = height;
			_pixels = new Color[width * height];
			return true;
		}

		public Color[] GetPixels(int miplevel) { return (Color[])_pixels.Clone(); }

		public void SetPixels(Color[] colors, int miplevel) { Array.Copy(colors, _pixels, _pixels.Length); }

		public Color GetPixel(int x, int y)
		{
			x = Mathf.Clamp(x, 0, width - 1);
			y = Mathf.Clamp(y, 0, height - 1);
			return _pixels[y * width + x];
		}

		/// <summary>Samples at normalized u, v between the four nearest pixel centres, clamped at the edges.</summary>
		public Color GetPixelBilinear(float u, float v)
		{
			float x = u * width - 0.5f;
			float y = v * height - 0.5f;
			int x0 = (int)Math.Floor(x);
			int y0 = (int)Math.Floor(y);
			float fx = x - x0;
			float fy = y - y0;
			Color bottom = Color.Lerp(GetPixel(x0, y0), GetPixel(x0 + 1, y0), fx);
			Color top = Color.Lerp(GetPixel(x0, y0 + 1), GetPixel(x0 + 1, y0 + 1), fx);
			return Color.Lerp(bottom, top, fy);
		}

		/// <summary>
		/// Apply does nothing here because the pixels live only in memory, while in Unity it
		/// uploads the pixel changes to the graphics card.
		/// </summary>
		public void Apply() { }

		/// <summary>Copies from the screen, which this stand-in leaves blank (black).</summary>
		public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps)
		{
			for (int y = 0; y < (int)source.height && destY + y < height; y++)
				for (int x = 0; x < (int)source.width && destX + x < width; x++)
					_pixels[(destY + y) * width + destX + x] = Color.black;
		}
	}

	public class AssetBundle : Object
	{
		internal byte[] bytes;
	}

	public class WWW : IDisposable
	{
		public byte[] bytes { get; private set; }
		public string error { get; private set; }

		public WWW(string url)
		{
			const string FILE = "file://";
			if (!url.StartsWith(FILE))
				error = "Only file:// addresses can be read here: " + url;
			else if (!File.Exists(url.Substring(FILE.Length)))
				error = "Couldn't open file " + url.Substring(FILE.Length);
			else
				bytes = File.ReadAllBytes(url.Substring(FILE.Length));
		}

		/// <summary>
		/// The version is ignored and nothing is cached, so each call reads the file again.
		/// </summary>
		public static WWW LoadFromCacheOrDownload(string url, int version)
		{
			return new WWW(url);
		}

		public AssetBundle assetBundle
		{
			get { return error == null ? new AssetBundle { name = "AssetBundle", bytes = bytes } : null; }
		}

		public void LoadImageIntoTexture(Texture2D texture)
		{
			if (error != null) return;
			ImageResult image = ImageResult.FromMemory(bytes, ColorComponents.RedGreenBlueAlpha);
			texture.Resize(image.Width, image.Height);
			Color[] pixels = new Color[image.Width * image.Height];
			for (int y = 0; y < image.Height; y++)
				for (int x = 0; x < image.Width; x++)
				{
					int i = ((image.Height - 1 - y) * image.Width + x) * 4;
					pixels[y * image.Width + x] = new Color(image.Data[i] / 255f, image.Data[i + 1] / 255f, image.Data[i + 2] / 255f, image.Data[i + 3] / 255f);
				}
			texture.SetPixels(pixels, 0);
		}

		public void Dispose() { }
	}

	public static class Caching
	{
		public static bool ready { get { return true; } }
	}

	public static class QualitySettings
	{
		static int _level = 3;

		public static string[] names { get { return new[] { "Fastest", "Fast", "Simple", "Good", "Beautiful", "Fantastic" }; } }

		public static int GetQualityLevel() { return _level; }

		public static void SetQualityLevel(int index, bool applyExpensiveChanges) { _level = index; }
	}

	public enum FullScreenMovieControlMode { Full, Minimal, CancelOnInput, Hidden }

	public enum FullScreenMovieScalingMode { None, AspectFit, AspectFill, Fill }

	public static class Handheld
	{
		/// <summary>
		/// No movie plays: a line is printed and true is returned at once.
		/// </summary>
		public static bool PlayFullScreenMovie(string path, Color bgColor, FullScreenMovieControlMode controlMode, FullScreenMovieScalingMode scalingMode)
		{
			Console.WriteLine(string.Format("[Handheld] plays movie {0} ({1}, {2})", path, controlMode, scalingMode));
			return true;
		}
	}

	public class WaitForEndOfFrame { }
}
