// Replacement for the outside mesh exporter that ModelExporter calls as kk.dco (not that exporter
// itself): it writes an object and its children's meshes as an ASCII FBX 7.3 file, one Geometry and
// one Model for each MeshFilter, vertices in world space, triangles as polygons. Materials and
// textures are not written: this replacement has none to copy, whatever the two flags ask.
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;

public static class kk
{
    public static void dco(GameObject gameObj, string path, bool copyMaterials, bool copyTextures)
    {
        var objects = new StringBuilder();
        var links = new StringBuilder();
        long id = 1000;
        foreach (var filter in gameObj.GetComponentsInChildren<MeshFilter>().Where(f => f.sharedMesh != null))
        {
            var mesh = filter.sharedMesh;
            var points = mesh.vertices.Select(v => filter.transform.TransformPoint(v)).SelectMany(p => new[] { p.x, p.y, p.z });
            // A polygon's last index is written as -(index + 1).
            var indices = mesh.triangles.Select((t, i) => i % 3 == 2 ? -t - 1 : t);
            long geometry = id++, model = id++;
            objects.AppendFormat("\tGeometry: {0}, \"Geometry::{1}\", \"Mesh\" {{\n", geometry, filter.gameObject.name);
            objects.AppendFormat("\t\tVertices: *{0} {{\n\t\t\ta: {1}\n\t\t}}\n", mesh.vertices.Length * 3, Join(points.Select(f => f.ToString("R", CultureInfo.InvariantCulture))));
            objects.AppendFormat("\t\tPolygonVertexIndex: *{0} {{\n\t\t\ta: {1}\n\t\t}}\n\t}}\n", mesh.triangles.Length, Join(indices.Select(i => i.ToString(CultureInfo.InvariantCulture))));
            objects.AppendFormat("\tModel: {0}, \"Model::{1}\", \"Mesh\" {{\n\t}}\n", model, filter.gameObject.name);
            links.AppendFormat("\tC: \"OO\",{0},{1}\n\tC: \"OO\",{1},0\n", geometry, model);
        }
        File.WriteAllText(path, "; FBX 7.3.0 project file\nFBXHeaderExtension:  {\n\tFBXHeaderVersion: 1003\n\tFBXVersion: 7300\n}\n"
            + "Objects:  {\n" + objects + "}\nConnections:  {\n" + links + "}\n");
    }

    static string Join(IEnumerable<string> items) { return string.Join(",", items); }
}
