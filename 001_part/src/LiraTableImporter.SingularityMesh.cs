/*
 * Builds one mesh of coloured boxes from the last singularity result and attaches it to As5, and
 * holds the importer's inspector settings for zones, palette, grid step, pooling and camera.
 * BuildSingularityMesh walks the result grid, turns each non-empty cell's score into a column
 * height, and sorts the cell's faces into one of 20 submeshes by palette index. It then assigns
 * layerMaterials so each submesh draws with its own material. UpdateSingularityMaterialsCache and
 * ClearMesh run first, so the materials are current and the previous mesh is gone before the new
 * one is built.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Linq;
using System.Windows.Forms;
using System.Text;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Networking;
using UnityEngine.UI;
using ExcelDataReader;

public partial class LiraTableImporter : MonoBehaviour
{
    /// <summary>
    /// Component carrying a list of pooled GameObjects on the object it is attached to.
    /// </summary>
    private class PoolTag : MonoBehaviour { public List<GameObject> Pool = new List<GameObject>(); }

    // ===== ОБЩИЕ НАСТРОЙКИ =====
    public bool FocusOnSingularityAfterBuild = true;
    public LiraSingularityPostprocessor.Settings SingularitySettings = new LiraSingularityPostprocessor.Settings();
    private LiraSingularityPostprocessor singularityPostprocessor = new LiraSingularityPostprocessor();
    public int ZoneDebugMaxLogs = 300;
    public float ZoneYOffset = 0.03f;
    public float ZoneLayerOffset = 0.01f;
    public float ZoneLabelYOffset = 0.002f;
    public bool UseZoneMaterialTemplateAsIs = true;
    public bool UseZoneCutLengthProblemMaterialTemplateAsIs = true;
    public bool UseZoneErrorMaterialTemplateAsIs = true;
    public bool UseZoneLineMaterialTemplateAsIs = true;
    public float ZoneOpacity = 1.0f;
    public string ZonesJsonDefaultFileName = "rebar_zones_export.json";
    public bool ZonesJsonPrettyPrint = true;
    public bool ZonesJsonFallbackToPersistentDataPath = true;

    // ===== ПАЛИТРЫ =====
    public Color OkColor = new Color(0.7f, 1f, 0.7f, 1f);

    // ===== ШАГИ =====
    public double StepMeters = 0.20; // 200 мм

    // ===== ПЕРФОРМАНС =====
    public bool UsePooling = true;
    public bool CombineLayerMeshes = true;
    public bool PreferGpuLayerCombine = true;
    public bool DebugVerbose = true;

    // ===== КАМЕРА =====
    public float CameraFocusDuration = 0.5f;
    public float CameraFocusPadding = 1.1f;

    public List<int> ElemIds = new List<int>();
    public List<Vector2> ElemCentersXZ = new List<Vector2>();
    private float mainAxisScale = 1f;
    private float perpAxisScale = 1f;
    private readonly List<RebarZoneData> rebarZones = new List<RebarZoneData>();
    private readonly List<string> logMessages = new List<string>();
    private string reportText = AppText.LabelStrings.jt();

    private static bool debugOutputEnabled = true;

    /// <summary>
    /// Twenty colours running from blue through cyan, green and yellow to red, the same count as
    /// the submesh slots in BuildSingularityMesh.
    /// </summary>
    private static readonly Color[] heatPalette = new Color[]
    {
        new Color(0f, 0.050980393f, 1f),
        new Color(0f, 0.2509804f, 1f),
        new Color(0f, 0.46666667f, 1f),
        new Color(0f, 0.6666667f, 1f),
        new Color(0f, 0.88235295f, 1f),
        new Color(0f, 1f, 0.91764706f),
        new Color(0f, 1f, 0.7019608f),
        new Color(0f, 1f, 0.5019608f),
        new Color(0f, 1f, 0.28235295f),
        new Color(0f, 1f, 0.08235294f),
        new Color(0.13333334f, 1f, 0f),
        new Color(0.33333334f, 1f, 0f),
        new Color(0.54901963f, 1f, 0f),
        new Color(0.7490196f, 1f, 0f),
        new Color(0.96862745f, 1f, 0f),
        new Color(1f, 0.8352941f, 0f),
        new Color(1f, 0.6156863f, 0f),
        new Color(1f, 0.41568628f, 0f),
        new Color(1f, 0.2f, 0f),
        new Color(1f, 0f, 0f)
    };

    private void BuildSingularityMesh()
    {
        // Returns with nothing changed when there is no target object, no result, or the result
        // has no potential, so any old mesh stays as it was.
        if (As5 == null || lastResult == null || !lastResult.HasPotential) return;

        // материалы: используем кеш из нового метода
        UpdateSingularityMaterialsCache();

        // удалить предыдущий mesh
        ClearMesh(As5);

        // получить/создать объекты
        MeshFilter mf = As5.GetComponent<MeshFilter>(); if (mf == null) mf = As5.AddComponent<MeshFilter>();
        MeshRenderer mr = As5.GetComponent<MeshRenderer>(); if (mr == null) mr = As5.AddComponent<MeshRenderer>();

        int Nx = lastResult.Nx;
        int Nz = lastResult.Nz;
        float step = (float)StepMeters;
        float baseY = BaseElevationMeters;
        // Floored at 0.0001 so a zero or negative RebarScale still gives positive column heights.
        float scale = Mathf.Max(0.0001f, RebarScale);

        // строим списки вершин/индексов с учётом подмешей (20 групп)
        List<Vector3> verts = new List<Vector3>(Nx * Nz * 24);
        List<Vector3> normals = new List<Vector3>(Nx * Nz * 24);
        List<Vector2> uvs = new List<Vector2>(Nx * Nz * 24);

        // One index list per palette slot, and each list becomes one submesh, so cells of the same
        // colour share a material.
        List<int>[] perSlot = new List<int>[20];
        for (int i = 0; i < 20; i++) perSlot[i] = new List<int>();

        int rectsCount = 0;
        // iz indexes the first dimension of Cells, PaletteIndex and GridX; jx indexes the second
        // dimension and GridZ.
        for (int iz = 0; iz < Nx; iz++)
        {
            for (int jx = 0; jx < Nz; jx++)
            {
                var cell = lastResult.Cells[iz, jx];
                if (cell.Status == LiraSingularityPostprocessor.CellStatus.Empty) continue;

                // The 0.02 floor keeps low-score cells visible. For example, score 0.5 with
                // RebarScale 2 gives height 1.0, and the centre at baseY + 0.5 puts the box's
                // bottom on baseY.
                float v = Mathf.Max(0.02f, cell.Score01);
                float h = Mathf.Max(0.001f, v * scale);

                // координаты берём из осей
                float cx = (float)GridX[iz];
                float cz = (float)GridZ[jx];

                // центр столба
                float cy = baseY + h * 0.5f;

                // цвет = индекс палитры
                int colorIdx = Mathf.Clamp(lastResult.PaletteIndex[iz, jx], 0, 19);

                AddBoxFaces(new Vector3(cx, cy, cz), new Vector3(step, h, step), verts, normals, uvs, perSlot[colorIdx]);
                rectsCount++;
            }
        }

        // With no non-empty cells, the renderer is hidden, the mesh is detached and
        // ReleaseSingularityWindow is called, and no label or camera focus follows.
        if (rectsCount == 0)
        {
            mr.enabled = false;
            mf.sharedMesh = null;
            ReleaseSingularityWindow();
            return;
        }

        Mesh mesh = new Mesh();
        mesh.name = "LiraSingularityVolumes";
        // 32-bit indices are needed because 16-bit indices stop at 65535 vertices, which is about
        // 2730 cells at 24 vertices each.
        mesh.indexFormat = IndexFormat.UInt32;
        mesh.SetVertices(verts);
        mesh.SetNormals(normals);
        mesh.SetUVs(0, uvs);
        mesh.subMeshCount = 20;

        // Empty slots still become empty submeshes, so submesh i always lines up with material i.
        // The true argument recomputes bounds for each submesh.
        for (int i = 0; i < 20; i++) mesh.SetTriangles(perSlot[i], i, true);
        mesh.RecalculateBounds();

        mf.sharedMesh = mesh;
        mr.sharedMaterials = layerMaterials;
        mr.enabled = true;

        AddValueLabel(As5, 0f, 100f);

        FocusCameraToSingularity();
    }

    /// <summary>
    /// These three checks each return true only for a non-null zone that IsZoneAcceptable accepts.
    /// </summary>
    private bool IsRebarZoneValid(RebarZoneData zone)
    {
        return zone != null && IsZoneAcceptable(zone);
    }

    private bool IsRebarZoneReady(RebarZoneData zone)
    {
        return zone != null && IsZoneAcceptable(zone);
    }

    private bool IsRebarZoneComplete(RebarZoneData zone)
    {
        return zone != null && IsZoneAcceptable(zone);
    }

    /// <summary>
    /// The true flag lets a byte order mark override the given encoding. The using block disposes
    /// the reader even if reading throws.
    /// </summary>
    private static List<string> ReadNonNullLines(Encoding encoding, string path)
    {
        using (var reader = new StreamReader(path, encoding, true))
        {
            var lines = new List<string>();
            while (!reader.EndOfStream) lines.Add(reader.ReadLine());
            return lines.Where(l => l != null).ToList();
        }
    }
}
