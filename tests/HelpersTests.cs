/*
 * Checks StringEncryption round trips and Helpers' coroutines, collection, scene, object, bundle
 * and texture utilities against the engine. Coroutines run through _Run, which advances one engine
 * frame per step until the enumerator ends. The bundle and image tests write temporary files: a
 * bundle of three arbitrary bytes, and a PNG that _Png builds byte by byte, so that
 * LoadImageIntoTexture reads a known 2x1 image.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;
using Xunit;

public class StringEncryptionTests
{
	[Fact]
	public void EncryptThenDecrypt_GivesTheTextBackWithRandomOrDefaultIvAndSalt()
	{
		// Encrypting with a random IV and salt gives different text each time, yet each output
		// decrypts back, non-ASCII text included.
		string random = StringEncryption.EncryptString("Hello, 世界", "secret");
		Assert.NotEqual(random, StringEncryption.EncryptString("Hello, 世界", "secret"));
		Assert.Equal("Hello, 世界", StringEncryption.DecryptString(random, "secret"));
		// With false, the default IV and salt are used, so the output repeats and the string and
		// byte overloads agree. The output begins with that IV in Base64 and a colon, and a wrong
		// password throws a CryptographicException or a subclass of it.
		string fixedIv = StringEncryption.EncryptString("Hello", "secret", false);
		Assert.Equal(fixedIv, StringEncryption.EncryptString(Encoding.UTF8.GetBytes("Hello"), "secret", false));
		Assert.StartsWith(Convert.ToBase64String(StringEncryption.DEFAULT_IV) + ":", fixedIv);
		Assert.Equal("Hello", StringEncryption.DecryptString(fixedIv, "secret"));
		Assert.ThrowsAny<CryptographicException>(() => StringEncryption.DecryptString(fixedIv, "wrong"));
	}
}

public class HelpersTests
{
	static void _Run(IEnumerator coroutine)
	{
		// Advances one frame between steps and stops when MoveNext returns false; the yielded
		// values are ignored.
		while (coroutine.MoveNext())
			EngineDriver.Frame();
	}

	[Fact]
	public void PauseForSeconds_WaitsThatLongInFrames()
	{
		Play.Start("ExampleAudio");
		int frames = 0;
		IEnumerator pause = Helpers.PauseForSeconds(0.5f);
		while (pause.MoveNext())
		{
			frames++;
			EngineDriver.Frame();
		}
		// Half a second comes to about 30 frames, and the range allows one frame either side.
		Assert.InRange(frames, 29, 31);
	}

	[Fact]
	public void Collections_CleanAndContainsKeyValueSwapAndLerp()
	{
		Play.Start("ExampleAudio");
		GameObject gone = new GameObject("gone");
		GameObject kept = new GameObject("kept");
		UnityEngine.Object.Destroy(gone);
		// Destroy takes effect at the end of the frame, so a frame must pass before Clean is
		// expected to drop both the null entry and the destroyed object.
		EngineDriver.Frame();
		Assert.Equal(new[] { kept }, Helpers.Clean(new List<GameObject> { null, gone, kept }));
		Dictionary<string, int> d = new Dictionary<string, int> { { "a", 1 } };
		Assert.True(Helpers.ContainsKeyValue(d, "a", 1));
		Assert.False(Helpers.ContainsKeyValue(d, "a", 2));
		Assert.False(Helpers.ContainsKeyValue(d, "b", 1));
		int x = 1, y = 2;
		Helpers.Swap(ref x, ref y);
		Assert.Equal((2, 1), (x, y));
		Assert.Equal(2f, Helpers.BackLerp(-1, 1, 3));
		Assert.Equal(45f, Helpers.GetAngleIsometricZ(new Vector3(1, 0.5f, 0)), 3);
		Assert.Equal(270f, Helpers.GetAngleIsometricZ(new Vector3(-1, 0, 0)), 3);
	}

	[Fact]
	public void Scenes_LevelQualityAndVideo()
	{
		Play.Start("Main");
		// IsLevel must match the lowercase name and not the name as written; an unknown quality
		// name leaves level 4, the level set by Beautiful.
		Assert.True(Helpers.IsLevel("main"));
		Assert.False(Helpers.IsLevel("Main"));
		Assert.True(Helpers.IsLevel(new[] { "config", "main" }));
		Helpers.SetQuality("Beautiful");
		Assert.Equal(4, QualitySettings.GetQualityLevel());
		Helpers.SetQuality("Ultra");
		Assert.Equal(4, QualitySettings.GetQualityLevel());
		Assert.Contains("plays movie intro.mp4", Play.Log(() => Helpers.PlayVideo("intro.mp4", Color.black)));
	}

	[Fact]
	public void GameObjects_FoundOrMadeOnceFromResourcesOrComponents()
	{
		Play.Start("ExampleAudio");
		GameObject prefab = new GameObject("Box", typeof(AudioSource));
		prefab.GetComponent<AudioSource>().volume = 0.5f;
		new GameObject("Lid").transform.parent = prefab.transform;
		EngineDriver.RegisterResource("Prefabs/Box", prefab);
		// The Resources folder is given with and without slashes; the second call returns the box
		// already made rather than a new copy, and CreateGameObject does the same for Made.
		GameObject box = Helpers.InstantiateFromResources("Box", "/Prefabs/");
		Assert.NotSame(prefab, box);
		Assert.Equal(0.5f, box.GetComponent<AudioSource>().volume);
		Assert.Equal(new[] { "Lid" }, Helpers.GetChildren(box.transform).Select(t => t.name));
		Assert.Same(box, Helpers.InstantiateFromResources("Box", "Prefabs"));
		GameObject made = Helpers.CreateGameObject("Made", typeof(AudioSource));
		Assert.NotNull(made.GetComponent<AudioSource>());
		Assert.Same(made, Helpers.CreateGameObject("Made"));
		Assert.Empty(Helpers.GetChildren(made.transform));
	}

	[Fact]
	public void GetBundle_RaisesTheBundleOrThrowsForAMissingFile()
	{
		Play.Start("ExampleAudio");
		// A temporary file loads as a bundle through a file URL, while a missing file throws an
		// Exception carrying the download error; finally removes the handler and deletes the file
		// even when an assertion fails.
		string file = Path.GetTempFileName();
		File.WriteAllBytes(file, new byte[] { 1, 2, 3 });
		AssetBundle loaded = null;
		Action<AssetBundle> onLoaded = b => loaded = b;
		Helpers.BundleLoadedEvent += onLoaded;
		try
		{
			_Run(Helpers.GetBundle("file://" + file, 1));
			Assert.NotNull(loaded);
			Exception e = Assert.Throws<Exception>(() => _Run(Helpers.GetBundle("file://" + file + ".missing", 1)));
			Assert.Contains("WWW download had an error", e.Message);
		}
		finally
		{
			Helpers.BundleLoadedEvent -= onLoaded;
			File.Delete(file);
		}
	}

	[Fact]
	public void Textures_LoadImageCaptureAndScale()
	{
		Play.Start("ExampleAudio");
		string file = Path.GetTempFileName();
		// Two pixels, red then blue, are loaded into a 1x1 texture, which loading must resize to 2
		// wide.
		File.WriteAllBytes(file, _Png(2, 1, new byte[] { 255, 0, 0, 255, 0, 0, 255, 255 }));
		Texture2D image = new Texture2D(1, 1, TextureFormat.RGBA32, false);
		_Run(Helpers.LoadImageIntoTexture(file, image));
		File.Delete(file);
		Assert.Equal(2, image.width);
		Assert.Equal(1f, image.GetPixels(0)[0].r);
		Assert.Equal(1f, image.GetPixels(0)[1].b);

		Texture2D shot = null;
		Action<Texture2D> onShot = t => shot = t;
		Helpers.ScreenshotCapturedEvent += onShot;
		// The screenshot event hands over a texture as wide as the screen, black where nothing was
		// drawn.
		_Run(Helpers.CaptureScreenshot());
		Helpers.ScreenshotCapturedEvent -= onShot;
		Assert.Equal(Screen.width, shot.width);
		Assert.Equal(Color.black, shot.GetPixels(0)[0]);

		Texture2D source = new Texture2D(2, 2, TextureFormat.RGBA32, false);
		source.SetPixels(new[] { new Color(0, 0, 0), new Color(1, 0, 0), new Color(0, 1, 0), new Color(1, 1, 0) }, 0);
		// Scaling the 2x2 texture (black and red in row 0, green and yellow in row 1) to 4x4
		// blends between pixels: index 2 of the first row is half red, and index 8, the start of
		// the third row, is half green.
		Texture2D scaled = Helpers.ScaleTexture(source, 4, 4);
		Color[] p = scaled.GetPixels(0);
		Assert.Equal(16, p.Length);
		Assert.Equal(0f, p[0].r);
		Assert.Equal(0.5f, p[2].r, 3);
		Assert.Equal(1f, p[3].r);
		Assert.Equal(0.5f, p[4 * 2].g, 3);
		Assert.Null(Helpers.ScaleTexture(null, 4, 4));
		EngineDriver.Frame();
		Assert.True(shot != null && scaled != null, "the caller's textures outlive the frame");
	}

	/// <summary>An 8-bit RGBA PNG file of the given pixels.</summary>
	static byte[] _Png(int width, int height, byte[] rgba)
	{
		MemoryStream png = new MemoryStream();
		// Writes the fixed eight-byte signature that opens every PNG file.
		png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });
		MemoryStream header = new MemoryStream();
		header.Write(_BigEndian(width));
		header.Write(_BigEndian(height));
		// IHDR holds the width and height big-endian, then bit depth 8, colour type 6 (RGBA),
		// default compression and filter, and no interlace.
		header.Write(new byte[] { 8, 6, 0, 0, 0 });
		_Chunk(png, "IHDR", header.ToArray());
		MemoryStream raw = new MemoryStream();
		for (int y = 0; y < height; y++)
		{
			// Each scanline starts with filter type 0, so its pixel bytes follow unchanged.
			raw.WriteByte(0);
			raw.Write(rgba, y * width * 4, width * 4);
		}
		MemoryStream packed = new MemoryStream();
		// leaveOpen keeps packed usable after the zlib stream is disposed, and disposing is what
		// writes out the last compressed bytes.
		using (ZLibStream z = new ZLibStream(packed, CompressionLevel.Optimal, true))
			z.Write(raw.ToArray());
		_Chunk(png, "IDAT", packed.ToArray());
		_Chunk(png, "IEND", new byte[0]);
		return png.ToArray();
	}

	static void _Chunk(Stream png, string type, byte[] data)
	{
		// The CRC covers the type and the data but not the length. It is CRC-32 with the reflected
		// polynomial 0xEDB88320, started at all ones and inverted at the end, as PNG requires.
		byte[] typed = Encoding.ASCII.GetBytes(type).Concat(data).ToArray();
		uint crc = 0xFFFFFFFF;
		foreach (byte b in typed)
		{
			crc ^= b;
			for (int k = 0; k < 8; k++)
				crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1;
		}
		png.Write(_BigEndian(data.Length));
		png.Write(typed);
		png.Write(_BigEndian((int)~crc));
	}

	static byte[] _BigEndian(int v)
	{
		// Most significant byte first, the order PNG stores integers in: 2 gives 0, 0, 0, 2.
		return new[] { (byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v };
	}
}
