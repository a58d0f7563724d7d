// Stand-in for the Grasshopper host's GH_IO library: a tree of named chunks holding typed items,
// saved as XML (document files) or in a binary form.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;

namespace GH_IO.Serialization
{
    /// <summary>
    /// Declares far fewer setters than GH_IO's GH_IWriter, which can also write kinds such as
    /// colours, points and byte arrays.
    /// </summary>
    public interface GH_IWriter
    {
        void SetInt32(string itemName, int itemValue);
        void SetInt32(string itemName, int itemIndex, int itemValue);
        void SetBoolean(string itemName, bool itemValue);
        void SetInt64(string itemName, long itemValue);
        void SetDouble(string itemName, double itemValue);
        void SetString(string itemName, string itemValue);
        void SetString(string itemName, int itemIndex, string itemValue);
        void SetGuid(string itemName, Guid itemValue);
        void SetGuid(string itemName, int itemIndex, Guid itemValue);
        GH_IWriter CreateChunk(string chunkName);
        GH_IWriter CreateChunk(string chunkName, int chunkIndex);
    }

    /// <summary>
    /// Declares far fewer getters than GH_IO's GH_IReader, which can also read kinds such as
    /// colours, points and byte arrays.
    /// </summary>
    public interface GH_IReader
    {
        bool ItemExists(string itemName);
        bool ItemExists(string itemName, int itemIndex);
        int GetInt32(string itemName);
        int GetInt32(string itemName, int itemIndex);
        bool GetBoolean(string itemName);
        double GetDouble(string itemName);
        string GetString(string itemName);
        string GetString(string itemName, int itemIndex);
        Guid GetGuid(string itemName);
        Guid GetGuid(string itemName, int itemIndex);
        GH_IReader FindChunk(string chunkName);
        GH_IReader FindChunk(string chunkName, int chunkIndex);
        bool TryGetBoolean(string itemName, ref bool value);
        bool TryGetInt32(string itemName, ref int value);
        bool TryGetInt32(string itemName, int itemIndex, ref int value);
        bool TryGetInt64(string itemName, ref long value);
        bool TryGetString(string itemName, int itemIndex, ref string value);
        bool TryGetGuid(string itemName, int itemIndex, ref Guid value);
    }

    public sealed class GH_Chunk : GH_IWriter, GH_IReader
    {
        private readonly List<(string Name, int Index, object Value)> items = new List<(string, int, object)>();
        private readonly List<GH_Chunk> chunks = new List<GH_Chunk>();

        public GH_Chunk(string name, int index = -1) { Name = name; Index = index; }

        public string Name { get; }
        public int Index { get; }

        private void Set(string name, int index, object value)
        {
            items.RemoveAll(item => item.Name == name && item.Index == index);
            items.Add((name, index, value));
        }

        private T Get<T>(string name, int index)
        {
            foreach (var item in items)
                if (item.Name == name && item.Index == index) return (T)item.Value;
            throw new KeyNotFoundException("Item not found: " + name + (index >= 0 ? "(" + index + ")" : ""));
        }

        public void SetInt32(string itemName, int itemValue) => Set(itemName, -1, itemValue);
        public void SetInt32(string itemName, int itemIndex, int itemValue) => Set(itemName, itemIndex, itemValue);
        public void SetBoolean(string itemName, bool itemValue) => Set(itemName, -1, itemValue);
        public void SetInt64(string itemName, long itemValue) => Set(itemName, -1, itemValue);
        public void SetDouble(string itemName, double itemValue) => Set(itemName, -1, itemValue);
        public void SetString(string itemName, string itemValue) => Set(itemName, -1, itemValue ?? "");
        public void SetString(string itemName, int itemIndex, string itemValue) => Set(itemName, itemIndex, itemValue ?? "");
        public void SetGuid(string itemName, Guid itemValue) => Set(itemName, -1, itemValue);
        public void SetGuid(string itemName, int itemIndex, Guid itemValue) => Set(itemName, itemIndex, itemValue);

        public GH_IWriter CreateChunk(string chunkName) => CreateChunk(chunkName, -1);
        public GH_IWriter CreateChunk(string chunkName, int chunkIndex)
        {
            var chunk = new GH_Chunk(chunkName, chunkIndex);
            chunks.Add(chunk);
            return chunk;
        }

        public bool ItemExists(string itemName) => ItemExists(itemName, -1);
        public bool ItemExists(string itemName, int itemIndex) => items.Any(item => item.Name == itemName && item.Index == itemIndex);
        public int GetInt32(string itemName) => Get<int>(itemName, -1);
        public int GetInt32(string itemName, int itemIndex) => Get<int>(itemName, itemIndex);
        public bool GetBoolean(string itemName) => Get<bool>(itemName, -1);
        public double GetDouble(string itemName) => Get<double>(itemName, -1);
        public string GetString(string itemName) => Get<string>(itemName, -1);
        public string GetString(string itemName, int itemIndex) => Get<string>(itemName, itemIndex);
        public Guid GetGuid(string itemName) => Get<Guid>(itemName, -1);
        public Guid GetGuid(string itemName, int itemIndex) => Get<Guid>(itemName, itemIndex);
        /// <summary>Reads an item into <paramref name="value"/> when it exists with that type; false (value untouched) otherwise.</summary>
        private bool TryGet<T>(string name, int index, ref T value)
        {
            foreach (var item in items)
                if (item.Name == name && item.Index == index && item.Value is T found) { value = found; return true; }
            return false;
        }

        public bool TryGetBoolean(string itemName, ref bool value) => TryGet(itemName, -1, ref value);
        public bool TryGetInt32(string itemName, ref int value) => TryGet(itemName, -1, ref value);
        public bool TryGetInt32(string itemName, int itemIndex, ref int value) => TryGet(itemName, itemIndex, ref value);
        public bool TryGetInt64(string itemName, ref long value) => TryGet(itemName, -1, ref value);
        public bool TryGetString(string itemName, int itemIndex, ref string value) => TryGet(itemName, itemIndex, ref value);
        public bool TryGetGuid(string itemName, int itemIndex, ref Guid value) => TryGet(itemName, itemIndex, ref value);

        public GH_IReader FindChunk(string chunkName) => FindChunk(chunkName, -1);
        public GH_IReader FindChunk(string chunkName, int chunkIndex) => chunks.FirstOrDefault(chunk => chunk.Name == chunkName && chunk.Index == chunkIndex);

        // === XML form ===

        private static readonly string[] TypeNames = { "int", "bool", "double", "string", "guid", "long" };

        internal XElement ToXml()
        {
            var element = new XElement("chunk", new XAttribute("name", Name));
            if (Index >= 0) element.Add(new XAttribute("index", Index));
            foreach (var item in items)
            {
                var node = new XElement("item", new XAttribute("name", item.Name));
                if (item.Index >= 0) node.Add(new XAttribute("index", item.Index));
                node.Add(new XAttribute("type", TypeOf(item.Value)), Convert.ToString(item.Value is double d ? d.ToString("R", CultureInfo.InvariantCulture) : item.Value, CultureInfo.InvariantCulture));
                element.Add(node);
            }
            foreach (var chunk in chunks) element.Add(chunk.ToXml());
            return element;
        }

        internal static GH_Chunk FromXml(XElement element)
        {
            var chunk = new GH_Chunk((string)element.Attribute("name"), (int?)element.Attribute("index") ?? -1);
            foreach (var node in element.Elements())
            {
                if (node.Name == "chunk") { chunk.chunks.Add(FromXml(node)); continue; }
                chunk.items.Add(((string)node.Attribute("name"), (int?)node.Attribute("index") ?? -1, Parse((string)node.Attribute("type"), node.Value)));
            }
            return chunk;
        }

        private static string TypeOf(object value) => TypeNames[TypeCode(value)];

        private static int TypeCode(object value) => value switch { int _ => 0, bool _ => 1, double _ => 2, string _ => 3, long _ => 5, _ => 4 };

        private static object Parse(string type, string text) => Array.IndexOf(TypeNames, type) switch
        {
            0 => int.Parse(text, CultureInfo.InvariantCulture),
            1 => bool.Parse(text),
            2 => double.Parse(text, CultureInfo.InvariantCulture),
            3 => text,
            4 => Guid.Parse(text),
            5 => long.Parse(text, CultureInfo.InvariantCulture),
            _ => throw new FormatException("Unknown item type: " + type),
        };

        // === Binary form ===

        internal void WriteBinary(BinaryWriter writer)
        {
            writer.Write(Name); writer.Write(Index);
            writer.Write(items.Count);
            foreach (var item in items)
            {
                writer.Write(item.Name); writer.Write(item.Index);
                int code = TypeCode(item.Value);
                writer.Write((byte)code);
                switch (item.Value)
                {
                    case int i: writer.Write(i); break;
                    case bool b: writer.Write(b); break;
                    case double d: writer.Write(d); break;
                    case string s: writer.Write(s); break;
                    case Guid g: writer.Write(g.ToByteArray()); break;
                    case long l: writer.Write(l); break;
                }
            }
            writer.Write(chunks.Count);
            foreach (var chunk in chunks) chunk.WriteBinary(writer);
        }

        internal static GH_Chunk ReadBinary(BinaryReader reader)
        {
            var chunk = new GH_Chunk(reader.ReadString(), reader.ReadInt32());
            for (int count = reader.ReadInt32(); count > 0; count--)
            {
                string name = reader.ReadString(); int index = reader.ReadInt32();
                object value = reader.ReadByte() switch
                {
                    0 => reader.ReadInt32(),
                    1 => reader.ReadBoolean(),
                    2 => reader.ReadDouble(),
                    3 => reader.ReadString(),
                    5 => reader.ReadInt64(),
                    _ => new Guid(reader.ReadBytes(16)),
                };
                chunk.items.Add((name, index, value));
            }
            for (int count = reader.ReadInt32(); count > 0; count--) chunk.chunks.Add(ReadBinary(reader));
            return chunk;
        }
    }

    public sealed class GH_Archive
    {
        private GH_Chunk root;

        public GH_IWriter CreateNewRoot(bool overwrite)
        {
            if (root == null || overwrite) root = new GH_Chunk("Root");
            return root;
        }

        public GH_Chunk GetRootNode => root;

        public string Serialize_Xml() => new XDocument(new XDeclaration("1.0", "utf-8", null), new XElement("Archive", root.ToXml())).ToString();

        public bool Deserialize_Xml(string xml)
        {
            try { root = GH_Chunk.FromXml(XDocument.Parse(xml).Root.Element("chunk")); return true; }
            catch (Exception) { return false; }
        }

        public byte[] Serialize_Binary()
        {
            using var stream = new MemoryStream();
            using (var writer = new BinaryWriter(stream, Encoding.UTF8)) root.WriteBinary(writer);
            return stream.ToArray();
        }

        public bool Deserialize_Binary(byte[] data)
        {
            try
            {
                using var reader = new BinaryReader(new MemoryStream(data), Encoding.UTF8);
                root = GH_Chunk.ReadBinary(reader);
                return true;
            }
            catch (Exception) { return false; }
        }

        public bool WriteToFile(string path, bool overwrite, bool binary)
        {
            if (!overwrite && File.Exists(path)) return false;
            if (binary) File.WriteAllBytes(path, Serialize_Binary());
            else File.WriteAllText(path, Serialize_Xml());
            return true;
        }

        /// <summary>
        /// This stub always parses the file as XML, so a file written with binary set to true gives
        /// false here; GH_Archive in Grasshopper also reads binary archives.
        /// </summary>
        public bool ReadFromFile(string path) => Deserialize_Xml(File.ReadAllText(path));
    }
}
