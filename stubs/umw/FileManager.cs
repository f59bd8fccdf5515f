// Stand-in for the umw engine: FileManager, the game's file system over the packs (zip archives; the key is not used).
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace umw
{
	public static class FileManager
	{
		static readonly List<ZipArchive> packs = new List<ZipArchive>();
		/// <summary>Entry of each path (case-insensitive, '/' or '\'); the first pack that holds it wins.</summary>
		static readonly Dictionary<string, ZipArchiveEntry> entries = new Dictionary<string, ZipArchiveEntry>(StringComparer.OrdinalIgnoreCase);

		/// <summary>Mounts the packs, searched in the order given; a pack file that does not exist is skipped.</summary>
		public static void SetRootDirectories(params PathAndKey[] roots)
		{
			lock (entries)
			{
				foreach (var p in packs) p.Dispose();
				packs.Clear();
				entries.Clear();
				foreach (var root in roots)
				{
					if (!File.Exists(root.Path)) continue;
					var zip = new ZipArchive(File.OpenRead(root.Path), ZipArchiveMode.Read);
					packs.Add(zip);
					foreach (var e in zip.Entries)
					{
						string key = Normalize(e.FullName);
						if (e.Name.Length > 0 && !entries.ContainsKey(key)) entries.Add(key, e);
					}
				}
			}
		}

		public static bool Exists(string path)
		{
			lock (entries) return entries.ContainsKey(Normalize(path));
		}

		/// <summary>The entry's bytes; FileNotFoundException when no pack holds it.</summary>
		public static Stream OpenRead(string path)
		{
			lock (entries)
			{
				ZipArchiveEntry e;
				if (!entries.TryGetValue(Normalize(path), out e)) throw new FileNotFoundException("Not in the packs: " + path, path);
				var m = new MemoryStream();
				using (var s = e.Open()) s.CopyTo(m);
				m.Position = 0;
				return m;
			}
		}

		/// <summary>Read as UTF-8 (a byte order mark decides otherwise).</summary>
		public static string[] ReadAllLines(string path)
		{
			return ReadAllLines(path, Encoding.UTF8);
		}

		public static string[] ReadAllLines(string path, Encoding encoding)
		{
			var lines = new List<string>();
			using (var r = new StreamReader(OpenRead(path), encoding))
				for (string line; (line = r.ReadLine()) != null; ) lines.Add(line);
			return lines.ToArray();
		}

		static string Normalize(string path)
		{
			path = path.Replace('\\', '/').Replace("//", "/");
			if (path.StartsWith("./")) path = path.Substring(2);
			return path.TrimStart('/');
		}
	}
}
