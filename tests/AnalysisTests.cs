/*
 * Checks three analysis pieces against hand-worked values: the wind response's stiffness and first
 * frequency and the plate solver's bending moments, both parsed out of Log with regular
 * expressions, and ear-clipping triangulation of an L-shaped polygon in both windings.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

public class BuildingWindResponseTests : Scene
{
    /// <summary>
    /// The collider is 1 x 3 x 1 and the x scale 2 widens the footprint to 2 by 1, the section the
    /// expected stiffness below is worked from.
    /// </summary>
    static GameObject Column(float x, float z)
    {
        var go = new GameObject("Column");
        go.transform.position = new Vector3(x, 0, z);
        go.AddComponent<BoxCollider>().size = new Vector3(1, 3, 1);
        go.transform.localScale = new Vector3(2, 1, 1);
        return go;
    }

    [Fact]
    public void StiffnessAndFrequencyComeFromTheStructuralElements()
    {
        var wind = Create<BuildingWindResponse>(w =>
        {
            w.structuralElements.Add(Column(-3, 0));
            w.structuralElements.Add(Column(3, 0));
        });
        wind.ApplyZeroElevationWind();
        // The wind along x: each 2 x 1 element bends along it, Iy = 1·2³/12, 3 m from the centroid along the wind: 2/3 + 2·9 each.
        float stiffness = 2 * (8f / 12f + 2f * 9f);
        // Cantilever first mode, 1.875² / (2π·100²) · √(30e9 · EI / 500000), built from the
        // stiffness just worked out.
        float frequency = 1.875f * 1.875f / (2f * Mathf.PI * 100f * 100f) * Mathf.Sqrt(30e9f * stiffness / 500000f);
        // The pattern skips any non-digit text after "is:" and takes the first run of digits and
        // dots, parsed with the invariant culture.
        Assert.Equal(stiffness, float.Parse(Regex.Match(Log, @"\(EI_eq\) is: \D*([\d.]+)").Groups[1].Value, CultureInfo.InvariantCulture), 3);
        Assert.Equal(frequency, float.Parse(Regex.Match(Log, @"\(n_x1\) is: \D*([\d.]+)").Groups[1].Value, CultureInfo.InvariantCulture), 3);
    }
}

public class PlateBendingSolverTests : Scene
{
    [Fact]
    public void MomentsFollowTheAxesOfTheDeflection()
    {
        // w = x²: curvature 2 along x only, so Mx = -2D and My = -2·nu·D at the centre node.
        var points = new List<PlateBendingSolver.Displacement>();
        // Rows y = 2 down to 0 and x = 0 to 2 make a 3 x 3 grid whose centre node is (1,1).
        for (int y = 2; y >= 0; y--)
            for (int x = 0; x < 3; x++)
                points.Add(new PlateBendingSolver.Displacement { XPosition = x, YPosition = y, Deflection = x * x });
        Create<PlateBendingSolver>().Main(points);

        // D = E·t³ / (12(1 − ν²)) with E = 2.1e11, t³ = 0.001 and ν = 0.3, so ν² = 0.09 and My =
        // −2·0.3·D = −0.6·D.
        double d = 2.1E11 * 0.001 / (12 * (1 - 0.09));
        Assert.Equal(-2 * d, Moment("Mx"), 3);
        Assert.Equal(-0.6 * d, Moment("My"), 3);
        Assert.Equal(0, Moment("Mxy"), 3);
    }

    double Moment(string name)
    {
        var m = Regex.Match(Log, " " + name + @"\(1,1\) = (\S+)");
        return double.Parse(m.Groups[1].Value, CultureInfo.CurrentCulture);
    }
}

public class PolygonTests
{
    /// <summary>
    /// Shoelace formula, closing from the last vertex back to the first; the absolute value makes
    /// either winding positive.
    /// </summary>
    static float Area(IEnumerable<PointF> pts)
    {
        var p = pts.ToArray();
        float a = 0;
        for (int i = 0; i < p.Length; i++) a += p[i].X * p[(i + 1) % p.Length].Y - p[(i + 1) % p.Length].X * p[i].Y;
        return Math.Abs(a) / 2;
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void EarClippingCoversAConcavePolygonInEitherWinding(bool reversed)
    {
        // An L of area 6 (a 4 x 1 foot and a 1 x 2 upright); six vertices give 6 − 2 = 4
        // triangles.
        var l = new[] { new PointF(0, 0), new PointF(4, 0), new PointF(4, 1), new PointF(1, 1), new PointF(1, 3), new PointF(0, 3) };
        if (reversed) Array.Reverse(l);
        var polygon = new Polygon(l);
        var tris = polygon.Triangulate();

        Assert.Equal(4, tris.Count);
        Assert.Equal(Area(l), tris.Sum(t => Area(t.Points)), 3);
        // (2.5, 2.5) lies in the notch of the L, outside the polygon and every triangle.
        Assert.All(tris, t => Assert.False(polygon.ContainsPoint(2.5f, 2.5f) || t.ContainsPoint(2.5f, 2.5f)));
        Assert.Equal(l, polygon.Points);
    }
}
