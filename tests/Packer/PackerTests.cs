/*
 * Builds a small campaign folder under the temp path, runs ARPGLevelPacker's Main on it by
 * reflection, and reads the produced camp.hbm back with the game's own classes. The checks cover
 * the campaign name, the packed resource list, an alias, and a level whose data must match the XML
 * it was packed from.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using ARPGGame;
using TiltedEngine;
using TiltedEngine.Drawing;
using Xunit;

namespace Tests.Packer
{
    public class PackerTests
    {
        static void Write(string dir, string name, string text)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(dir, name)));
            File.WriteAllText(Path.Combine(dir, name), text);
        }

        static string Xml(SValue v)
        {
            var writer = new StringWriter();
            SValue.SaveXML(v, writer, null);
            return writer.ToString();
        }

        // The packer keeps its state in statics, so it runs once and all checks are here.
        [Fact]
        public void PacksCampaignThatTheGameReads()
        {
            string root = Path.Combine(Path.GetTempPath(), "pack-" + Guid.NewGuid().ToString("N"));
            string dir = Path.Combine(root, "camp");
            string level = "<dictionary><int name=\"n\">5</int><array name=\"a\"><float>1.5</float><string>x</string></array></dictionary>";
            Write(dir, "info.xml", "<dictionary><string name=\"name\">Camp</string><string name=\"description\">d</string><int name=\"lives\">2</int></dictionary>");
            Write(dir, "levels.xml", "<levels start=\"l1\"><act name=\"a\"><level id=\"l1\" name=\"one\" res=\"maps/one.xml\"/></act></levels>");
            Write(dir, "maps/one.xml", level);
            Write(dir, "menus/extra.xml", "<old/>");
            Write(dir, "menus/new.xml", "<new/>");
            Write(dir, "junk/skip.xml", "<skip/>");
            // The ignore entry drops junk/, and the alias makes menus/extra.xml serve the content
            // of menus/new.xml.
            Write(dir, "resources.xml", "<resources><ignore res=\"junk\\\"/><alias to=\"menus/extra.xml\" from=\"menus/new.xml\"/></resources>");

            var main = Assembly.Load("ARPGLevelPacker").GetType("ARPGLevelPacker.Program").GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static);
            string cwd = Directory.GetCurrentDirectory();
            // Main gets the relative name "camp", so the root must be the current directory;
            // finally restores it even if Main throws.
            Directory.SetCurrentDirectory(root);
            try
            {
                main.Invoke(null, new object[] { new[] { "camp" } });
            }
            finally
            {
                Directory.SetCurrentDirectory(cwd);
            }

            // The pack is named after the folder, with .hbm, and lands in the root.
            string pack = Path.Combine(root, "camp.hbm");
            Assert.Equal("Camp", ModificationList.Read(pack).Name);
            // The "none" folder is never created, so resources can only come from the pack.
            var context = new ResourceContext(Path.Combine(root, "none"));
            context.SetModification(pack);
            var names = context.LoadResources();
            // Only three names are listed: levels.xml, the level map stored as a .bin, and
            // menus/extra.xml; info.xml, resources.xml, junk/ and menus/new.xml are absent.
            Assert.Equal(new[] { "levels.xml", "maps/one.xml.bin", "menus/extra.xml" }, names.OrderBy(n => n));
            Assert.Equal("new", context.LoadXML("menus/extra.xml", new ErrorLogger()).Root.Name.LocalName);

            var levels = new LevelList(context, "levels.xml");
            var getLevel = typeof(LevelList).GetMethod("GetLevelFile", BindingFlags.NonPublic | BindingFlags.Instance);
            SObject loaded = (SObject)getLevel.Invoke(levels, new object[] { levels.Levels["l1"].File });
            // The private GetLevelFile is called by reflection, and both values are compared as
            // XML text so their structure and values must match.
            Assert.Equal(Xml(SValue.FromXMLString(level)), Xml(loaded));
        }
    }
}
