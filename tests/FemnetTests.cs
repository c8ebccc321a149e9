using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using TMPro;
using UnityEngine;
using Xunit;

public class FemnetTests : Scene
{
    string Host(string runFile) { return RunHost(File.ReadAllLines(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, runFile))); }
    static float Number(string text) { return float.Parse(text, CultureInfo.InvariantCulture); }

    // The loads of femnet.run: slab 0.2 m thick, live 150 (x 1.2), permanent 200 (x 1.1), 12 storeys.
    const float SelfWeight = 0.2f * 2500f * 1.1f;
    const float MomentScale = (SelfWeight + 150f + 200f) / 1095f;
    static readonly float DeflectionScale = (SelfWeight + 150f / 1.2f + 200f / 1.1f) / 995f * (0.18f / 0.2f);

    [Fact]
    public void TheCpuAnalysisPredictsDrawsAndLabelsTheSlabUntilTheLicenceServerRefuses()
    {
        string output = Host("femnet.run");
        string first = output.Substring(0, output.IndexOf("> press Csm.FEMnetData1", output.IndexOf("== scene")));

        Assert.Contains("NumFEM: at (0.00, 0.00, 0.00), Text \"96\"", first);
        // CPU mode shows no "GPU needed" message.
        Assert.Matches("\n        foc: [^\n]*Text \"\"", first);
        // Mx: class 2 everywhere, drawn as value / 20 + 5 and read back as (y - 5) * 20 * scale.
        var mx = Regex.Match(first, @"GroupMx \(inactive\)[^\n]*\n  (\S+);(\S+): [^\n]*Mesh 2304 vertices");
        Assert.True(mx.Success, first);
        Assert.Equal(2f * MomentScale, Number(mx.Groups[1].Value), 3);
        Assert.Equal(2f * MomentScale, Number(mx.Groups[2].Value), 3);
        Assert.Matches(@"GroupMy \(inactive\)[^\n]*\n  0;0: ", first);
        // Deflection: class 2 where the outline-distance feature is 0, so the slab edge sags and the
        // middle, more than 1.5 m (the smoothing radius) from the edge, stays at 0.
        var rows = File.ReadAllLines(Path.Combine(DataPath, "bbdslabuuwuuw")).Select(l => l.Split(';')).ToList();
        Assert.Equal(96, rows.Count);
        float At(string x, string z) { return Number(rows.Single(r => r[0] == x && r[1] == z)[2]); }
        Assert.Equal(0f, At("3", "2"));
        Assert.True(At("0", "0") < At("0.5", "0.5") && At("0.5", "0.5") < 0f);
        // The legend runs from the diagram's minimum, which the data file writes too.
        Assert.Equal(At("0", "0"), Number(Regex.Match(first, "ResultLabel1: [^\"]*\"(\\S+)\"").Groups[1].Value), 2);
        // Zone loads: -(area x (self weight + loads) / 1000 + column volume x 2.75) x storeys.
        var zones = Regex.Matches(first, "Text \"(\\S+)wb(\\S+)wa\"").Cast<Match>().ToList();
        Assert.Equal(4, zones.Count);
        foreach (var z in zones)
            Assert.Equal(-(Number(z.Groups[1].Value) * 0.9f + 0.48f * 2.75f) * 12f, Number(z.Groups[2].Value), 0);
        Assert.Contains(";200;" + zones[0].Groups[2].Value + ": at", first);
        Assert.Matches("ExText: [^\"]*\"0\\.[0-9]*[1-9]", first);
        Assert.Matches("DisWind: [^\"]*\"[1-9]", first);

        // The refused second press adds no rows; clearing empties the result groups.
        string last = output.Substring(output.LastIndexOf("== scene"));
        Assert.Matches(@"\nGroupMx \(inactive\): [^\n]*\nGroupMy", last);
        Assert.Matches(@"\nCsmRoot: [^\n]*\nAxialLowerView", last);
        Assert.Contains("\nth__________rx1001: at", last);
        // Switched to the zones, the legend runs up to the largest area, named with the range under CsmRoot.
        var range = Regex.Match(first, @"CsmRoot \(inactive\)[^\n]*\n  \S+ - (\S+): ");
        Assert.Equal(Number(range.Groups[1].Value), Number(Regex.Match(last, "ResultLabel20: [^\"]*\"(\\S+)\"").Groups[1].Value), 2);
        // The CPU zone map, built and refreshed: four columns share the 6 x 4 m slab, labelled once.
        var areas = Regex.Matches(last, @"AreaText_\S+: [^\n]*\n([\d.]+)m2").Cast<Match>().Select(m => Number(m.Groups[1].Value)).ToList();
        Assert.Equal(4, areas.Count);
        Assert.Equal(24f, areas.Sum(), 1);
    }

    [Fact]
    public void GpuModeWritesEachDiagramAsABinaryPointFile()
    {
        Host("femnet-gpu.run");
        // Nothing ran on the device: every point read back is (0, 0, 0), written as (y - 5) * 20 * scale.
        foreach (var (suffix, type, scale) in new[] { ("bcd", 0, DeflectionScale), ("wv", 1, MomentScale), ("ww", 2, MomentScale) })
        {
            using (var r = new BinaryReader(File.OpenRead(Path.Combine(DataPath, "bbe", "bbf", "slabbce" + suffix + "bcf"))))
            {
                Assert.Equal(new[] { 1178946894, 1, type, 96 }, new[] { r.ReadInt32(), r.ReadInt32(), r.ReadInt32(), r.ReadInt32() });
                Assert.Equal(new[] { 0f, 0f }, new[] { r.ReadSingle(), r.ReadSingle() });
                Assert.Equal(-100f * scale, r.ReadSingle(), 3);
                Assert.Equal(16 + 96 * 12, r.BaseStream.Length);
            }
        }
    }

    [Fact]
    public void EqualZonesInsideTheOutlineGetTheirAreasLabelsAndTheTopColour()
    {
        var zones = Create<ZoneVoronoiVisualizer>(z =>
        {
            z.ListPoint = new List<Vector3> { new Vector3(0, 0, 0), new Vector3(4, 0, 0), new Vector3(4, 0, 2), new Vector3(0, 0, 2) };
            z.ListWallsPilons = new List<List<Vector3>> { new List<Vector3> { new Vector3(0.95f, 0, 1) }, new List<Vector3> { new Vector3(2.95f, 0, 1) } };
            z.PointYCoordinate = 3f;
        });
        zones.RefreshZones();

        Assert.Equal(new[] { 4f, 4f }, zones.AreasText.Select(a => (float)Math.Round(a, 1)));
        Assert.Equal(new[] { "4.00", "4.00" }, zones.visPlane.GetComponentsInChildren<TextMeshPro>().Select(t => t.text));
        var texture = (Texture2D)zones.material.mainTexture;
        Assert.Equal(Color.red, texture.GetPixel(10, 10));
        Assert.Equal(Color.red, texture.GetPixel(30, 10));

        // Refreshed again: the new plane with its labels replaces the old one.
        zones.RefreshZones();
        EngineLoop.Frame();
        Assert.Single(EngineLoop.Objects, g => g.name == "Voronoi_VisPlane");
        Assert.Equal(2, EngineLoop.Objects.Count(g => g.GetComponent<TextMeshPro>() != null));
    }

    [Fact]
    public void AWallIsSampledEveryTenthOfAMetreOverItsWholeLength()
    {
        var wall = new GameObject(AppText.LabelStrings.uk() + "rx1");
        new GameObject(AppText.LabelStrings.uk() + "rx1;0;200;3000;0;2000;4000;2000;12;5;12;5;0").transform.SetParent(wall.transform);
        var csm = Create<CsmController>();
        csm.BuildPylonSpans();

        var points = ((List<List<Vector3>>)typeof(CsmController).GetField("PylonPoints", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(csm)).Single();
        // The wall's own position, then 40 samples 0.1 m apart from x = 0 to 3.9.
        Assert.Equal(41, points.Count);
        Assert.Equal(Enumerable.Range(0, 40).Select(i => i / 10f), points.Skip(1).Select(p => (float)Math.Round(p.x, 3)));
    }

    [Fact]
    public void TheBuildingModelGivesWindResponseAndEccentricityOfItsElements()
    {
        // The wider element is a unit box scaled to its width, as the drawn walls are.
        GameObject Element(float z, float width)
        {
            var go = new GameObject("Element");
            go.transform.position = new Vector3(0, 0, z);
            go.transform.localScale = new Vector3(width, 1, 1);
            go.AddComponent<BoxCollider>().size = new Vector3(1, 3, 1);
            return go;
        }
        var model = Create<SeismicBuildingModel>(m =>
        {
            m.structuralElements = new List<GameObject> { Element(-3, 1), Element(3, 2) };
            m.numFloors = 12; m.slabThickness = 0.2f; m.windPressure = 30f;
        });
        model.UpdateBuildingMassAndResponse();

        // Storey 3 + 0.2 m; bending along the wind (x), about the centroid x = 0 that both elements stand on, per storey.
        float height = 3.2f * 12, inertia = (1f / 12 + 8f / 12) / 12;
        float mass = (3 * 3.2f * 2500f * 1.1f) / 3.2f * height + 2 * 7 * 0.2f * 2500f * 12;
        float stiffness = 3 * 3e10f * inertia / (height * height * height);
        float frequency = 1.875f * 1.875f / (2 * Mathf.PI * height * height) * Mathf.Sqrt(3e10f * inertia / (mass / height));
        float displacement = 30f * 9.81f * 1.3f * height * 6f / stiffness;
        Assert.Equal(frequency, model.naturalFrequency, 4);
        Assert.Equal(displacement, model.maxDisplacement, 6);
        Assert.Equal(Mathf.Pow(2 * Mathf.PI * frequency, 2) * displacement, model.maxAcceleration, 5);

        // Mass 7500 at z = -3, 15000 at +3 and the 2 x 7 m slab (7000) at 0; rigidity along z 1/12 and 2/12.
        model.ComputeEccentricityUnitScaled();
        float eccentricity = 1f - 22500f / 29500f;
        Assert.Equal(0f, model.seismicEccentricityX, 5);
        Assert.Equal(eccentricity, model.seismicEccentricityZ, 4);
        Assert.Equal(eccentricity / 7f, model.seismicEccentricityIndex, 4);
    }
}
