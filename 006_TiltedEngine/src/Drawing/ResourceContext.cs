/*
 * Collects game resources into an in-memory table keyed by forward-slash relative name, and flags
 * each entry by whether it came from the modification source. LoadResources fills the table from
 * the base pack, then loose asset files, then the mod folder or mod pack. Each source writes
 * through the indexer, so a later source replaces an earlier entry of the same name. LoadCustom
 * serves a name from the table as a MemoryStream, or else opens the file under the asset folder;
 * LoadShader, LoadTexture and LoadXML build on it. Failures are added to the ErrorLogger and yield
 * null instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Text;
using System.Xml.Linq;

namespace TiltedEngine.Drawing
{
    public class ResourceContext
    {
        /// <summary>
        /// Version is written into each error.txt header by OutputError.
        /// </summary>
        public static readonly string Version = "BETA 1.06 DEBUG";
        public static readonly int NetworkVersion = 100108;
        public static readonly int SaveVersion = 100100;
        public static readonly int ModificationVersion = 100;
        public static readonly byte NetVersion = 2;

        /// <summary>
        /// Maps a resource name to its file bytes (Item1) and a mod-origin flag (Item2);
        /// LoadResources refills it from scratch on each call.
        /// </summary>
        private Dictionary<string, Tuple<byte[], bool>> files;
        private string assetPath;

        /// <summary>
        /// Either a directory or a pack file path; null means no modification layer. It is read
        /// only by LoadResources and ResourceNameFromPath.
        /// </summary>
        private string modPath;

        public ResourceContext(string assetPath)
        {
            this.assetPath = assetPath;
            this.files = new Dictionary<string, Tuple<byte[], bool>>();
        }

        /// <summary>
        /// After clearing, LoadCustom finds no cached entry and falls back to opening files under
        /// the asset folder on disk.
        /// </summary>
        public void FlushResources()
        {
            this.files.Clear();
        }

        /// <summary>
        /// Takes effect at the next LoadResources call, which checks the disk to decide whether the
        /// path is walked as a folder or read as a pack.
        /// </summary>
        public void SetModification(string modPath)
        {
            this.modPath = modPath;
        }

        /// <summary>
        /// Unknown names count as not mod data.
        /// </summary>
        public bool IsModData(string name)
        {
            Tuple<byte[], bool> data;
            if (!this.files.TryGetValue(name, out data))
                return false;
            return data.Item2;
        }

        public List<string> LoadResources()
        {
            // Clearing first drops entries from a previous load that this load would not
            // overwrite.
            this.files.Clear();
            // The base pack sits beside the asset folder: for assetPath "assets" it is
            // "assets.bin". A missing pack is skipped silently.
            this.LoadResourcePack(this.assetPath + ".bin", false);
            // Loose files are read after the pack, so they replace packed entries with the same
            // name.
            this.WalkDirectoryTree(this.assetPath, new DirectoryInfo(this.assetPath), false);
            if (this.modPath != null)
            {
                // A folder is walked recursively and a file is read as a pack. If the path is
                // neither, nothing from the mod is loaded.
                if (Directory.Exists(this.modPath))
                    this.WalkDirectoryTree(this.modPath, new DirectoryInfo(this.modPath), true);
                else if (File.Exists(this.modPath))
                    this.LoadResourcePack(this.modPath, true);
            }

            // Returns a copy of the names, so later changes to the table do not alter the returned
            // list.
            var result = new List<string>();
            result.AddRange(this.files.Keys);
            return result;
        }

        /// <summary>
        /// Reads a pack laid out as a four-byte header, then an Int32 entry count, then for each
        /// entry a BinaryReader string name, an Int32 length and that many bytes. The first three
        /// header bytes must match fixed letters, and the fourth must be 'P' or 'A'; otherwise the
        /// file is ignored without an error.
        /// </summary>
        private void LoadResourcePack(string packFile, bool mod)
        {
            if (!File.Exists(packFile))
                return;

            using (var stream = new FileStream(packFile, FileMode.Open, FileAccess.Read))
            {
                using (var reader = new BinaryReader(stream))
                {
                    var chars = reader.ReadBytes(4);
                    if (chars[0] != 'H' || chars[1] != 'W' || chars[2] != 'R')
                        return;
                    // The 'P' layout carries an Int32 and two length-prefixed blocks before the
                    // entries; each block is skipped by advancing the stream position by its
                    // length.
                    if (chars[3] == 'P')
                    {
                        // Version:
                        reader.ReadInt32();
                        var blocklen = reader.ReadInt32();
                        reader.BaseStream.Position += blocklen;
                        blocklen = reader.ReadInt32();
                        reader.BaseStream.Position += blocklen;
                    }
                    else if (chars[3] != 'A')
                        return;

                    // If a name repeats inside one pack, the last copy is kept, because entries
                    // are stored through the indexer.
                    var count = reader.ReadInt32();

                    for (var i = 0; i < count; ++i)
                    {
                        var fname = reader.ReadString();
                        var fsize = reader.ReadInt32();
                        var buffer = reader.ReadBytes(fsize);
                        this.files[fname] = new Tuple<byte[], bool>(buffer, mod);
                    }
                }
            }
        }

        /// <summary>
        /// Recurses with the same basePath, so names stay relative to the walk's root however deep
        /// a file lies. A folder's files are read before its subfolders.
        /// </summary>
        private void WalkDirectoryTree(string basePath, DirectoryInfo root, bool mod)
        {
            if (!root.Exists)
                return;

            var files = root.GetFiles("*.*");

            foreach (var f in files)
            {
                var ext = Path.GetExtension(f.FullName);
                // Only these extensions are loaded, and they are compared exactly as written, so
                // ".PNG" is skipped.
                switch (ext)
                {
                    case ".xml":
                    case ".wav":
                    case ".ogg":
                    case ".glsl":
                    case ".png":
                        // Loose .glsl files are skipped in mod folders; only the directory walk
                        // applies this filter, not the pack reader.
                        if (mod && (ext == ".glsl"))
                            break;
                        // Example: basePath C:\game\assets and file C:\game\assets\gfx\a.png share
                        // three segments, giving gfx/a.png. ResourceNameFromPath then finds no
                        // common root with an absolute assetPath and keeps that name.
                        var rel = RelativePath(basePath, f.FullName).Replace('\\', '/');
                        using (var stream = new FileStream(f.FullName, FileMode.Open, FileAccess.Read))
                        {
                            var buffer = new byte[stream.Length];
                            stream.Read(buffer, 0, buffer.Length);
                            this.files[this.ResourceNameFromPath(rel)] = new Tuple<byte[], bool>(buffer, mod);
                        }
                        break;
                }
            }

            var subdirs = root.GetDirectories();

            foreach (var d in subdirs)
                this.WalkDirectoryTree(basePath, d, mod);
        }

        /// <summary>
        /// Turns a path into a name relative to assetPath. A result starting with '.' means the
        /// path lies outside the asset folder (e.g. ..\mods\x\a.png); when modPath is set, such a
        /// result is recomputed against modPath instead.
        /// </summary>
        public string ResourceNameFromPath(string path)
        {
            var rel = RelativePath(this.assetPath, path);
            if (rel[0] == '.' && this.modPath != null)
                rel = RelativePath(this.modPath, path);
            return rel.Replace('\\', '/');
        }

        /// <summary>
        /// LoadCustom's disk fallback uses this, so names missing from the table are looked up only
        /// under assetPath, never under modPath.
        /// </summary>
        public string PathFromResourceName(string name)
        {
            return Path.Combine(this.assetPath, name).Replace('\\', '/');
        }

        /// <summary>
        /// Splits both paths on either separator and compares segments from the start,
        /// case-sensitively. Example: relativeTo C:\game\assets and absolutePath
        /// C:\game\mods\x\a.png share C: and game. One ".." is added for assets, then mods and x,
        /// then a.png, giving ..\mods\x\a.png with the platform separator.
        /// </summary>
        public static string RelativePath(string relativeTo, string absolutePath)
        {
            string[] relativeDirectories = relativeTo.Split(new[] { Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar });
            string[] absoluteDirectories = absolutePath.Split(new[] { Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar });

            //Get the shortest of the two paths
            int length = relativeDirectories.Length < absoluteDirectories.Length ? relativeDirectories.Length : absoluteDirectories.Length;

            //Use to determine where in the loop we exited
            int lastCommonRoot = -1;
            int index;

            //Find common root
            for (index = 0; index < length; index++)
            {
                if (relativeDirectories[index] != absoluteDirectories[index])
                    break;
                lastCommonRoot = index;
            }

            //If we didn't find a common prefix then return the path unchanged
            if (lastCommonRoot == -1)
            {
                // Paths whose first segments differ, such as a relative path compared with an
                // absolute one, come back unchanged.
                return absolutePath;
            }

            //Build up the relative path
            var relativePath = new StringBuilder();

            //Add on the ..
            for (index = lastCommonRoot + 1; index < relativeDirectories.Length; index++)
            {
                // Empty segments, such as the one left by a trailing separator on relativeTo, add
                // no "..".
                if (relativeDirectories[index].Length > 0)
                {
                    relativePath.Append("..");
                    relativePath.Append(Path.DirectorySeparatorChar);
                }
            }
            //Add on the folders
            for (index = lastCommonRoot + 1; index < absoluteDirectories.Length - 1; index++)
            {
                relativePath.Append(absoluteDirectories[index]);
                relativePath.Append(Path.DirectorySeparatorChar);
            }
            // The last segment is appended without a trailing separator.
            relativePath.Append(absoluteDirectories[absoluteDirectories.Length - 1]);

            return relativePath.ToString();
        }

        public Shader LoadShader(string name, ErrorLogger loadErrors)
        {
            try
            {
                // Both reader and stream are disposed as soon as the Shader constructor returns.
                // If LoadCustom returns null, the exception from building a reader on it is also
                // logged here, so one failure can add two messages.
                using (var stream = this.LoadCustom(name, loadErrors))
                {
                    using (var reader = new StreamReader(stream))
                        return new Shader(name, reader);
                }
            }
            catch (Exception e)
            {
                loadErrors.Add(e.Message);
                return null;
            }
        }

        public Texture2D EmptyTexture()
        {
            // A 1×1 white bitmap, created in memory with no resource lookup.
            var empty = new Bitmap(1, 1);
            empty.SetPixel(0, 0, Color.White);
            return new Texture2D(empty, "Empty", true);
        }

        internal Texture2D LoadTexture(string name, bool preventCombining, ErrorLogger loadErrors)
        {
            try
            {
                using (var stream = this.LoadCustom(name, loadErrors))
                {
                    var bitmap = new Bitmap(stream);
                    // A power of two has a single set bit, so x & (x-1) is zero: 64 & 63 = 0, but
                    // 48 & 47 = 32 gives a warning. The texture is still created either way.
                    if (((bitmap.Width & (bitmap.Width - 1)) != 0) || ((bitmap.Height & (bitmap.Height - 1)) != 0))
                        loadErrors.Add("Texture sizes should be powers of two");
                    return new Texture2D(bitmap, name, preventCombining);
                }
            }
            catch (Exception e)
            {
                loadErrors.Add(e.Message);
                return null;
            }
        }

        public XDocument LoadXML(string name, ErrorLogger loadErrors)
        {
            try
            {
                using (var stream = this.LoadCustom(name, loadErrors))
                    return XDocument.Load(stream);
            }
            catch (Exception e)
            {
                loadErrors.Add(e.Message);
            }
            return null;
        }

        /// <summary>
        /// A cached entry comes back as a new MemoryStream over the stored array, with its own read
        /// position. The caller disposes the returned stream. On failure, the message is logged and
        /// null is returned.
        /// </summary>
        public Stream LoadCustom(string name, ErrorLogger loadErrors)
        {
            try
            {
                Tuple<byte[], bool> data;
                if (!this.files.TryGetValue(name, out data))
                    return new FileStream(this.PathFromResourceName(name), FileMode.Open, FileAccess.Read);
                return new MemoryStream(data.Item1);
            }
            catch (Exception e)
            {
                loadErrors.Add(e.Message);
            }
            return null;
        }

        /// <summary>
        /// Appends a framed block to error.txt in the process's current directory, creating the
        /// file if needed. File system exceptions are not caught here.
        /// </summary>
        public static void OutputError(string errName, string error)
        {
            using (var stream = File.Open("error.txt", FileMode.Append, FileAccess.Write))
            {
                using (var writer = new StreamWriter(stream))
                {
                    writer.WriteLine("--- " + errName + " - " + DateTime.Now + " - HMW " + Version + " ---");
                    writer.WriteLine(error);
                    writer.WriteLine("------");
                }
            }
        }
    }
}
