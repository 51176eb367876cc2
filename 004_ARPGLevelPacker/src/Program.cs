using System;
using System.Collections.Generic;
using System.Linq;
using ARPGGame;
using TiltedEngine;
using TiltedEngine.Drawing;
using System.IO;
using System.Xml.Linq;

namespace ARPGLevelPacker
{
    class Program
    {
		/// <summary>
		/// Extensions that are copied over.
		/// </summary>
		static HashSet<string> Extensions = new HashSet<string>()
		{
			".xml", ".wav", ".ogg", ".png"
		};

		/// <summary>
		/// Files that are written to the new file.
		/// </summary>
		static Dictionary<string, byte[]> OutFiles = new Dictionary<string, byte[]>();

		/// <summary>
		/// The root path of the level folder.
		/// </summary>
		static string InPath;

		/// <summary>
		/// Files that are ignored from being copied.
		/// </summary>
		static HashSet<string> IgnoreFiles = new HashSet<string>();

		/// <summary>
		/// Folders that are ignored from being copied.
		/// </summary>
		static HashSet<string> IgnoreFolders = new HashSet<string>();

		/// <summary>
		/// Aliasing files together, <original, new>.
		/// </summary>
		static Dictionary<string, string> AliasFiles = new Dictionary<string, string>();

		/// <summary>
		/// Resource context to process the level.
		/// </summary>
		static ResourceContext ResourceContext;

		/// <summary>
		/// Header data.
		/// </summary>
		static byte[] Header;
		

		/// <summary>
		/// Where the magic happens.
		/// </summary>
		/// <param name="args"></param>
		static void Main(string[] args)
		{
			if (args.Length != 1)
			{
				System.Console.WriteLine("Call as:\n\nLevelPacker [level]");
				return;
			}
			InPath = args[0];

			// The output name is the argument plus ".hbm", so "mylevel" gives "mylevel.hbm" next
			// to the folder.
			string OutPath = args[0] + ".hbm";

			ResourceContext = new ResourceContext(Path.GetFullPath(InPath));

			// Load resources.xml if present.
			string resFile = Path.Combine(InPath, "resources.xml");
			if (File.Exists(resFile))
			{
				Console.WriteLine("Loading resource hints...");
				// Hints must load before LoadLevelInfo and the directory walk, because both
				// consult IgnoreFiles and AliasFiles.
				LoadResourceHints(resFile);
			}

			// Get level info, front matter.
			LoadLevelInfo(InPath);

			System.Console.WriteLine("Scanning and reading files...");
			// This runs after LoadLevelInfo so that level XML already converted to .bin is in
			// IgnoreFiles and is not copied again raw.
			WalkDirectoryTree(new DirectoryInfo(InPath));

			System.Console.WriteLine("Writing resource file...");
			WriteLevelFile(OutPath, OutFiles);
		}

		static void WriteLevelFile(string outPath, Dictionary<string, byte[]> outFiles)
		{
			// FileMode.CreateNew throws if the file exists, so any old output is removed first.
			if (File.Exists(outPath))
				File.Delete(outPath);

			using (FileStream outFile = new FileStream(outPath, FileMode.CreateNew))
			using (BinaryWriter bw = new BinaryWriter(outFile))
			{
				// Layout: the four magic bytes, the header, the entry count, then each entry as a
				// length-prefixed string name, an int byte length and the raw bytes.
				bw.Write((byte)'H');
				bw.Write((byte)'W');
				bw.Write((byte)'R');
				bw.Write((byte)'P');
				bw.Write(Header);
				bw.Write(outFiles.Count);

				foreach (var kvp in outFiles)
				{
					bw.Write(kvp.Key);
					bw.Write(kvp.Value.Length);
					bw.Write(kvp.Value);
				}
			}
		}

		static void LoadLevelInfo(string path)
		{
			IgnoreFiles.Add("info.xml");
			IgnoreFiles.Add("icon.png");

			byte[] buffer;

			using (FileStream infoFile = new FileStream(Path.Combine(path, "info.xml"), FileMode.Open, FileAccess.Read))
			using (MemoryStream stream = new MemoryStream())
			using (BinaryWriter bw = new BinaryWriter(stream))
			{
				// The header is the version, the info.xml length and bytes, then the icon length
				// and bytes.
				bw.Write(ResourceContext.ModificationVersion);

				// Copy over level file.
				buffer = new byte[infoFile.Length];
				infoFile.Read(buffer, 0, buffer.Length);
				bw.Write(buffer.Length);
				bw.Write(buffer);

				// Copy over icon if it exists.
				try
				{
					using (FileStream iconFile = new FileStream(Path.Combine(path, "icon.png"), FileMode.Open, FileAccess.Read))
					{
						buffer = new byte[iconFile.Length];
						iconFile.Read(buffer, 0, buffer.Length);
						bw.Write(buffer.Length);
						bw.Write(buffer);
					}
				}
				catch (FileNotFoundException)
				{
					// A zero icon length tells the reader that no icon follows.
					bw.Write((int)0);
				}

				// Save file.
				Header = stream.ToArray();
				stream.Write(Header, 0, Header.Length);
			}

			// Convert level XML files to SValues.
			LevelList levels = new LevelList(ResourceContext, "levels.xml");
			foreach (var lvl in levels.Levels.Values)
			{
				string f = lvl.File;

				if (IgnoreFolders.Contains(f) || IgnoreFiles.Contains(f))
					continue;

				// Query database for aliasing.
				string newResource;
				if (!AliasFiles.TryGetValue(f, out newResource))
					newResource = f;

				var doc = XDocument.Load(ResourceContext.PathFromResourceName(newResource)).Root;
				var sval = SValue.FromXMLDocument(doc);

				// Write the binary.
				using (var mem = new MemoryStream())
				using (var writer = new BinaryWriter(mem))
				{
					SValue.SaveStream(sval, writer);

					mem.Seek(0, SeekOrigin.Begin);
					buffer = new byte[mem.Length];
					mem.Read(buffer, 0, buffer.Length);

					OutFiles.Add(f + ".bin", buffer);
					IgnoreFiles.Add(f);
				}
			}
		}

		static void LoadResourceHints(string resFile)
		{
			IgnoreFiles.Add("resources.xml");

			try
			{
				XDocument doc = XDocument.Load(resFile);

				foreach (var node in doc.Root.Elements("ignore"))
				{
					string ignore = node.Attribute("res").Value.Replace('\\', '/');
					// A trailing slash marks a folder. It is stored without the slash to match
					// what ResourceNameFromPath returns for a directory.
					if (ignore.EndsWith("/"))
						IgnoreFolders.Add(ignore.Remove(ignore.Length - 1));
					else
						IgnoreFiles.Add(ignore);
				}

				foreach (var node in doc.Root.Elements("alias"))
				{
					string to = node.Attribute("to").Value.Replace('\\', '/');
					string from = node.Attribute("from").Value.Replace('\\', '/');
					// The key is the "to" name and the value the "from" name. A repeated "to"
					// makes Add throw, which the catch below reports before stopping the pack.
					AliasFiles.Add(to, from);
					// The "from" file is packed only under the "to" name, not under its own.
					IgnoreFiles.Add(from);
				}
			}
			catch (Exception e)
			{
				Console.WriteLine("Error loading resource hints from " + resFile + ": " + e.Message);
				throw;
			}
		}

		/// <summary>
		/// Recursively process all files in this folder.
		/// </summary>
		static void WalkDirectoryTree(DirectoryInfo root)
		{
			// This skips any path containing ".svn" anywhere, including its subfolders.
			if (root.FullName.Contains(".svn"))
				return;

			if (IgnoreFolders.Contains(ResourceContext.ResourceNameFromPath(root.FullName)))
				return;

			System.IO.FileInfo[] files = null;
			
			if (!root.Exists)
				return;

			// Input files.
			files = root.GetFiles("*.*");
			foreach (var file in files)
			{
				// Get resource name.
				if (Extensions.Contains(Path.GetExtension(file.FullName)))
				{
					string resName = ResourceContext.ResourceNameFromPath(file.FullName);

					if (IgnoreFiles.Contains(resName))
						continue;

					// Query database for aliasing.
					string newResource;
					if (!AliasFiles.TryGetValue(resName, out newResource))
						newResource = resName;

					// Open and copy the file
					using (FileStream fs = new FileStream(ResourceContext.PathFromResourceName(newResource), FileMode.Open, FileAccess.Read))
					{
						byte[] buffer = new byte[fs.Length];
						fs.Read(buffer, 0, buffer.Length);
						OutFiles.Add(resName, buffer);
					}
				}
			}

			DirectoryInfo[] subDirs = root.GetDirectories();
			foreach (DirectoryInfo dirInfo in subDirs)
				WalkDirectoryTree(dirInfo);
		}
    }
}
