// Stands in for the maker's outside library Dz (Dz.PaperLibrary), which can't be had.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Dz.PaperLibrary
{
	/// <summary>
	/// The library of label papers, read from a text file: a line "[Group]" or "[Group\Sub]"
	/// starts a group, each other line names a paper of that group, whose settings are in
	/// "name.kpp" in the paper folder; lines starting with ';' are comments.
	/// </summary>
	public class Papers
	{
		public Group ShownRoot { get; private set; }

		public static Papers Load(string libraryFile)
		{
			if (!File.Exists(libraryFile))
				return null;
			var root = new Group(string.Empty, string.Empty);
			Group current = root;
			foreach (string raw in File.ReadAllLines(libraryFile, Encoding.UTF8))
			{
				string line = raw.Trim();
				if (line.Length == 0 || line.StartsWith(";"))
					continue;
				if (line.StartsWith("[") && line.EndsWith("]"))
				{
					current = root;
					foreach (string name in line.Substring(1, line.Length - 2).Split('\\'))
						current = current.GetGroup(name.Trim());
				}
				else
					current.Items.Add(new Item(line, current.Path.Length == 0 ? line : current.Path + "\\" + line));
			}
			return new Papers { ShownRoot = root };
		}

		/// <summary>
		/// The paper whose library path (groups and name, joined by '\') is path, or null.
		/// </summary>
		public Item PathFindItem(string path)
		{
			return ShownRoot.Find(item => string.Equals(item.Path, path, StringComparison.OrdinalIgnoreCase));
		}

		/// <summary>
		/// The first paper named name in any group, or null.
		/// </summary>
		public Item FindItem(string name)
		{
			return ShownRoot.Find(item => string.Equals(item.Name, name, StringComparison.OrdinalIgnoreCase));
		}
	}

	public class Group
	{
		public string Name { get; private set; }
		internal string Path { get; private set; }
		public List<Group> Groups { get; private set; }
		public List<Item> Items { get; private set; }
		public bool HasGroup { get { return Groups.Count > 0; } }
		public bool HasItem { get { return Items.Count > 0; } }

		internal Group(string name, string path)
		{
			Name = name;
			Path = path;
			Groups = new List<Group>();
			Items = new List<Item>();
		}

		/// <summary>
		/// The first paper of the group, in the order of the list: its subgroups first.
		/// </summary>
		public Item FirstItem
		{
			get { return Find(item => true); }
		}

		/// <summary>
		/// The paper name of a library path: its part after the last '\'.
		/// </summary>
		public static string GetPathName(string labelType)
		{
			if (string.IsNullOrEmpty(labelType))
				return labelType;
			return labelType.Substring(labelType.LastIndexOf('\\') + 1);
		}

		internal Group GetGroup(string name)
		{
			Group group = Groups.Find(g => string.Equals(g.Name, name, StringComparison.OrdinalIgnoreCase));
			if (group == null)
			{
				group = new Group(name, Path.Length == 0 ? name : Path + "\\" + name);
				Groups.Add(group);
			}
			return group;
		}

		internal Item Find(Predicate<Item> match)
		{
			foreach (Group group in Groups)
			{
				Item found = group.Find(match);
				if (found != null)
					return found;
			}
			return Items.Find(match);
		}
	}

	public class Item
	{
		public string Name { get; private set; }
		public string Path { get; private set; }

		internal Item(string name, string path)
		{
			Name = name;
			Path = path;
		}
	}

	/// <summary>
	/// Keeps the local copy of the paper library (under the user's local application data)
	/// that the program reads; the library that ships with the program is in its folder Papers.
	/// </summary>
	public class PaperSync
	{
		public static string GetPaperPath()
		{
			return System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
				"Dz", "Papers") + "\\";
		}

		public static string GetLibraryFile()
		{
			return GetPaperPath() + "Papers.txt";
		}

		/// <summary>
		/// Copies the shipped library to the local folder when the local one is missing or when
		/// forced, then loads it again into library, filtered by iniFile. False if it fails.
		/// </summary>
		public bool SyncLocal(ref Papers library, bool force, string iniFile)
		{
			if (!force && File.Exists(GetLibraryFile()))
				return true;
			try
			{
				string source = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Papers");
				Directory.CreateDirectory(GetPaperPath());
				foreach (string file in Directory.GetFiles(source))
					File.Copy(file, GetPaperPath() + System.IO.Path.GetFileName(file), true);
				Papers loaded = Papers.Load(GetLibraryFile());
				if (loaded == null)
					return false;
				library = PaperFilter.Filter(loaded, iniFile);
				return true;
			}
			catch (Exception)
			{
				return false;
			}
		}
	}

	/// <summary>
	/// Hides the papers and groups named in the program's .ini file: section [PaperLibrary],
	/// key Hide, names separated by commas.
	/// </summary>
	public static class PaperFilter
	{
		public static Papers Filter(Papers library, string iniFile)
		{
			if (library == null)
				return null;
			var hidden = new List<string>();
			foreach (string name in ReadHide(iniFile).Split(','))
				if (name.Trim().Length > 0)
					hidden.Add(name.Trim().ToUpperInvariant());
			Filter(library.ShownRoot, hidden);
			return library;
		}

		private static void Filter(Group group, List<string> hidden)
		{
			group.Items.RemoveAll(item => hidden.Contains(item.Name.ToUpperInvariant()));
			group.Groups.RemoveAll(g => hidden.Contains(g.Name.ToUpperInvariant()));
			foreach (Group sub in group.Groups)
				Filter(sub, hidden);
			group.Groups.RemoveAll(g => !g.HasGroup && !g.HasItem);
		}

		private static string ReadHide(string iniFile)
		{
			if (string.IsNullOrEmpty(iniFile) || !File.Exists(iniFile))
				return string.Empty;
			bool inSection = false;
			foreach (string raw in File.ReadAllLines(iniFile, Encoding.Default))
			{
				string line = raw.Trim();
				int pos = line.IndexOf('=');
				if (line.StartsWith("["))
					inSection = string.Equals(line, "[PaperLibrary]", StringComparison.OrdinalIgnoreCase);
				else if (inSection && pos > 0 && string.Equals(line.Substring(0, pos).Trim(), "Hide", StringComparison.OrdinalIgnoreCase))
					return line.Substring(pos + 1);
			}
			return string.Empty;
		}
	}

	/// <summary>
	/// A paper file (.kpp): lines key=value with the settings the printer keeps for a paper.
	/// Lengths are in 0.1 mm; ';' starts a comment line.
	/// </summary>
	public class EepromFile
	{
		public class PaperInfo
		{
			public int paperWidth;
			public int paperHeight;
			/// <summary>
			/// Direction: 0x02 rotate left 90, 0x04 rotate 180, 0x06 rotate right 90, neither normal.
			/// Paper: 0x01 continuous, 0x80 black mark, 0x40 hole, none of them gap.
			/// </summary>
			public int paperFlags;
			/// <summary>
			/// Darkness 0 to 19, or 0xff for the printer's default.
			/// </summary>
			public int thickAdjust = 0xff;
			/// <summary>
			/// Speed 0 to 4, or 0xff for the printer's default.
			/// </summary>
			public int speedAdjust = 0xff;
			public int gapMargin;
			/// <summary>
			/// Extension of the paper's picture, empty when it has none.
			/// </summary>
			public string imageFileExt = string.Empty;

			/// <summary>
			/// A length of the file in millimetres.
			/// </summary>
			public double GetLength(int length)
			{
				return length / 10.0;
			}
		}

		private static Dictionary<string, string> Read(string kppFile)
		{
			var values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
			foreach (string raw in File.ReadAllLines(kppFile, Encoding.UTF8))
			{
				string line = raw.Trim();
				int pos = line.IndexOf('=');
				if (pos > 0 && !line.StartsWith(";"))
					values[line.Substring(0, pos).Trim()] = line.Substring(pos + 1).Trim();
			}
			return values;
		}

		private static int GetInt(Dictionary<string, string> values, string key, int defaultValue)
		{
			string value;
			if (!values.TryGetValue(key, out value) || value.Length == 0)
				return defaultValue;
			if (value.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
				return Convert.ToInt32(value.Substring(2), 16);
			return int.Parse(value);
		}

		public static bool LoadPaperInfo(string kppFile, ref PaperInfo info)
		{
			try
			{
				var values = Read(kppFile);
				var loaded = new PaperInfo();
				loaded.paperWidth = GetInt(values, "paperWidth", 0);
				loaded.paperHeight = GetInt(values, "paperHeight", 0);
				loaded.paperFlags = GetInt(values, "paperFlags", 0);
				loaded.thickAdjust = GetInt(values, "thickAdjust", 0xff);
				loaded.speedAdjust = GetInt(values, "speedAdjust", 0xff);
				loaded.gapMargin = GetInt(values, "gapMargin", 0);
				string image;
				if (values.TryGetValue("image", out image) && image.Length > 0)
					loaded.imageFileExt = System.IO.Path.GetExtension(image).TrimStart('.');
				info = loaded;
				return true;
			}
			catch (Exception)
			{
				return false;
			}
		}

		/// <summary>
		/// Copies the paper's picture, a file named by the key image beside the .kpp file, to
		/// outputFile.
		/// </summary>
		public static bool LoadPaperImage(string kppFile, string outputFile)
		{
			try
			{
				string image;
				if (!Read(kppFile).TryGetValue("image", out image) || image.Length == 0)
					return false;
				File.Copy(System.IO.Path.Combine(System.IO.Path.GetDirectoryName(kppFile), image), outputFile, true);
				return true;
			}
			catch (Exception)
			{
				return false;
			}
		}
	}
}
