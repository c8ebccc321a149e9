using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using UnityEngine;
using TMPro;

// LIRA tables and the As grids: the three text tables as LIRA exports them, the element records,
// the four grids at the FEMsize step, and the diagram display around them.
public partial class LiraTableImporter : MonoBehaviour
{
    // Singularity columns are drawn here (BuildSingularityMesh).
    public GameObject As5;

    /// <summary>
    /// One plate element with reinforcement: centre and outline in the plan (X, Z in metres) and
    /// LIRA's As1..As4 in cm² per metre: As1 bottom along X, As2 top along X, As3 bottom along Y,
    /// As4 top along Y.
    /// </summary>
    private class RebarRec
    {
        public int ElementId;
        public Vector2 Center;
        public Vector2[] Outline;
        public double As1, As2, As3, As4;
    }

    private List<RebarRec> lastRecs = new List<RebarRec>();
    private double[,] gridCombined;

    /// <summary>
    /// The number rows of a LIRA table: fields split by ';', tabs or spaces, decimal comma or point;
    /// lines whose first field is not an integer (titles, headers) are skipped. LIRA writes its
    /// tables in Windows-1251 unless they carry a byte-order mark.
    /// </summary>
    private static List<double[]> ReadTableRows(string path)
    {
        Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
        var rows = new List<double[]>();
        foreach (string line in ReadNonNullLines(Encoding.GetEncoding(1251), path))
        {
            string[] fields = line.Split(new[] { ';', '\t', ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (fields.Length == 0 || !int.TryParse(fields[0], out _)) continue;
            var values = new List<double>();
            foreach (string f in fields)
            {
                if (!double.TryParse(f.Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out double v)) break;
                values.Add(v);
            }
            rows.Add(values.ToArray());
        }
        if (rows.Count == 0)
            throw new Exception("Нет данных в таблице " + System.IO.Path.GetFileName(path));
        return rows;
    }

    // Nodes: number; X; Y; Z (metres). LIRA's plan X, Y become the scene's X, Z; its Z is up.
    private Dictionary<int, Vector3> LoadNodes(string path)
    {
        var nodes = new Dictionary<int, Vector3>();
        foreach (double[] r in ReadTableRows(path).Where(r => r.Length >= 3))
            nodes[(int)r[0]] = new Vector3((float)r[1], r.Length > 3 ? (float)r[3] : 0f, (float)r[2]);
        return nodes;
    }

    // Elements: number; FE type; node numbers (three or four for plates).
    private Dictionary<int, int[]> LoadElements(string path)
    {
        var elements = new Dictionary<int, int[]>();
        foreach (double[] r in ReadTableRows(path).Where(r => r.Length >= 5))
            elements[(int)r[0]] = r.Skip(2).Select(v => (int)v).ToArray();
        return elements;
    }

    // Rebar4: element number; As1; As2; As3; As4 (cm²/m). An element listed more than once (several
    // sections) keeps the largest value of each layer.
    private Dictionary<int, double[]> LoadRebar4(string path)
    {
        var rebar = new Dictionary<int, double[]>();
        foreach (double[] r in ReadTableRows(path).Where(r => r.Length >= 5))
        {
            int id = (int)r[0];
            double[] As = { r[1], r[2], r[3], r[4] };
            if (rebar.TryGetValue(id, out double[] old))
                for (int k = 0; k < 4; k++) As[k] = Math.Max(As[k], old[k]);
            rebar[id] = As;
        }
        return rebar;
    }

    private List<RebarRec> BuildRecsFromRebar(Dictionary<int, int[]> elems, Dictionary<int, Vector3> nodes, Dictionary<int, double[]> rebars,
                                              out List<Vector2> elemCenters, out List<int> eids)
    {
        var recs = new List<RebarRec>();
        elemCenters = new List<Vector2>();
        eids = new List<int>();
        int skipped = 0;
        foreach (var pair in rebars.OrderBy(p => p.Key))
        {
            // Rows of elements that are not in the element table, or whose nodes are missing, are
            // skipped and counted.
            if (!elems.TryGetValue(pair.Key, out int[] nodeIds) || nodeIds.Any(n => !nodes.ContainsKey(n)))
            {
                skipped++;
                continue;
            }
            Vector2[] outline = nodeIds.Select(n => new Vector2(nodes[n].x, nodes[n].z)).ToArray();
            var rec = new RebarRec
            {
                ElementId = pair.Key,
                Outline = outline,
                Center = new Vector2(outline.Average(p => p.x), outline.Average(p => p.y)),
                As1 = pair.Value[0], As2 = pair.Value[1], As3 = pair.Value[2], As4 = pair.Value[3]
            };
            recs.Add(rec);
            elemCenters.Add(rec.Center);
            eids.Add(rec.ElementId);
        }
        if (skipped > 0)
            LogWarning("Строк армирования без элемента или узлов: " + skipped);
        lastRecs = recs;
        return recs;
    }

    /// <summary>
    /// Grids over the elements' extent at the given step: cell i, j is centred at GridX[i], GridZ[j]
    /// and takes the largest value of the elements that hold its centre (an element smaller than a
    /// cell still marks the cell of its own centre). Cells outside every element stay NaN.
    /// </summary>
    private void BuildGrids(List<RebarRec> recs, double step,
                            out double[] gridX, out double[] gridZ,
                            out double[,] asxTop, out double[,] asyTop, out double[,] asxBot, out double[,] asyBot)
    {
        float minX = recs.Min(r => r.Outline.Min(p => p.x)), maxX = recs.Max(r => r.Outline.Max(p => p.x));
        float minZ = recs.Min(r => r.Outline.Min(p => p.y)), maxZ = recs.Max(r => r.Outline.Max(p => p.y));
        int nx = Math.Max(1, (int)Math.Ceiling((maxX - minX) / step - 1e-6));
        int nz = Math.Max(1, (int)Math.Ceiling((maxZ - minZ) / step - 1e-6));
        gridX = Enumerable.Range(0, nx).Select(i => minX + (i + 0.5) * step).ToArray();
        gridZ = Enumerable.Range(0, nz).Select(j => minZ + (j + 0.5) * step).ToArray();
        asxTop = NaNGrid(nx, nz); asyTop = NaNGrid(nx, nz); asxBot = NaNGrid(nx, nz); asyBot = NaNGrid(nx, nz);

        foreach (RebarRec r in recs)
        {
            var cells = new List<Vector2Int>();
            for (int i = 0; i < nx; i++)
                for (int j = 0; j < nz; j++)
                    if (IsInsideOutline(new Vector2((float)gridX[i], (float)gridZ[j]), r.Outline)) cells.Add(new Vector2Int(i, j));
            cells.Add(new Vector2Int(Mathf.Clamp((int)((r.Center.x - minX) / step), 0, nx - 1), Mathf.Clamp((int)((r.Center.y - minZ) / step), 0, nz - 1)));
            foreach (Vector2Int c in cells)
            {
                KeepMax(asxBot, c, r.As1); KeepMax(asxTop, c, r.As2);
                KeepMax(asyBot, c, r.As3); KeepMax(asyTop, c, r.As4);
            }
        }
    }

    private static double[,] NaNGrid(int nx, int nz)
    {
        var g = new double[nx, nz];
        for (int i = 0; i < nx; i++) for (int j = 0; j < nz; j++) g[i, j] = double.NaN;
        return g;
    }

    private static void KeepMax(double[,] grid, Vector2Int c, double value)
    {
        if (double.IsNaN(grid[c.x, c.y]) || value > grid[c.x, c.y]) grid[c.x, c.y] = value;
    }

    private static bool IsInsideOutline(Vector2 p, Vector2[] poly)
    {
        bool inside = false;
        for (int i = 0, j = poly.Length - 1; i < poly.Length; j = i++)
            if ((poly[i].y > p.y) != (poly[j].y > p.y) &&
                p.x < (poly[j].x - poly[i].x) * (p.y - poly[i].y) / (poly[j].y - poly[i].y) + poly[i].x)
                inside = !inside;
        return inside;
    }

    // The grid each diagram shows (the order BuildDiagrams draws them in).
    private double[,] GridOfDiagram(GameObject diagram)
    {
        if (diagram == null) return null;
        if (diagram == Diagram1) return GridAsxBot;
        if (diagram == Diagram2) return GridAsxTop;
        if (diagram == Diagram3) return GridAsyBot;
        if (diagram == Diagram4) return GridAsyTop;
        return diagram == Diagram5 ? gridCombined : null;
    }

    // ===================== Display =====================

    private void ClearAll()
    {
        StopAllCoroutines();
        foreach (GameObject d in new[] { Diagram1, Diagram2, Diagram3, Diagram4, Diagram5, As5 })
            ClearMesh(d);
        ClearZones();
        gridCombined = null;
    }

    // The zone layers live under one root: legend1..4 hold the zones of the layers that Diagram1..4
    // show (bottom X, top X, bottom Y, top Y); legend5 goes with the combined Diagram5.
    private void EnsureRebarLayerRoots()
    {
        if (legendRoot == null)
        {
            legendRoot = new GameObject(rebarFieldRootName);
            legendRoot.transform.SetParent(ParentDiagrams != null ? ParentDiagrams.transform : null, false);
        }
        if (legend1 == null) legend1 = LayerRoot(LiraZoneLayer.BottomX.ToString());
        if (legend2 == null) legend2 = LayerRoot(LiraZoneLayer.TopX.ToString());
        if (legend3 == null) legend3 = LayerRoot(LiraZoneLayer.BottomY.ToString());
        if (legend4 == null) legend4 = LayerRoot(LiraZoneLayer.TopY.ToString());
        if (legend5 == null) legend5 = LayerRoot("Combined");
    }

    private GameObject LayerRoot(string name)
    {
        var root = new GameObject(name);
        root.transform.SetParent(legendRoot.transform, false);
        return root;
    }

    private GameObject LayerRootOf(LiraZoneLayer layer)
    {
        switch (layer)
        {
            case LiraZoneLayer.BottomX: return legend1;
            case LiraZoneLayer.TopX: return legend2;
            case LiraZoneLayer.BottomY: return legend3;
            default: return legend4;
        }
    }

    // The boxes of a shown diagram grow up from nothing over half a second.
    private IEnumerator RevealDiagram(GameObject diagram)
    {
        const float duration = 0.5f;
        for (float t = 0f; t < duration && diagram != null; t += Time.deltaTime)
        {
            diagram.transform.localScale = new Vector3(1f, t / duration, 1f);
            yield return null;
        }
        if (diagram != null) ClearDiagramState(diagram);
    }

    private void ClearDiagramState(GameObject diagram)
    {
        diagram.transform.localScale = Vector3.one;
    }

    // Diagram5: the envelope of the four layers, the largest As of each cell.
    private void ShowCombinedDiagram()
    {
        double[][,] grids = { GridAsxBot, GridAsxTop, GridAsyBot, GridAsyTop };
        if (grids.Any(g => g == null)) return;
        gridCombined = NaNGrid(GridAsxBot.GetLength(0), GridAsxBot.GetLength(1));
        for (int i = 0; i < gridCombined.GetLength(0); i++)
            for (int j = 0; j < gridCombined.GetLength(1); j++)
                foreach (double[,] g in grids)
                    if (!double.IsNaN(g[i, j])) KeepMax(gridCombined, new Vector2Int(i, j), g[i, j]);
        BuildDiagramMesh(gridCombined, Diagram5);
    }

    /// <summary>
    /// LegendLabel1..20 give the As range of each of the 20 palette colours of the shown diagram,
    /// LegendLabel1 the lowest; a diagram without values blanks them.
    /// </summary>
    private void UpdateSummaryLabels(GameObject asRoot, GameObject rebarRoot)
    {
        TextMeshProUGUI[] labels = { LegendLabel1, LegendLabel2, LegendLabel3, LegendLabel4, LegendLabel5, LegendLabel6, LegendLabel7, LegendLabel8, LegendLabel9, LegendLabel10,
                                     LegendLabel11, LegendLabel12, LegendLabel13, LegendLabel14, LegendLabel15, LegendLabel16, LegendLabel17, LegendLabel18, LegendLabel19, LegendLabel20 };
        double[,] grid = GridOfDiagram(asRoot);
        List<double> values = grid == null ? new List<double>() : grid.Cast<double>().Where(v => !double.IsNaN(v)).ToList();
        for (int k = 0; k < labels.Length; k++)
        {
            if (labels[k] == null) continue;
            if (values.Count == 0) { labels[k].text = string.Empty; continue; }
            double min = values.Min(), band = (values.Max() - min) / labels.Length;
            labels[k].text = (min + band * k).ToString("F2", CultureInfo.InvariantCulture) + "–" + (min + band * (k + 1)).ToString("F2", CultureInfo.InvariantCulture);
        }
    }

    private void DestroyChildren(Transform parent)
    {
        if (parent == null) return;
        for (int i = parent.childCount - 1; i >= 0; i--)
            DestroyObject(parent.GetChild(i).gameObject);
    }

    // ===================== Singularity columns =====================

    // The columns use the diagram palette: slot i of the mesh is colour i.
    private void UpdateSingularityMaterialsCache()
    {
        EnsureBoxMaterials();
        layerMaterials = boxMaterials;
    }

    // Nothing to show: the result is let go, so the next build starts from a new one.
    private void ReleaseSingularityWindow()
    {
        lastResult = null;
    }

    // The main camera looks straight down on the columns, turned by CameraTopDownYaw, far enough
    // for them to fill the view with CameraFocusPadding around.
    private void FocusCameraToSingularity()
    {
        Camera cam = Camera.main;
        MeshRenderer mr = As5 != null ? As5.GetComponent<MeshRenderer>() : null;
        if (!FocusOnSingularityAfterBuild || cam == null || mr == null) return;
        Bounds b = mr.bounds;
        float size = Mathf.Max(b.size.x, b.size.z) * CameraFocusPadding;
        cam.transform.rotation = Quaternion.Euler(90f, CameraTopDownYaw, 0f);
        cam.transform.position = b.center + Vector3.up * (size * 0.5f / (float)Math.Tan(cam.fieldOfView * 0.5f * Mathf.Deg2Rad));
    }

    // ===================== Log =====================

    private void LogInfo(string message)
    {
        if (debugOutputEnabled) Debug.Log("[Lira] " + message, this);
    }

    private void LogWarning(string message)
    {
        Debug.LogWarning("[Lira] " + message, this);
    }
}
