/*
 * Represents a typed data value and converts it to and from two forms: XML elements and a compact
 * binary stream. Each SValue pairs one boxed payload with its SValueType. Implicit conversions
 * wrap plain C# values, so the readers can return ints, strings and arrays directly.
 * FromXMLDocument and ToXML mirror each other, as do LoadStream and SaveStream. Both pairs recurse
 * through objects and arrays, so a nested tree is written and read depth first.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace TiltedEngine
{
    /// <summary>
    /// A tagged value of one of the SValueType kinds. Objects are held by reference. XML: an
    /// object is a dictionary whose children carry their key in a name attribute; the other
    /// kinds are array, int, float, double, bool, string, int-arr (space separated) and null.
    /// Binary: a type byte, then the payload.
    /// </summary>
    public class SValue
    {
        /// <summary>
        /// Holds a boxed int, float, double or bool, or a string, SObject, SValue[] or int[], or
        /// null; Type tells the getters which unboxing is valid.
        /// </summary>
        private object value;

        public SValueType Type { get; private set; }

        public SValue() : this(null, SValueType.Null) { }

        public SValue(SObject obj) : this(obj, SValueType.Object) { }

        /// <summary>
        /// A null value is always of the Null kind.
        /// </summary>
        public SValue(object value, SValueType type)
        {
            this.value = value;
            // So FromString(null) or an implicit conversion from a null array yields the Null
            // kind, and the savers then write a null element or just the type byte.
            Type = value == null ? SValueType.Null : type;
        }

        public bool IsNull() { return Type == SValueType.Null; }

        public object GetRawValue() { return value; }

        /// <summary>
        /// The scalar getters throw when the value is of another kind (GetFloat also takes an
        /// Integer); the reference getters give null instead.
        /// </summary>
        public int GetInteger() { return (int)value; }

        /// <summary>
        /// An Integer 3 gives 3f; a Double payload throws, because a boxed double cannot be unboxed
        /// as float.
        /// </summary>
        public float GetFloat() { return value is int ? (int)value : (float)value; }

        public bool GetBoolean() { return (bool)value; }

        /// <summary>
        /// The reference getters use "as", so asking for the wrong kind returns null instead of
        /// throwing.
        /// </summary>
        public string GetString() { return value as string; }

        public SObject GetObject() { return value as SObject; }

        public SValue[] GetArray() { return value as SValue[]; }

        public int[] GetIntegerArray() { return value as int[]; }

        public static SValue FromInteger(int v) { return new SValue(v, SValueType.Integer); }

        public static SValue FromFloat(float v) { return new SValue(v, SValueType.Float); }

        public static SValue FromString(string v) { return new SValue(v, SValueType.String); }

        public static SValue FromObject(SObject v) { return new SValue(v, SValueType.Object); }

        public static SValue FromIntegerArray(int[] v) { return new SValue(v, SValueType.IntegerArray); }

        /// <summary>
        /// These conversions let the switch cases in the readers return raw values such as
        /// int.Parse results or arrays, which become SValues of the matching kind.
        /// </summary>
        public static implicit operator SValue(int v) { return FromInteger(v); }

        public static implicit operator SValue(float v) { return FromFloat(v); }

        public static implicit operator SValue(bool v) { return new SValue(v, SValueType.Boolean); }

        public static implicit operator SValue(string v) { return FromString(v); }

        public static implicit operator SValue(SObject v) { return FromObject(v); }

        public static implicit operator SValue(SValue[] v) { return new SValue(v, SValueType.Array); }

        public static implicit operator SValue(int[] v) { return FromIntegerArray(v); }

        public static SValue FromXMLString(string xml)
        {
            // Whitespace is preserved so a string element keeps its exact text.
            return FromXMLDocument(XElement.Parse(xml, LoadOptions.PreserveWhitespace));
        }

        public static SValue FromXMLFile(TextReader reader)
        {
            return FromXMLDocument(XDocument.Load(reader, LoadOptions.PreserveWhitespace).Root);
        }

        /// <summary>
        /// The element itself is the value; attributes other than a child's name are ignored.
        /// </summary>
        public static SValue FromXMLDocument(XElement e)
        {
            var ci = CultureInfo.InvariantCulture;
            switch (e.Name.LocalName)
            {
                case "dictionary":
                    var obj = new SObject();
                    foreach (var child in e.Elements())
                    {
                        // A child without a name attribute makes Attribute return null and the
                        // .Value access throw.
                        obj[child.Attribute("name").Value] = FromXMLDocument(child);
                    }
                    return obj;
                case "array":
                    // Children keep document order; each one is parsed recursively and the
                    // SValue[] converts implicitly to the Array kind.
                    return e.Elements().Select(FromXMLDocument).ToArray();
                case "int":
                    // The invariant culture makes "1.5" parse the same on machines whose locale
                    // uses a comma decimal separator.
                    return int.Parse(e.Value, ci);
                case "float":
                    return float.Parse(e.Value, ci);
                case "double":
                    // Double has no implicit conversion, so the kind is set explicitly here and in
                    // LoadStream.
                    return new SValue(double.Parse(e.Value, ci), SValueType.Double);
                case "bool":
                    return bool.Parse(e.Value.Trim());
                case "string":
                    // An empty element gives "" as a String value, not the Null kind.
                    return e.Value;
                case "int-arr":
                    // A null separator array splits on any whitespace, so "1  2\n3" gives [1, 2,
                    // 3] and an empty element gives an empty array.
                    return e.Value.Split((char[])null, StringSplitOptions.RemoveEmptyEntries).Select(s => int.Parse(s, ci)).ToArray();
                case "null":
                    return new SValue();
            }
            throw new FormatException("Unknown SValue element <" + e.Name + ">");
        }

        /// <summary>
        /// Writes the value as one element; a non-empty name becomes its name attribute.
        /// </summary>
        public static void SaveXML(SValue value, TextWriter writer, string name)
        {
            var e = ToXML(value);
            if (!string.IsNullOrEmpty(name))
            {
                e.SetAttributeValue("name", name);
            }
            writer.Write(e.ToString());
        }

        private static XElement ToXML(SValue v)
        {
            var ci = CultureInfo.InvariantCulture;
            switch (v.Type)
            {
                case SValueType.Object:
                    // Each entry is converted recursively and then tagged with its key as the name
                    // attribute, which FromXMLDocument reads back.
                    return new XElement("dictionary", v.GetObject().Select(kv =>
                    {
                        var child = ToXML(kv.Value);
                        child.SetAttributeValue("name", kv.Key);
                        return child;
                    }));
                case SValueType.Array:
                    return new XElement("array", v.GetArray().Select(ToXML));
                case SValueType.Integer:
                    return new XElement("int", ((int)v.value).ToString(ci));
                case SValueType.Float:
                    // The "R" format writes enough digits for float.Parse to recover the same
                    // bits; 0.1f is written as "0.1", not a longer expansion.
                    return new XElement("float", ((float)v.value).ToString("R", ci));
                case SValueType.Double:
                    return new XElement("double", ((double)v.value).ToString("R", ci));
                case SValueType.Boolean:
                    return new XElement("bool", (bool)v.value ? "true" : "false");
                case SValueType.String:
                    return new XElement("string", (string)v.value);
                case SValueType.IntegerArray:
                    return new XElement("int-arr", string.Join(" ", ((int[])v.value).Select(i => i.ToString(ci))));
            }
            // Null, and any kind not handled above, becomes an empty null element.
            return new XElement("null");
        }

        public static void SaveStream(SValue v, BinaryWriter writer)
        {
            // LoadStream reads this byte first to choose how to read the payload.
            writer.Write((byte)v.Type);
            switch (v.Type)
            {
                case SValueType.Object:
                    var obj = v.GetObject();
                    // The entry count comes before the key/value pairs so the reader knows how
                    // many to read.
                    writer.Write(obj.Size);
                    foreach (var kv in obj)
                    {
                        // BinaryWriter writes strings with a length prefix, which ReadString
                        // consumes on load.
                        writer.Write(kv.Key);
                        SaveStream(kv.Value, writer);
                    }
                    break;
                case SValueType.Array:
                    var arr = v.GetArray();
                    writer.Write(arr.Length);
                    foreach (var item in arr)
                    {
                        SaveStream(item, writer);
                    }
                    break;
                // Scalars use BinaryWriter's fixed sizes: 4 bytes for int and float, 8 for double
                // and 1 for bool.
                case SValueType.Integer: writer.Write((int)v.value); break;
                case SValueType.Float: writer.Write((float)v.value); break;
                case SValueType.Double: writer.Write((double)v.value); break;
                case SValueType.Boolean: writer.Write((bool)v.value); break;
                case SValueType.String: writer.Write((string)v.value); break;
                case SValueType.IntegerArray:
                    var ints = (int[])v.value;
                    writer.Write(ints.Length);
                    foreach (int i in ints)
                    {
                        writer.Write(i);
                    }
                    // A Null value writes nothing after its type byte.
                    break;
            }
        }

        /// <summary>
        /// Reads exactly one value written by SaveStream.
        /// </summary>
        public static SValue LoadStream(BinaryReader reader)
        {
            var type = (SValueType)reader.ReadByte();
            switch (type)
            {
                case SValueType.Object:
                    var obj = new SObject();
                    // The count is read once and decremented, so a zero or negative count gives an
                    // empty object.
                    for (int n = reader.ReadInt32(); n > 0; n--)
                    {
                        string key = reader.ReadString();
                        obj[key] = LoadStream(reader);
                    }
                    return obj;
                case SValueType.Array:
                    // A negative length makes the array allocation throw.
                    var arr = new SValue[reader.ReadInt32()];
                    for (int i = 0; i < arr.Length; i++)
                    {
                        arr[i] = LoadStream(reader);
                    }
                    return arr;
                case SValueType.Integer: return reader.ReadInt32();
                case SValueType.Float: return reader.ReadSingle();
                case SValueType.Double: return new SValue(reader.ReadDouble(), SValueType.Double);
                case SValueType.Boolean: return reader.ReadBoolean();
                case SValueType.String: return reader.ReadString();
                case SValueType.IntegerArray:
                    var ints = new int[reader.ReadInt32()];
                    for (int i = 0; i < ints.Length; i++)
                    {
                        ints[i] = reader.ReadInt32();
                    }
                    return ints;
                case SValueType.Null: return new SValue();
            }
            // Reached for a type byte that matches no case.
            throw new InvalidDataException("Unknown SValue type " + (int)type);
        }
    }
}
