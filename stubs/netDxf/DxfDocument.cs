// Replacement for the netDxf library (not netDxf itself): a drawing that saves as an ASCII DXF file
// (R2000 or later layout: header, tables, blocks, entities, objects) and loads the lines, circles and
// texts of an ASCII DXF file's model space.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using netDxf.Entities;
using netDxf.Header;
using netDxf.Tables;

namespace netDxf
{
    public class DxfDocument
    {
        static readonly string[] Codes = { "", "AC1015", "AC1018", "AC1021", "AC1024", "AC1027", "AC1032" };
        const string BinarySentinel = "AutoCAD Binary DXF";
        readonly List<EntityObject> entities = new List<EntityObject>();
        readonly DxfVersion version;

        public DxfDocument() : this(DxfVersion.AutoCad2010) { }
        public DxfDocument(DxfVersion version) { this.version = version; }

        public IEnumerable<Line> Lines { get { return entities.OfType<Line>(); } }
        public IEnumerable<Circle> Circles { get { return entities.OfType<Circle>(); } }
        public IEnumerable<Text> Texts { get { return entities.OfType<Text>(); } }

        public void AddEntity(EntityObject entity) { entities.Add(entity); }

        /// <summary>Writes the drawing; layers of the same name share the first one's colour.</summary>
        public void Save(string file)
        {
            var w = new DxfWriter(version >= DxfVersion.AutoCad2004, version < DxfVersion.AutoCad2007);
            var layers = new[] { new Layer("0") }.Concat(entities.Select(e => e.Layer))
                .GroupBy(l => l.Name, StringComparer.OrdinalIgnoreCase).Select(g => g.First()).ToList();

            w.Section("CLASSES").EndSection().Section("TABLES");
            w.Table("VPORT").Table("LTYPE", "AcDbLinetypeTableRecord", new[] { "ByBlock", "ByLayer", "Continuous" }, (n, r) => w.Pair(3, "").Pair(72, 65).Pair(73, 0).Pair(40, 0.0));
            w.Table("LAYER", "AcDbLayerTableRecord", layers.Select(l => l.Name), (n, r) =>
            {
                var color = layers[r].Color ?? new AciColor();
                w.Pair(62, color.Index);
                if (color.TrueColor.HasValue && w.TrueColors) w.Pair(420, color.TrueColor.Value);
                w.Pair(6, "Continuous");
            });
            w.Table("STYLE", "AcDbTextStyleTableRecord", new[] { "Standard" }, (n, r) => w.Pair(40, 0.0).Pair(41, 1.0).Pair(50, 0.0).Pair(71, 0).Pair(42, 2.5).Pair(3, "txt").Pair(4, ""));
            w.Table("VIEW").Table("UCS").Table("APPID", "AcDbRegAppTableRecord", new[] { "ACAD" }, null);
            w.Table("DIMSTYLE", "AcDbDimStyleTableRecord", new[] { "Standard" }, null);
            var records = new List<string>();
            w.Table("BLOCK_RECORD", "AcDbBlockTableRecord", new[] { "*Model_Space", "*Paper_Space" }, (n, r) => records.Add(w.LastHandle));
            w.EndSection().Section("BLOCKS");
            w.Block("*Model_Space", records[0]).Block("*Paper_Space", records[1]);
            w.EndSection().Section("ENTITIES");
            foreach (var e in entities) e.Write(w, records[0]);
            w.EndSection().Section("OBJECTS");
            string root = w.NextHandle(), groups = w.NextHandle();
            // OBJECTS holds only a root dictionary and an empty group dictionary; netDxf also
            // writes layouts and other objects.
            w.Pair(0, "DICTIONARY").Pair(5, root).Pair(330, "0").Pair(100, "AcDbDictionary").Pair(281, 1).Pair(3, "ACAD_GROUP").Pair(350, groups);
            w.Pair(0, "DICTIONARY").Pair(5, groups).Pair(330, root).Pair(100, "AcDbDictionary").Pair(281, 1);
            w.EndSection().Pair(0, "EOF");

            var header = new DxfWriter(false, false).Section("HEADER");
            header.Pair(9, "$ACADVER").Pair(1, Codes[(int)version]).Pair(9, "$DWGCODEPAGE").Pair(3, "ANSI_1252");
            header.Pair(9, "$HANDSEED").Pair(5, w.NextHandle()).EndSection();
            File.WriteAllText(file, header.Text + w.Text, new UTF8Encoding(false));
        }

        /// <summary>Reads the LINE, CIRCLE and TEXT entities of an ASCII DXF file's ENTITIES section.</summary>
        public static DxfDocument Load(string file)
        {
            bool binary;
            var doc = new DxfDocument(CheckDxfFileVersion(file, out binary));
            // Binary DXF is refused here; netDxf reads binary files as well as ASCII.
            if (binary) throw new NotSupportedException("Binary DXF is not read: " + file);
            Dictionary<int, string> groups = null;
            string type = null, section = null;
            foreach (var pair in Pairs(ReadText(file)))
            {
                if (pair.Key == 2 && type == "SECTION") section = pair.Value.Trim();
                if (pair.Key != 0) { if (groups != null && !groups.ContainsKey(pair.Key)) groups[pair.Key] = pair.Value; continue; }
                // Entities are taken only from the ENTITIES section, so block contents, tables and
                // objects are skipped; netDxf loads these too.
                if (section == "ENTITIES" && groups != null) doc.Read(type, groups);
                type = pair.Value.Trim();
                groups = new Dictionary<int, string>();
                if (type == "ENDSEC") section = null;
            }
            return doc;
        }

        /// <summary>The version named by the file's $ACADVER (Unknown when missing or not one of DxfVersion's).</summary>
        public static DxfVersion CheckDxfFileVersion(string file, out bool isBinary)
        {
            using (var reader = new StreamReader(file, Encoding.ASCII))
            {
                var start = new char[BinarySentinel.Length];
                reader.Read(start, 0, start.Length);
                isBinary = new string(start) == BinarySentinel;
            }
            if (isBinary) return DxfVersion.Unknown;
            string code = HeaderValue(File.ReadAllText(file, Encoding.ASCII), "$ACADVER");
            int i = Array.IndexOf(Codes, code);
            return i > 0 ? (DxfVersion)i : DxfVersion.Unknown;
        }

        void Read(string type, Dictionary<int, string> g)
        {
            EntityObject e;
            switch (type)
            {
                case "LINE": e = new Line(Point(g, 10), Point(g, 11)); break;
                case "CIRCLE": e = new Circle(Point(g, 10), Number(g, 40)); break;
                // Only the text, insertion point, height and rotation are read; alignment, style
                // and width factor are not, and this Text has no place for them, while netDxf's
                // Text keeps them.
                case "TEXT": e = new Text(Unescape(g.ContainsKey(1) ? g[1] : ""), Point(g, 10), Number(g, 40)) { Rotation = Number(g, 50) }; break;
                // Every other entity type is dropped, while netDxf reads all the kinds it models,
                // such as polylines and 3D faces.
                default: return;
            }
            // A new Layer is made from the name alone, so colours in the file's LAYER table are
            // not read; in netDxf, entities share the layer records of the file's table.
            if (g.ContainsKey(8)) e.Layer = new Layer(g[8].Trim());
            if (g.ContainsKey(62)) e.Color = new AciColor(short.Parse(g[62].Trim(), CultureInfo.InvariantCulture));
            entities.Add(e);
        }

        static double Number(Dictionary<int, string> g, int code)
        {
            return g.ContainsKey(code) ? double.Parse(g[code].Trim(), CultureInfo.InvariantCulture) : 0;
        }
        static Vector3 Point(Dictionary<int, string> g, int code) { return new Vector3(Number(g, code), Number(g, code + 10), Number(g, code + 20)); }

        // Files before AutoCAD 2007 are in the code page the header names; later ones are UTF-8.
        static string ReadText(string file)
        {
            var bytes = File.ReadAllBytes(file);
            string ascii = Encoding.ASCII.GetString(bytes);
            var encoding = Encoding.UTF8;
            int page;
            string pageName = HeaderValue(ascii, "$DWGCODEPAGE") ?? "";
            if (string.CompareOrdinal(HeaderValue(ascii, "$ACADVER") ?? "", "AC1021") < 0 && pageName.StartsWith("ANSI_") && int.TryParse(pageName.Substring(5), out page))
            {
                try { encoding = Encoding.GetEncoding(page); } catch (Exception) { }
            }
            return encoding.GetString(bytes);
        }

        static IEnumerable<KeyValuePair<int, string>> Pairs(string text)
        {
            var lines = text.Split('\n');
            for (int i = 0; i + 1 < lines.Length; i += 2)
                yield return new KeyValuePair<int, string>(int.Parse(lines[i].Trim(), CultureInfo.InvariantCulture), lines[i + 1].TrimEnd('\r'));
        }

        static string HeaderValue(string text, string variable)
        {
            var m = Regex.Match(text, @"\n\s*9\r?\n" + Regex.Escape(variable) + @"\r?\n\s*\d+\r?\n([^\r\n]*)");
            return m.Success ? m.Groups[1].Value.Trim() : null;
        }

        static string Unescape(string value)
        {
            return Regex.Replace(value, @"\\U\+([0-9A-Fa-f]{4})", m => ((char)System.Convert.ToInt32(m.Groups[1].Value, 16)).ToString());
        }
    }

    /// <summary>Writes DXF group pairs and hands out entity handles.</summary>
    class DxfWriter
    {
        readonly StringBuilder text = new StringBuilder();
        readonly bool escapeNonAscii;
        int handle;

        public DxfWriter(bool trueColors, bool escapeNonAscii) { TrueColors = trueColors; this.escapeNonAscii = escapeNonAscii; }
        public bool TrueColors { get; private set; }
        public string Text { get { return text.ToString(); } }
        public string LastHandle { get; private set; }

        public string NextHandle() { return LastHandle = (++handle).ToString("X"); }

        public DxfWriter Pair(int code, object value)
        {
            string v = value is double d ? d.ToString("0.0###############", CultureInfo.InvariantCulture) : Convert.ToString(value, CultureInfo.InvariantCulture);
            text.Append(code.ToString(CultureInfo.InvariantCulture).PadLeft(3)).Append("\r\n").Append(v).Append("\r\n");
            return this;
        }
        public DxfWriter Point(int code, Vector3 p) { return Pair(code, p.X).Pair(code + 10, p.Y).Pair(code + 20, p.Z); }
        public DxfWriter Section(string name) { return Pair(0, "SECTION").Pair(2, name); }
        public DxfWriter EndSection() { return Pair(0, "ENDSEC"); }
        public string LayerName(Layer layer) { return (layer ?? new Layer("0")).Name; }

        /// <summary>Text of a DXF before AutoCAD 2007 keeps to ASCII, other characters as \U+XXXX.</summary>
        public string Escape(string value)
        {
            if (!escapeNonAscii || value == null) return value;
            var sb = new StringBuilder();
            foreach (char c in value) sb.Append(c < 128 ? c.ToString() : "\\U+" + ((int)c).ToString("X4"));
            return sb.ToString();
        }

        public DxfWriter Table(string name) { return Table(name, null, new string[0], null); }

        /// <summary>A symbol table whose records carry the given names, with the extra groups each record adds.</summary>
        public DxfWriter Table(string name, string subclass, IEnumerable<string> names, Action<string, int> extra)
        {
            var list = names.ToList();
            string table = NextHandle();
            Pair(0, "TABLE").Pair(2, name).Pair(5, table).Pair(330, "0").Pair(100, "AcDbSymbolTable").Pair(70, list.Count);
            if (name == "DIMSTYLE") Pair(100, "AcDbDimStyleTable");
            for (int r = 0; r < list.Count; r++)
            {
                Pair(0, name).Pair(name == "DIMSTYLE" ? 105 : 5, NextHandle()).Pair(330, table);
                Pair(100, "AcDbSymbolTableRecord").Pair(100, subclass).Pair(2, list[r]);
                if (name != "BLOCK_RECORD") Pair(70, 0);
                extra?.Invoke(list[r], r);
            }
            return Pair(0, "ENDTAB");
        }

        public DxfWriter Block(string name, string record)
        {
            Pair(0, "BLOCK").Pair(5, NextHandle()).Pair(330, record).Pair(100, "AcDbEntity").Pair(8, "0");
            Pair(100, "AcDbBlockBegin").Pair(2, name).Pair(70, 0).Point(10, new Vector3()).Pair(3, name).Pair(1, "");
            return Pair(0, "ENDBLK").Pair(5, NextHandle()).Pair(330, record).Pair(100, "AcDbEntity").Pair(8, "0").Pair(100, "AcDbBlockEnd");
        }

        public void SeqEnd(string owner, Layer layer)
        {
            Pair(0, "SEQEND").Pair(5, NextHandle()).Pair(330, owner).Pair(100, "AcDbEntity").Pair(8, LayerName(layer));
        }
    }
}
