// Stand-in for the Unity engine: Resources (assets read from the files under EngineHost.ResourcesPath),
// TextAsset, AsyncOperation and ResourceRequest.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace UnityEngine
{
	public class TextAsset : Object
	{
		readonly byte[] data;

		public TextAsset(byte[] bytes)
		{
			data = bytes ?? new byte[0];
		}

		public byte[] bytes { get { return (byte[])data.Clone(); } }

		public string text
		{
			get
			{
				// A byte order mark is not part of the text.
				return new StreamReader(new MemoryStream(data), System.Text.Encoding.UTF8, true).ReadToEnd();
			}
		}

		public override string ToString() { return text; }
	}

	public static class Resources
	{
		static readonly string[] textExtensions = { ".txt", ".bytes", ".json", ".xml", ".csv", ".html", ".htm", ".yaml" };
		static readonly string[] imageExtensions = { ".png", ".jpg", ".jpeg" };

		// Loaded assets by path and type: a second Load gives the same object until it is unloaded.
		static readonly Dictionary<string, Object> loaded = new Dictionary<string, Object>();

		// The file for a Resources path (no extension) that can give the asked type, or null.
		internal static string FindFile(string path, Type type)
		{
			string root = EngineHost.ResourcesPath;
			if (string.IsNullOrEmpty(root) || string.IsNullOrEmpty(path))
			{
				return null;
			}
			string full = Path.Combine(root, path.Replace('\\', '/'));
			string dir = Path.GetDirectoryName(full);
			string baseName = Path.GetFileName(full);
			if (!Directory.Exists(dir))
			{
				return null;
			}
			string found = null;
			foreach (string file in Directory.GetFiles(dir))
			{
				if (string.Equals(Path.GetFileNameWithoutExtension(file), baseName, StringComparison.OrdinalIgnoreCase) && AssetType(file, type) != null)
				{
					// An exact-case match wins over one that differs in case.
					if (found == null || Path.GetFileNameWithoutExtension(file) == baseName)
					{
						found = file;
					}
				}
			}
			return found;
		}

		// The asset type a file gives when asked for the given type, or null when it can't.
		static Type AssetType(string file, Type asked)
		{
			string ext = Path.GetExtension(file).ToLowerInvariant();
			Type made = Array.IndexOf(textExtensions, ext) >= 0 ? typeof(TextAsset)
				: Array.IndexOf(imageExtensions, ext) >= 0 ? (asked == typeof(Sprite) ? typeof(Sprite) : typeof(Texture2D))
				: null;
			return made != null && asked.IsAssignableFrom(made) ? made : null;
		}

		internal static Object Make(string file, byte[] data, Type asked)
		{
			string key = file + "|" + asked.FullName;
			Object asset;
			if (loaded.TryGetValue(key, out asset) && asset)
			{
				return asset;
			}
			Type made = AssetType(file, asked);
			if (made == typeof(TextAsset))
			{
				asset = new TextAsset(data);
			}
			else
			{
				Texture2D texture = new Texture2D(2, 2);
				if (!texture.LoadImage(data))
				{
					Debug.LogError("Resources: not an image: " + file);
					return null;
				}
				texture.name = Path.GetFileNameWithoutExtension(file);
				asset = made == typeof(Sprite) ? Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f)) : texture;
			}
			asset.name = Path.GetFileNameWithoutExtension(file);
			loaded[key] = asset;
			return asset;
		}

		public static Object Load(string path)
		{
			return Load(path, typeof(Object));
		}

		public static T Load<T>(string path) where T : Object
		{
			return (T)Load(path, typeof(T));
		}

		public static Object Load(string path, Type systemTypeInstance)
		{
			string file = FindFile(path, systemTypeInstance);
			return file == null ? null : Make(file, File.ReadAllBytes(file), systemTypeInstance);
		}

		// The file is read on a worker thread; the asset is made on the main thread when asked for.
		public static ResourceRequest LoadAsync(string path)
		{
			return LoadAsync(path, typeof(Object));
		}

		public static ResourceRequest LoadAsync(string path, Type type)
		{
			string file = FindFile(path, type);
			Task<byte[]> read = file == null ? Task.FromResult<byte[]>(null) : Task.Run(() => File.ReadAllBytes(file));
			return new ResourceRequest(file, read, type);
		}

		public static void UnloadAsset(Object assetToUnload)
		{
			if (assetToUnload is GameObject || assetToUnload is Component)
			{
				throw new ArgumentException("Resources.UnloadAsset may only be used on individual assets, not on GameObjects or Components");
			}
			foreach (KeyValuePair<string, Object> pair in new List<KeyValuePair<string, Object>>(loaded))
			{
				if (ReferenceEquals(pair.Value, assetToUnload))
				{
					loaded.Remove(pair.Key);
				}
			}
		}
	}

	// A coroutine that yields one waits until it is done (IStandInAwaitable, the core's hook).
	public class AsyncOperation : YieldInstruction, IStandInAwaitable
	{
		readonly Func<bool> done;

		public AsyncOperation(Func<bool> done)
		{
			this.done = done;
		}

		public bool isDone { get { return done(); } }
		public float progress { get { return isDone ? 1f : 0f; } }
		bool IStandInAwaitable.IsDone { get { return isDone; } }
	}

	public class ResourceRequest : AsyncOperation
	{
		readonly string file;
		readonly Task<byte[]> read;
		readonly Type type;
		Object made;

		internal ResourceRequest(string file, Task<byte[]> read, Type type) : base(() => read.IsCompleted)
		{
			this.file = file;
			this.read = read;
			this.type = type;
		}

		public Object asset
		{
			get
			{
				if (made == null && file != null)
				{
					made = Resources.Make(file, read.Result, type);
				}
				return made;
			}
		}
	}
}
