/*
 * Keeps decoded sprites in a static cache keyed by image name and stores raw PNG bytes in a Data
 * folder under Application.persistentDataPath. Read checks the cache first; on a miss, ReadImage
 * loads "<name>.png" from disk, decodes it through ConvertByteArray and caches any non-null
 * result. WriteVendor decodes bytes straight into the cache without touching disk, while the
 * rename, delete and flush calls act on the cache and files by name. Start must run before the
 * static methods are used, because it creates both dictionaries, sets the texture format and
 * ensures the data folder exists.
 */
using System;
using System.Collections.Generic;
using System.IO;
using RestIntegration;
using UnityEngine;

namespace Common.Manager
{
	/// <summary>
	/// Carries a texture with its name, width, height and a memory figure as serializable fields.
	/// </summary>
	[Serializable]
	public class TextureData
	{
		[SerializeField] public string Name;
		public Texture2D Texture;

		public int Width;
		public int Height;
		public int Memory;
	}
	
	public class TextureManager : MyMonoBehaviour
	{
		/// <summary>
		/// Subfolder under persistentDataPath; every file path here is built as
		/// persistentDataPath/Data/&lt;name&gt;.png.
		/// </summary>
		private static string ImageDataFolder = "Data";

		[SerializeField] private Sprite DefaultFolder;
		[SerializeField] private Sprite DefaultProject;
		/// <summary>
		/// Maps a node type to the sprite assigned in the inspector; only Project and Folder get
		/// entries.
		/// </summary>
		static Dictionary<NodeType, Sprite> DefaultSprites;
		public static TextureFormat CompressionFormat { get; set; }


		/// <summary>
		/// Static and shared by all instances; it is null until Start creates it.
		/// </summary>
		private static Dictionary<string, Sprite> Sprites;
		
		public override void Awake()
		{
			base.Awake();
			//Unless we release/destroy a texture when whe are down with it, we are going to end up with all textures from the current session in memory at once.
			//On most platforms this will cause problems.
		}

		private void Start()
		{
			Sprites = new Dictionary<string, Sprite>();
			DefaultSprites = new Dictionary<NodeType, Sprite>();
			
			DefaultSprites.Add(NodeType.Project, DefaultProject);
			DefaultSprites.Add(NodeType.Folder, DefaultFolder);

			if (CallbackObject != null)
				CallbackObject.ByteArray = null;

			// Every texture this class creates uses this format.
			CompressionFormat = TextureFormat.ARGB32;
			ImageDataCreate();
		}

		//Returns default sprites based on nodeType
		public static Sprite ReadDefault(NodeType nodeType)
		{
			// Node types other than Project and Folder return null instead of throwing.
			return DefaultSprites.ContainsKey(nodeType) ? DefaultSprites[nodeType] : null;
		}

		//Read Image from Temp Storage
		public static void Read(string imageName, Action<Sprite> callback)
		{
			// The callback gets the same result as the synchronous Read, including null for an
			// empty name or a missing file.
			var s = Read(imageName);
			if (callback != null)
				callback(s);

			else
				Debug.LogError("Get Sprite Action == null");
		}

		public static Sprite Read(string imageName)
		{
			if (!string.IsNullOrEmpty(imageName))
			{
				if (Sprites.ContainsKey(imageName))
				{
					return Sprites[imageName];
				}

				// A cache miss goes to disk; a missing or undecodable file yields null and caches
				// nothing.
				return ReadImage(imageName);
			}

			return null;
		}
		
		public static Sprite ConvertByteArray(byte[] bytes){
			if(bytes == null || bytes.Length == 0)
				return null;
			
			// The 2x2 size is only a starting size, since LoadImage replaces the texture's size
			// with the decoded image's. The sprite covers the whole texture, with a centered pivot
			// and 100 pixels per unit.
			var tex = new Texture2D(2,2, CompressionFormat, false);
			tex.LoadImage(bytes);
			return Sprite.Create(tex, new Rect(0.0f, 0.0f, tex.width, tex.height), new Vector2(0.5f, 0.5f), 100.0f);
		}
		
		public static Sprite ReadImage(string imageName)
		{
			//Ensure we never have duplicate textures.
			if (Sprites.ContainsKey(imageName))
			{
				// A name already in the cache returns null here, not the cached sprite; Read
				// avoids this case by checking the cache first.
				return null;
			}
			//The sprite we are onto..
			Sprite s = ConvertByteArray(ReadRawImage(imageName));
			//Save mem, only allow non-null sprites of good data.
			if (s)
			{
				Sprites.Add(imageName, s);
			}
			return s;
		}
		
		public static byte[] ReadRawImage(string imageName)
		{
			Debug.Log("Images saved to " + Application.persistentDataPath);
			// Reads persistentDataPath/Data/<name>.png; the caller adds no extension.
			return ReadBytesFromDataFolder(Application.persistentDataPath, imageName + ".png");
		}

		public static void Write(string imageName, byte[] bytes)
		{
			// Only null is rejected here, so an empty array is still written as an empty file.
			if (bytes != null){
				WriteToDataFolder(imageName, bytes);
			}
			else{
				Debug.LogError("Byte Array = null [" + imageName + "]");
			}
		}

		public static void WriteVendor(string vendor, string imageName, byte[] bytes)
		{
			// Decodes into the cache only, never to disk, and a name already cached keeps its
			// existing sprite.
			if (bytes != null && bytes.Length > 0)
			{
				if (!Sprites.ContainsKey(imageName))
				{
					var tex = new Texture2D(2, 2, CompressionFormat, false);
					Debug.Log(string.Format("{0} WriteVendor: [{1}] using Texture Format [{2}]", LogManager.LogFilter,
						imageName, CompressionFormat));
					tex.LoadImage(bytes);
					var newImage = Sprite.Create(tex, new Rect(0.0f, 0.0f, tex.width, tex.height),
						new Vector2(0.5f, 0.5f), 100.0f);
					Sprites.Add(imageName, newImage);
				}
			}
		}

		public static void DestroyTextureByName(string name, bool deleteFile = true)
		{
			if (!string.IsNullOrEmpty(name))
			{
				// Only the dictionary entry is dropped; the file is deleted only when deleteFile
				// is true, which is the default.
				if (Sprites.ContainsKey(name))
				{
					Sprites.Remove(name);
				}

				if (deleteFile)
					FileDeleteFromDataFolder(name);
			}
		}

		public static void DestroyRenameTexturesLocal(string source, string destination)
		{
			if (!string.IsNullOrEmpty(source))
			{
				if (Sprites.ContainsKey(source))
				{
					var temp = Sprites[source];
					Sprites.Remove(source);
					// Throws if destination is already cached, since Dictionary.Add rejects
					// duplicate keys.
					Sprites.Add(destination, temp);
				}

				FileCopyFromDataFolder(source, destination);
				// The source file is deleted only after a copy at the destination exists, so a
				// failed copy leaves the source file in place.
				if (FileExistsInDataFolder(destination))
					FileDeleteFromDataFolder(source);
			}
		}

		public static void FlushExclusive(string excludeImageUuId)
		{
			// When the excluded name is not cached, nothing is cleared at all.
			if (Sprites.ContainsKey(excludeImageUuId))
			{
				var temp = Sprites[excludeImageUuId];
				Sprites.Clear();
				Sprites.Add(excludeImageUuId, temp);
			}
		}

		//Check if file exists
		public static bool FileExistsInDataFolder(string imageName)
		{
			var files = Application.persistentDataPath + "/" + ImageDataFolder + "/" + imageName + ".png";
			return File.Exists(files);
		}

		public static void WriteToDataFolder(string imageName, byte[] image)
		{
			var dataFolder = Application.persistentDataPath + "/" + ImageDataFolder;
			if (!Directory.Exists(dataFolder))
				Directory.CreateDirectory(dataFolder);

			var filepath = dataFolder + "/" + imageName + ".png";
			try
			{
				// Write failures are logged and swallowed, so callers cannot tell if the file was
				// saved.
				File.WriteAllBytes(filepath, image);
			}
			catch (Exception e)
			{
				Debug.Log(LogManager.LogFilter + " Write File [" + filepath + "] Exception " + e.Message);
			}
		}

		public static byte[] ReadBytesFromDataFolder(string folder, string fileName)
		{
			byte[] bytes = null;

			var dataFolder = folder + "/" + ImageDataFolder;
			try
			{
				var filepath = FileNameWithPath(dataFolder, fileName);

				if (File.Exists(filepath))
				{
					var f = File.OpenRead(filepath);
					bytes = new byte[f.Length];
					f.Read(bytes, 0, bytes.Length);
					f.Close();
				}
				else
					bytes = null;
			}
			catch (Exception e)
			{
				Debug.Log(LogManager.LogFilter + " " + e.Message);
			}

			// Null means the file was missing or reading threw; the exception is only logged.
			return bytes;
		}


		private static string FileNameWithPath(string folder, string fileName)
		{
			return folder + "/" + fileName;
		}

		public static void FileDeleteFromDataFolder(string imageName)
		{
			var file = Application.persistentDataPath + "/" + ImageDataFolder + "/" + imageName + ".png";
			try
			{
				File.Delete(file);
			}
			catch (Exception e)
			{
				Debug.LogError(LogManager.LogFilter + " Delete File [" + imageName + "] Exception " + e.Message);
			}
		}

		public static void FileCopyFromDataFolder(string source, string dest)
		{
			var file = Application.persistentDataPath + "/" + ImageDataFolder + "/" + source + ".png";
			try
			{
				if (File.Exists(file))
				{
					var newFile = Application.persistentDataPath + "/" + ImageDataFolder + "/" + dest + ".png";
					// The true argument overwrites an existing destination file.
					File.Copy(file, newFile, true);
				}
			}
			catch (Exception e)
			{
				Debug.Log(LogManager.LogFilter + " Copy File Source [" + source + "] Destination [" + dest + "] Exception " + e.Message);
			}
		}

		public static void ImageDataCreate()
		{
			var dataFolder = Application.persistentDataPath + "/" + ImageDataFolder;
			if (!Directory.Exists(dataFolder))
				Directory.CreateDirectory(dataFolder);
		}

		public static void ImageDataDelete()
		{
			var dataFolder = Application.persistentDataPath + "/" + ImageDataFolder;
			// Recursive delete removes every stored image; the folder is then recreated so later
			// writes still find it.
			if (Directory.Exists(dataFolder))
				Directory.Delete(dataFolder, true);

			ImageDataCreate();
		}
	}
}
