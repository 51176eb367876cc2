/*
 * Unpacks a resource archive whose path is the first argument, defaulting to assets.bin, into a
 * folder named after the archive, made in the current directory. After a four-byte header check it
 * reads an entry count, then each entry as a BinaryReader length-prefixed path, an Int32 size and
 * that many bytes, writing only .png and .xml entries that resolve inside the output folder.
 */
using System;
using System.IO;

namespace ARPGResourceExtractor
{
    internal class Program
    {
        private static void Main(string[] args)
        {
            string rscMapFile = null;
            if (args.Length > 0)
                rscMapFile = args[0];
            else
                rscMapFile = "assets.bin";

            // A missing archive ends the program silently, with no message.
            if (!File.Exists(rscMapFile))
                return;

            using (FileStream fs = new FileStream(rscMapFile, FileMode.Open, FileAccess.Read))
            using (BinaryReader reader = new BinaryReader(fs))
            {
                byte[] headerMagicBytes = reader.ReadBytes(4);
                if (headerMagicBytes.Length < 4
                    ||
                    headerMagicBytes[0] != 'H'
                    ||
                    headerMagicBytes[1] != 'W'
                    ||
                    headerMagicBytes[2] != 'R'
                    ||
                    headerMagicBytes[3] != 'A')
                {
                    Console.WriteLine("Invalid resource file.");
                    return;
                }

                string baseFileName = Path.GetFileNameWithoutExtension(rscMapFile);

                Directory.CreateDirectory(baseFileName);
                // Changing the working directory makes baseDir below the absolute path of the
                // output folder.
                Directory.SetCurrentDirectory(baseFileName);

                string baseDir = Directory.GetCurrentDirectory();
                // The trailing separator stops the containment check from accepting sibling
                // folders, e.g. "/out/assets2/x.png" does not start with "/out/assets/".
                if (!baseDir.EndsWith(Path.DirectorySeparatorChar.ToString()))
                    baseDir += Path.DirectorySeparatorChar;

                int fileCount = reader.ReadInt32();

                for (int i = 0; i < fileCount; i++)
                {
                    string filePath = reader.ReadString();
                    int byteCount = reader.ReadInt32();
                    // Contents are read before the filters so skipped entries still advance the
                    // stream to the next entry.
                    byte[] fileContents = reader.ReadBytes(byteCount);

                    string extension = Path.GetExtension(filePath);
                    // The extension match is case-sensitive, so ".PNG" entries are skipped.
                    if (extension != ".png" && extension != ".xml") continue;

                    string fullPath = Path.GetFullPath(Path.Combine(baseDir, filePath));
                    // Paths that resolve outside the output folder, such as "../x.png", are
                    // dropped.
                    if (!fullPath.StartsWith(baseDir, StringComparison.OrdinalIgnoreCase)) continue;

                    string dirName = Path.GetDirectoryName(fullPath);
                    if (!string.IsNullOrWhiteSpace(dirName)
                        &&
                        !Directory.Exists(dirName))
                    {
                        Directory.CreateDirectory(dirName);
                    }

                    // FileMode.Create overwrites a file left by an earlier entry or run.
                    using (FileStream subfs = new FileStream(fullPath, FileMode.Create, FileAccess.Write))
                    using (BinaryWriter writer = new BinaryWriter(subfs))
                    {
                        writer.Write(fileContents);
                    }
                }
            }
        }
    }
}
