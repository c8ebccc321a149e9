// Spreadsheet input for runs and tests: writes an .xlsx workbook (Office Open XML), one sheet per
// entry, in the order given. A cell that reads as a number is stored as a number, any other as text.
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security;

public static class Xlsx
{
    /// <summary>
    /// Builds each package part as an XML string keyed by its path in the zip, then writes them
    /// all. Sheet i (1-based) gets sheet i.xml, relationship rId i and sheetId i, so content types,
    /// workbook and relationships line up: two sheets give sheet1/rId1 and sheet2/rId2.
    /// </summary>
    public static void Write(string path, IList<KeyValuePair<string, string[][]>> sheets)
    {
        const string main = "http://schemas.openxmlformats.org/spreadsheetml/2006/main";
        const string rel = "http://schemas.openxmlformats.org/officeDocument/2006/relationships";
        const string pkg = "http://schemas.openxmlformats.org/package/2006/relationships";
        string Cell(string v)
        {
            // A value that parses in the invariant culture, such as "1.5e3", is written unescaped
            // as a number; "1,5" fails and is stored as escaped inline text.
            return double.TryParse(v, NumberStyles.Float, CultureInfo.InvariantCulture, out double _) ? "<c><v>" + v + "</v></c>"
                : "<c t=\"inlineStr\"><is><t>" + SecurityElement.Escape(v) + "</t></is></c>";
        }
        // A lazy range, enumerated again by each use; entry i is sheets[i - 1].
        var ids = Enumerable.Range(1, sheets.Count);
        var parts = new Dictionary<string, string>
        {
            ["[Content_Types].xml"] = "<Types xmlns=\"http://schemas.openxmlformats.org/package/2006/content-types\"><Default Extension=\"rels\" ContentType=\"application/vnd.openxmlformats-package.relationships+xml\"/><Default Extension=\"xml\" ContentType=\"application/xml\"/><Override PartName=\"/xl/workbook.xml\" ContentType=\"application/vnd.openxmlformats-officedocument.spreadsheetml.sheet.main+xml\"/>"
                + string.Concat(ids.Select(i => "<Override PartName=\"/xl/worksheets/sheet" + i + ".xml\" ContentType=\"application/vnd.openxmlformats-officedocument.spreadsheetml.worksheet+xml\"/>")) + "</Types>",
            ["_rels/.rels"] = "<Relationships xmlns=\"" + pkg + "\"><Relationship Id=\"rId1\" Type=\"" + rel + "/officeDocument\" Target=\"xl/workbook.xml\"/></Relationships>",
            ["xl/workbook.xml"] = "<workbook xmlns=\"" + main + "\" xmlns:r=\"" + rel + "\"><sheets>"
                + string.Concat(ids.Select(i => "<sheet name=\"" + SecurityElement.Escape(sheets[i - 1].Key) + "\" sheetId=\"" + i + "\" r:id=\"rId" + i + "\"/>")) + "</sheets></workbook>",
            ["xl/_rels/workbook.xml.rels"] = "<Relationships xmlns=\"" + pkg + "\">"
                + string.Concat(ids.Select(i => "<Relationship Id=\"rId" + i + "\" Type=\"" + rel + "/worksheet\" Target=\"worksheets/sheet" + i + ".xml\"/>")) + "</Relationships>",
        };
        // Rows and cells carry no r reference, so cells fill columns from A in array order, and
        // rows may differ in length.
        foreach (int i in ids)
            parts["xl/worksheets/sheet" + i + ".xml"] = "<worksheet xmlns=\"" + main + "\"><sheetData>"
                + string.Concat(sheets[i - 1].Value.Select(r => "<row>" + string.Concat(r.Select(Cell)) + "</row>")) + "</sheetData></worksheet>";
        // GetFullPath makes a bare file name resolve to the current directory, so a directory name
        // is always found.
        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
        // Create mode opens the file as new and fails if it already exists.
        if (File.Exists(path)) File.Delete(path);
        // Each writer is disposed before the next entry is created, because Create mode allows one
        // open entry at a time.
        using (var zip = ZipFile.Open(path, ZipArchiveMode.Create))
            foreach (var p in parts)
                using (var w = new StreamWriter(zip.CreateEntry(p.Key).Open())) w.Write(p.Value);
    }
}
