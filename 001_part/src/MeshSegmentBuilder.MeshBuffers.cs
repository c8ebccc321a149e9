using System;
using System.Collections.Generic;
using UnityEngine;

public abstract partial class MeshSegmentBuilder : MonoBehaviour
{
    // The lists every Add* method appends to; each piece indexes from Vertices.Count at its start,
    // so several pieces share them. ApplyMesh turns them into GeneratedMesh.
    protected List<Vector3> Vertices = new List<Vector3>();
    protected List<Vector3> Normals = new List<Vector3>();
    protected List<Vector2> Uvs = new List<Vector2>();
    protected List<int> Triangles = new List<int>();
    protected Mesh GeneratedMesh;

    /// <summary>
    /// Builds GeneratedMesh from the shared lists (a new mesh each time, the old one destroyed) and
    /// shows it in this object's MeshFilter, if it has one. UVs are set only when every vertex has
    /// one.
    /// </summary>
    protected void ApplyMesh()
    {
        if (GeneratedMesh != null)
        {
            Destroy(GeneratedMesh);
        }
        GeneratedMesh = new Mesh();
        GeneratedMesh.indexFormat = UnityEngine.Rendering.IndexFormat.UInt32;
        GeneratedMesh.SetVertices(Vertices);
        GeneratedMesh.SetNormals(Normals);
        if (Uvs.Count == Vertices.Count)
        {
            GeneratedMesh.uv = Uvs.ToArray();
        }
        GeneratedMesh.SetTriangles(Triangles, 0);
        GeneratedMesh.RecalculateBounds();
        MeshFilter filter = GetComponent<MeshFilter>();
        if (filter != null)
        {
            filter.sharedMesh = GeneratedMesh;
        }
    }

    /// <summary>
    /// Cosine of the angle between a and b. The smooth strip divides two of them to tilt a radial
    /// normal along the axis until it is square to a slanted edge.
    /// </summary>
    protected static float Alignment(Vector3 a, Vector3 b)
    {
        return Vector3.Dot(a, b) / (a.magnitude * b.magnitude);
    }

    /// <summary>
    /// The torus surface: ring s holds tubeSegments + 1 points around centers[s]. Smooth shading
    /// shares one grid whose normals point away from each ring's centre (toward it when inverted);
    /// otherwise every cell is its own flat quad. U runs along the rings and V around the tube.
    /// </summary>
    protected void drl(Vector3[][] rings, Vector3[] centers, int tubeSegments, bool withUvs, Vector2 uvOffset, Vector2 uvScale, bool inverted, bool smooth)
    {
        float sign = inverted ? -1f : 1f;
        AddPointGrid(rings,
            (s, t) => (rings[s][t] - centers[s]).normalized * sign,
            (s, t) => uvOffset + new Vector2(uvScale.x * s / (rings.Length - 1), uvScale.y * t / tubeSegments),
            withUvs, smooth);
    }

    /// <summary>
    /// The surface of revolution of AddRadialBands: rings[i] is the profile at the i-th angle, all
    /// on a sphere about origin, so the normals point away from it (toward it when reversed). V
    /// follows the bands: the first band keeps 1 - firstFraction of its height and the last
    /// lastFraction, so a clipped profile keeps the texture of the whole one.
    /// </summary>
    protected void AddBandGrid(Vector3[][] rings, Vector3 origin, bool generateUvs, Vector2 off, Vector2 scale, bool reverse, bool smooth, float firstFraction, float lastFraction)
    {
        float sign = reverse ? -1f : 1f;
        int last = rings[0].Length - 1;
        float[] v = new float[last + 1];
        for (int j = 1; j < last; j++)
        {
            v[j] = 1f - firstFraction + (j - 1);
        }
        v[last] = last > 1 ? v[last - 1] + lastFraction : 1f;
        AddPointGrid(rings,
            (i, j) => (rings[i][j] - origin).normalized * sign,
            (i, j) => off + new Vector2(scale.x * i / (rings.Length - 1), scale.y * v[j] / v[last]),
            generateUvs, smooth);
    }

    // Joins rows[r][c] into quads (r+1, c), (r+1, c+1), (r, c+1), (r, c): one shared grid with the
    // given normals when smooth, else a separate quad a cell with its own face normal.
    void AddPointGrid(Vector3[][] rows, Func<int, int, Vector3> normalAt, Func<int, int, Vector2> uvAt, bool withUvs, bool smooth)
    {
        int columns = rows[0].Length;
        if (!smooth)
        {
            for (int r = 0; r < rows.Length - 1; r++)
            {
                for (int c = 0; c < columns - 1; c++)
                {
                    AddQuad(rows[r + 1][c], rows[r + 1][c + 1], rows[r][c + 1], rows[r][c],
                        uvAt(r + 1, c), uvAt(r + 1, c + 1), uvAt(r, c + 1), uvAt(r, c));
                }
            }
            return;
        }
        int start = Vertices.Count;
        for (int r = 0; r < rows.Length; r++)
        {
            for (int c = 0; c < columns; c++)
            {
                Vertices.Add(rows[r][c]);
                Normals.Add(normalAt(r, c));
                if (withUvs)
                {
                    Uvs.Add(uvAt(r, c));
                }
            }
        }
        for (int r = 0; r < rows.Length - 1; r++)
        {
            for (int c = 0; c < columns - 1; c++)
            {
                int a = start + columns * (r + 1) + c;
                int d = start + columns * r + c;
                Triangles.Add(a);
                Triangles.Add(a + 1);
                Triangles.Add(d + 1);
                Triangles.Add(d + 1);
                Triangles.Add(d);
                Triangles.Add(a);
            }
        }
    }
}
