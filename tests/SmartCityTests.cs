using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

public class SmartCityTests : Scene
{
    // The run's prints, each cut to what follows the calculation's own object (City).
    string[] CityPrints()
    {
        string output = RunHost(File.ReadAllLines(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "smartcity.run")));
        return output.Split(new[] { "== scene" }, StringSplitOptions.None).Skip(1).ToArray();
    }
    static string City(string scene) { return scene.Substring(scene.IndexOf("\nCity: ")); }
    static string Block(string scene, string root)
    {
        return Regex.Match(scene, "\n" + root + "(?: \\(inactive\\))?: [^\n]*((?:\n  [^\n]*)*)").Groups[1].Value;
    }
    static string[] Children(string scene, string root)
    {
        return Block(scene, root).Split('\n').Where(l => l.StartsWith("  ") && !l.StartsWith("   ")).ToArray();
    }
    static readonly string[] Roots = { "displasment", "MomentXRoot", "MomentYRoot", "AxialLowerDiagram", "Ayniz", "Axverh", "Ayverh", "Cracks" };

    [Fact]
    public void TheCalculationSolvesEachSlabCarriesTheLoadsDownIsClearedAndSweepsTheLoad()
    {
        var prints = CityPrints();
        string first = prints[0], second = prints[1], last = prints[2], sweep = prints[3];

        // Start read language 0: the grey progress bar showed that language's message, nothing more.
        Assert.Contains("foc: at (0.00, 0.00, 0.00), Text \"Используется слишком маленькая сетка конечных элементов\"", first);
        // Each slab: 96 grid points, its supports' zones sharing the 6 x 4 m, a plane in every diagram.
        Assert.Contains("\nNumFEM: at (0.00, 0.00, 0.00), Text \"192\"", City(first));
        var areas = Regex.Matches(Block(City(first), "CsmDiagram"), "\n    [^\n]*Text \"([\\d.]+)\"");
        Assert.Equal(48.0, areas.Cast<Match>().Sum(m => double.Parse(m.Groups[1].Value)), 1);
        Assert.Equal(2, Children(City(first), "CsmDiagram").Count(l => l.Contains(" м2  -  ")));
        foreach (var root in Roots) Assert.Equal(2, Children(City(first), root).Length);
        Assert.Matches("\nCsmDiagram: [^\n]*(\n  [^\n]*)*\nAxialLowerDiagram \\(inactive\\)", City(first));
        Assert.Matches("\ntimer: [^\n]*Text \"\\d+\\.\\d+c\"", City(first));
        // Loads 0.9 per m2 of zone plus own weight, summed from the top storey down: column at (1, 1)
        // -9.3 above and -9.3 below, the wall -15.3 above and -12 below.
        foreach (var record in new[] { "rx2001;1000;1000;0;400;400;3000;30;0;4;16;8;200;-18.6:", "rx2003;1000;1000;3000;400;400;3000;30;0;4;16;8;200;-9.3:",
            "rx2002;5000;3000;0;400;400;3000;30;0;4;16;8;200;-4.6:", "rx3001;0;200;3000;3500;2000;4500;2000;12;5;12;5;-27.3:", "rx3002;3000;200;3000;3500;2000;4500;2000;12;5;12;5;-15.3:" })
            Assert.Contains(record, first);
        // Wall cages of 2 x 6 vertical 3.48 m bars and 2 x 16 horizontal 1 m bars; the slabs' background bars.
        Assert.Equal(2, Regex.Matches(first, "\n  0.012wt41.76cfh0.01wt32: [^\n]*Mesh 1056 vertices").Count);
        Assert.Equal(2, Regex.Matches(first, "\n  thepart_0.01Rx190.8m_: ").Count);

        // Refused by the licence server: nothing was recalculated. Mx shown; cages rebuilt; walls merged.
        Assert.Contains("\nSolveFon (inactive)", City(second));
        foreach (var root in Roots) Assert.Equal(2, Children(City(second), root).Length);
        Assert.Matches("\nMomentXRoot: [^\n]*(\n  [^\n]*)*\nMomentYRoot \\(inactive\\)", City(second));
        Assert.Equal(2, Regex.Matches(second, "\n  [^\n]*: at \\(4.00, [14].50, 2.00\\)[^\n]*Mesh 1056 vertices[^\n]*BoxCollider").Count);
        Assert.Matches("\n  Тіл 2.5 шт. 7 м.п;: at \\(3.00, 1.50, 2.00\\), Mesh 48 vertices[^\n]*BoxCollider", second);
        Assert.DoesNotMatch("\n(Long|Short): ", second);

        // Cleared; then the cages of the walls again, the first wall's from its typed load of 318.
        foreach (var root in Roots.Concat(new[] { "CsmDiagram" })) Assert.Empty(Children(City(last), root));
        Assert.Contains("\nNumFEM: at (0.00, 0.00, 0.00), Text \"gn\"", City(last));
        Assert.Single(Children(last, "th__________rx1001"));
        Assert.Equal(new[] { "0.014wt42.72cfh0.01wt32" }, Children(last, "uk__________rx3001").Skip(1).Select(l => l.Trim().Split(':')[0]));
        Assert.Equal(new[] { "0.012wt41.76cfh0.01wt32" }, Children(last, "uk__________rx3002").Skip(1).Select(l => l.Trim().Split(':')[0]));

        // The sweep: calculations with permanent loads 0 and 10 (the walls now carry -12.4 and -22.2),
        // the first storey's pylons redesigned, the specification of all bars, a screenshot each.
        Assert.Contains("\nNpost: at (0.00, 0.00, 0.00), Input \"10\"", City(sweep));
        Assert.Contains(";12;5;12;5;-22.2: ", sweep);
        Assert.Contains(";12;5;12;5;-12.4: ", sweep);
        Assert.DoesNotMatch("\nui__________rx200[12]: ", sweep);
        Assert.Contains("\nSpecText: at (0.00, 0.00, 0.00), Text \"10: 445.6\n12: 83.52\"", sweep);
        Assert.Equal(2, Regex.Matches(sweep, "\n  ScreenshotDirectory/[^\n]*PngExtension  \\d+ bytes").Count);
    }

    [Fact]
    public void WallCagesTakeTheChosenConcreteAndEachDiameterKeepsItsColour()
    {
        Program.Run(new[] {
            "object City CityWallBuilder", "options City.MaterialGradeDropdown RebarClass2", "options City.wallBetonKlassVert BetonClass6|BetonClass7|BetonClass8",
            "set City.wallBetonKlassVert BetonClass7", "options City.wallDminVert 12", "options City.wallDminHor 10", "set City.CoverInputField 30",
            "set City.wallZahitniy 30", "set City.wallArmOptim on", "object Wall1 Cube", "set Wall1.name uk__________rx3001",
            "set Wall1.transform.position 4,1.5,2", "set Wall1.transform.localScale 1,3,0.2", "object Wall1Data GameObject",
            "set Wall1Data.name uk__________rx3001;0;200;3000;3500;2000;4500;2000;12;5;12;5;400", "parent Wall1Data Wall1",
            "press City.GenerateRebarCages", "frames 1", "set Wall1.tag cea", "press City.RebuildAllWallRebar" });
        var wall = GameObject.Find("uk__________rx3001").transform;
        // Class 7 alone carries the load of 400 · 1.3 · 0.85 on the 1 x 0.2 m wall: the vertical bars stay at the minimum 12 mm.
        Assert.Equal("0.012wt41.76cfh0.01wt32", wall.GetChild(1).name);
        // The rebuilt cage's bars, as the combiner takes them: 12 mm vertical and 10 mm horizontal ones keep a colour each,
        // and the shared material is left white.
        var bars = wall.GetComponentsInChildren<Renderer>().Where(r => r.name == "Cube").ToList();
        Assert.Equal(2, bars.Select(r => r.sharedMaterial.color).Distinct().Count());
        Assert.Equal(Color.white, GameObject.Find("City").GetComponent<CityWallBuilder>().wallRebarMat.color);
    }

    class MeshKit : MeshSegmentBuilder
    {
        public Mesh Sector()
        {
            AddArcSector(Vector3.zero, Vector3.right, Vector3.forward, 1f, 2f, 4, 1, false, 0f, 0f, false, false, Vector2.zero, Vector2.one, false);
            ApplyMesh();
            return GeneratedMesh;
        }
    }

    [Fact]
    public void TheMeshKitBuildsAHalfRingIntoItsOwnMesh()
    {
        var kit = Create<MeshKit>(k => k.gameObject.AddComponent<MeshFilter>());
        Mesh mesh = kit.Sector();

        // Five angles over a half-turn, each a row from the outer radius 2 to the inner radius 1.
        Assert.Same(mesh, kit.GetComponent<MeshFilter>().sharedMesh);
        Assert.Equal(new[] { 2f, 1f, 2f, 1f, 2f, 1f, 2f, 1f, 2f, 1f }, mesh.vertices.Select(v => (float)Math.Round(v.magnitude, 4)));
        Assert.True(mesh.vertices[0] == new Vector3(-2, 0, 0) && mesh.vertices[9] == new Vector3(1, 0, 0));
        Assert.All(mesh.normals, n => Assert.Equal(Vector3.up, n));
        Assert.Equal(24, mesh.triangles.Length);
        UnityEngine.Object.Destroy(kit.gameObject);
        EngineLoop.RunFrames(2);
        Assert.True(mesh == null);
    }
}
