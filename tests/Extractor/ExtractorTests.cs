/*
 * Builds small archives by hand and runs the extractor's private static Main on them through
 * reflection. The current directory moves to the archive's folder and console output is captured.
 * One archive has four entries and checks which ones are written under a folder named after the
 * archive. The other has different magic bytes and checks the printed message and that no folder
 * appears.
 */
using System;
using System.IO;
using System.Reflection;
using System.Text;
using Xunit;

namespace Tests.Extractor
{
    public class ExtractorTests
    {
        static string Run(string archive)
        {
            // The assembly is loaded by name, so it must be loadable from the test's probe path;
            // Main receives the archive path as its only argument.
            var main = Assembly.Load("ARPGResourceExtractor").GetType("ARPGResourceExtractor.Program").GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static);
            string cwd = Directory.GetCurrentDirectory();
            var output = new StringWriter();
            var oldOut = Console.Out;
            Console.SetOut(output);
            // The current directory and Console.Out are process-wide, so both are restored in
            // finally even if Main throws.
            Directory.SetCurrentDirectory(Path.GetDirectoryName(archive));
            try
            {
                main.Invoke(null, new object[] { new[] { archive } });
            }
            finally
            {
                Console.SetOut(oldOut);
                Directory.SetCurrentDirectory(cwd);
            }
            return output.ToString();
        }

        static string TempDir()
        {
            // Each call gets a new GUID-named folder, so runs never see each other's files.
            string dir = Path.Combine(Path.GetTempPath(), "extract-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        [Fact]
        public void UnpacksPngAndXmlEntriesOnly()
        {
            string dir = TempDir();
            string archive = Path.Combine(dir, "assets.bin");
            byte[] png = { 0x89, 0x50, 0x4E, 0x47, 0, 1, 2, 255 };
            byte[] xml = Encoding.UTF8.GetBytes("<font/>");
            using (var writer = new BinaryWriter(File.Create(archive)))
            {
                // The layout written is: four ASCII magic bytes, an int entry count, then for each
                // entry a length-prefixed name string, an int byte count, and the bytes.
                writer.Write(Encoding.ASCII.GetBytes("HWRA"));
                writer.Write(4);
                foreach (var entry in new[] {
                    Tuple.Create("menus/a.png", png), Tuple.Create("sound/b.wav", new byte[] { 1, 2 }),
                    Tuple.Create("../escape.xml", xml), Tuple.Create("fonts/c.xml", xml) })
                {
                    writer.Write(entry.Item1);
                    writer.Write(entry.Item2.Length);
                    writer.Write(entry.Item2);
                }
            }

            Run(archive);

            // Only the .png and .xml entries are expected back, byte for byte, under assets, the
            // archive's name without its extension.
            Assert.Equal(png, File.ReadAllBytes(Path.Combine(dir, "assets", "menus", "a.png")));
            Assert.Equal(xml, File.ReadAllBytes(Path.Combine(dir, "assets", "fonts", "c.xml")));
            Assert.False(File.Exists(Path.Combine(dir, "assets", "sound", "b.wav")));
            Assert.False(File.Exists(Path.Combine(dir, "escape.xml")));
        }

        [Fact]
        public void RejectsOtherMagic()
        {
            string dir = TempDir();
            string archive = Path.Combine(dir, "other.bin");
            // The same header shape with different magic bytes and a zero count.
            File.WriteAllBytes(archive, Encoding.ASCII.GetBytes("HWRP\0\0\0\0"));

            Assert.Equal("Invalid resource file.", Run(archive).Trim());
            // A rejected archive must not create a folder named after it.
            Assert.False(Directory.Exists(Path.Combine(dir, "other")));
        }
    }
}
