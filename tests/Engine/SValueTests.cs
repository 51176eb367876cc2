/*
 * Checks SValue trees. A document with every value kind must come back unchanged after XML
 * parsing, a binary save and load, and an XML save, even under a culture that writes decimals with
 * a comma. Lookups of missing keys or of the wrong kind must return null or throw, and unknown
 * element names must be rejected.
 */
using System;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Xml.Linq;
using TiltedEngine;
using Xunit;

namespace Tests.Engine
{
    public class SValueTests
    {
        /// <summary>
        /// Includes a whole-number float, a string padded with spaces, a null, and an array nesting
        /// a dictionary with an empty array and an empty unnamed integer array.
        /// </summary>
        const string EveryKind =
            "<dictionary><int name=\"an int\">-5</int><float name=\"whole float\">2</float><float name=\"f\">1.5</float>" +
            "<double name=\"d\">0.1</double><bool name=\"b\">true</bool><string name=\"s\"> two words </string>" +
            "<int-arr name=\"ia\">1 2 3</int-arr><null name=\"n\" /><array name=\"a\"><int>1</int>" +
            "<dictionary><array name=\"empty\" /></dictionary><int-arr></int-arr></array></dictionary>";

        static string ToXml(SValue v)
        {
            var w = new StringWriter();
            SValue.SaveXML(v, w, "");
            return w.ToString();
        }

        /// <summary>
        /// The stream is rewound before reading because writing leaves Position at the end.
        /// </summary>
        static SValue ThroughBinary(SValue v)
        {
            var mem = new MemoryStream();
            SValue.SaveStream(v, new BinaryWriter(mem));
            mem.Position = 0;
            return SValue.LoadStream(new BinaryReader(mem));
        }

        [Fact]
        public void EveryKindSurvivesXmlToBinaryToXmlUnderAnyCulture()
        {
            var culture = Thread.CurrentThread.CurrentCulture;
            // In de-DE, 1.5 is written 1,5, so the round trip fails if any step formats or parses
            // numbers with the current culture.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                var back = ThroughBinary(SValue.FromXMLString(EveryKind));
                // DeepEquals compares names, attributes and text, so the output must match the
                // input exactly, including the float written as 2 and the spaces around the
                // string.
                Assert.True(XNode.DeepEquals(XElement.Parse(EveryKind), XElement.Parse(ToXml(back))));
                var o = back.GetObject();
                // A float holding a whole number must still load as a float and not as an integer.
                Assert.Equal(SValueType.Float, o.Get("whole float").Type);
                Assert.Equal(1.5f, o.Get("f").GetFloat());
                Assert.Equal(SValueType.IntegerArray, o.Get("a").GetArray()[2].Type);
                Assert.Equal(" two words ", o.Get("s").GetString());
            }
            finally
            {
                // Restored in finally so that a failed assertion does not leave de-DE on this
                // thread for later tests.
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        [Fact]
        public void RootAttributesAreIgnoredAndWrongKindsFail()
        {
            // The id, cost and name attributes on the root are skipped, leaving one entry.
            var upgrade = SValue.FromXMLString("<dictionary id=\"7\" cost=\"10\" name=\"x\"><int name=\"lvl\">2</int></dictionary>").GetObject();
            Assert.Equal(1, upgrade.Size);
            // GetObject on an int and GetArray on a missing key both give null, but GetInteger on
            // a missing key throws NullReferenceException.
            Assert.Null(upgrade.Get("lvl").GetObject());
            Assert.Null(upgrade.Get("missing").GetArray());
            Assert.Throws<NullReferenceException>(() => upgrade.Get("missing").GetInteger());
            Assert.Throws<FormatException>(() => SValue.FromXMLString("<vector>1 2</vector>"));
        }
    }
}
