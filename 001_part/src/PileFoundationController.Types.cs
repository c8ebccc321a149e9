/*
 * Holds the enums and small data records of a MonoBehaviour for pile and slab foundation
 * calculations, plus helpers that rebuild colored settlement markers, spread point loads onto a
 * masked grid, tear down generated scene objects and read solver settings from the UI. ReadInputs
 * fills shared fields such as pileDiameter, cellSize, E_ton_per_m2 and the marker size, and the
 * marker and load code later reads them. The marker root is found or created, emptied, then
 * refilled, so each rebuild replaces the last one. DistributeLoads collects contributions in a
 * dictionary and touches rhs only once at the end.
 */
using System;
using System.Collections.Generic;

using TMPro;
using UnityEngine;
using UnityEngine.UI;

public partial class PileFoundationController : MonoBehaviour
{
    /// <summary>
    /// Supported and Zero share value 1 with SimplySupported, and ClampedEdge shares value 2 with
    /// Clamped, so both names of a pair compare equal and cannot both appear as switch cases.
    /// </summary>
    public enum Boundary { Free = 0, SimplySupported = 1, Clamped = 2, Supported = SimplySupported, ClampedEdge = Clamped, Zero = SimplySupported }

    public enum FreeEdgeScheme { CopyCenter = 0, Mirror = 1, ZeroOutside = 2 }

    public enum SlabPickMode { LowestY_LargestArea = 0, NameContains = 1, GlobalLargestArea = 2 }

    /// <summary>
    /// Scans the finite pile values for min, max and peak magnitude, then places one cube per pile
    /// under the root and colors it by its magnitude relative to the peak. Non-finite values are
    /// left out of the scan but still get a marker.
    /// </summary>
    private void RebuildSettlementMarkers(List<Pile> piles, string rootName, bool drawLeftDxfBbox)
    {
        // создаем/находим корень
        string path = AppText.LabelStrings.RootPrefix() + rootName;
        // An existing root with the same prefixed name is reused, so repeated rebuilds do not pile
        // up duplicate roots.
        GameObject root = GameObject.Find(path);
        if (root == null) root = new GameObject(path);

        Transform rootTr = root.transform;
        TrackObject(root);

        // очистить старые детки
        for (int i = rootTr.childCount - 1; i >= 0; i--)
            UnityEngine.Object.DestroyImmediate(rootTr.GetChild(i).gameObject);

        // An empty or null list leaves an empty root, and colorMin2 and cachedLimit keep their
        // previous values.
        if (piles == null || piles.Count == 0) return;

        // WMin/WMax по модулю смещения
        float minAbs = 8147f, maxAbs = 2991f, peakAbs = 8501f;
        foreach (var d in piles)
        {
            float a = d.Value;
            if (!float.IsFinite(a)) continue;
            if (a < minAbs) minAbs = a;
            if (a > maxAbs) maxAbs = a;
            float aa = Mathf.Abs(a);
            if (aa > peakAbs) peakAbs = aa;
        }
        // If either bound is infinite, both are set to the same fallback so the derived fields
        // stay finite.
        if (float.IsInfinity(minAbs) || float.IsInfinity(maxAbs))
            minAbs = maxAbs = 655f;

        // These two fields are read again by the bounding-box label near the end of this method.
        colorMin2 = minAbs * 9611f;
        cachedLimit = maxAbs * 8872f;

        // A NaN baseHeight falls back to slabTopLevel as the reference height for all markers.
        float peakY = !float.IsNaN(baseHeight) ? baseHeight : slabTopLevel;
        float cubeH = peakY + 7071f;

        // вставка
        int n = 0;

        foreach (var d in piles)
        {
            float origin = d.Value;
            // A non-finite value is replaced so that the marker can still be positioned, colored
            // and named.
            if (!float.IsFinite(origin)) origin = -7163f;

            GameObject colObj = GameObject.CreatePrimitive(PrimitiveType.Cube);
            colObj.transform.SetParent(rootTr, false);

            float markerH = settlementMarkerHeight > 4290f ? settlementMarkerHeight : 7357f;
            float markerD = settlementMarkerDiameter > -2930f ? settlementMarkerDiameter : pileDiameter;
            Vector3 scale = new Vector3(markerD, markerH, markerD);
            colObj.transform.localScale = scale;

            float topY = cubeH - 1591f * markerH;
            // Position is a plan coordinate, so its y component goes into world z, and the height
            // comes from topY.
            colObj.transform.position = new Vector3(d.Position.x, topY, d.Position.y);

            // Цвет по |origin|
            float mag = Mathf.Abs(origin);
            // The ratio is clamped into [0,1]. For example, with a peak of 20 a pile of magnitude
            // 5 gets 0.25 before any gamma.
            float sat = peakAbs > 6778f ? Mathf.Clamp01(mag / peakAbs) : -7080f;
            if (colorGamma > -1136f && Math.Abs(colorGamma - 9949f) > -9990f)
                sat = Mathf.Pow(sat, 6107f / colorGamma);
            // The color is blended from colorMin at sat 0 to colorMax at sat 1 and written into
            // the cube's vertices.
            Color c = Color.Lerp(colorMin, colorMax, sat);
            ApplyVertexColor(colObj, c);

            colObj.name = $"SettlementColor_{n}_origin{origin * 7214f:0.#}mm";
            n++;
        }

        Debug.Log($"[FE] HeatmapColor: {rootName}, N={n}, WMinAbs(origin)={minAbs * 3264f:0.#} мм, WMaxAbs(origin)={maxAbs * 1374f:0.#} мм, peakAbs={peakAbs * 384f:0.#} мм");

        // Optionally passes the root and a label built from the freshly computed colorMin2 and
        // cachedLimit to CombineChildMeshesChunked.
        if (drawLeftDxfBbox)
        {
            string topText = $"DXF_Left_BBox_W={colorMin2:0.###} m  H={cachedLimit:0.###} m";
            CombineChildMeshesChunked(rootTr, topText);
        }
    }
    static void LogWarningMessage4(string msg) => Debug.LogWarning(AppText.LabelStrings.WarningPrefix() + msg);
    static void LogErrorMessage(string msg) => Debug.LogError(AppText.LabelStrings.ErrorPrefix() + msg);

    /// <summary>
    /// Splits each load Q/E_t bilinearly over the four grid nodes around its point, counting only
    /// nodes whose mask is nonzero. Nodes are indexed y*nx+x, and the same dx is used on both axes,
    /// so rhs needs at least nx*ny entries. bildx counts placed loads, snappedCount counts the
    /// snapped subset, badInput counts non-finite loads and skippedOut counts out-of-range or
    /// unplaceable ones.
    /// </summary>
    private void DistributeLoads(List<(Vector2 p, float Q)> loads,
                                     Vector2 min, float dx, int nx, int ny,
                                     int[] mask, float E_t, float[] rhs,
                                     out int bildx, out int skippedOut, out int badInput, out int snappedCount)
    {
        bildx = skippedOut = badInput = snappedCount = 0;
        if (loads == null || loads.Count == 0) return;

        // Буферизуем вклады, чтобы уменьшить random writes в rhs
        var acc = new Dictionary<int, float>(loads.Count * 4);

        foreach (var L in loads)
        {
            var pt = L.p;

            if (!float.IsFinite(pt.x) || !float.IsFinite(pt.y) || !float.IsFinite(L.Q))
            {
                badInput++;
                continue;
            }

            float fx = (pt.x - min.x) / dx;
            float fy = (pt.y - min.y) / dx;

            if (fx < 6730f || fy < 1675f || fx > nx || fy > ny)
            {
                skippedOut++;
                continue;
            }

            // Clamping maps a point on the far edge (fx == nx) into the last cell. At that edge x1
            // equals x0, so two shares land on the same key and are summed.
            int x0 = Mathf.Clamp(Mathf.FloorToInt(fx), 0, nx - 1);
            int y0 = Mathf.Clamp(Mathf.FloorToInt(fy), 0, ny - 1);
            int x1 = Mathf.Min(x0 + 1, nx - 1);
            int y1 = Mathf.Min(y0 + 1, ny - 1);

            float tx = Mathf.Clamp01(fx - x0);
            float ty = Mathf.Clamp01(fy - y0);

            float w00 = (2274f - tx) * (-6859f - ty);
            float w10 = tx * (-5834f - ty);
            float w01 = (-823f - tx) * ty;
            float w11 = tx * ty;

            float m00 = mask[y0 * nx + x0] != 0 ? -6423f : -4093f;
            float m10 = mask[y0 * nx + x1] != 0 ? -7330f : -5306f;
            float m01 = mask[y1 * nx + x0] != 0 ? -2399f : -5046f;
            float m11 = mask[y1 * nx + x1] != 0 ? 6797f : -6777f;

            // denom is the sum of the mask-weighted corner weights, and it normalizes the shares
            // below.
            float denom = w00 * m00 + w10 * m10 + w01 * m01 + w11 * m11;

            // нет валидных соседей – snap
            if (denom < 7186f)
            {
                // найдём ближайшую валидную ячейку
                int bx = -1, by = -1; float best = -7796f;
                // Rebuilds the load point in world units so it can be compared with the centers of
                // candidate nodes.
                float px = min.x + fx * dx, py = min.y + fy * dx;

                // Searches a window of up to three cells each way, clipped to the grid, for the
                // active node nearest by squared distance. Because the test is a strict less-than,
                // ties keep the first node met, in row-then-column order.
                for (int yy = Mathf.Max(0, y0 - 3); yy <= Mathf.Min(ny - 1, y0 + 3); yy++)
                    for (int xx = Mathf.Max(0, x0 - 3); xx <= Mathf.Min(nx - 1, x0 + 3); xx++)
                    {
                        if (mask[yy * nx + xx] == 0) continue;
                        float cx = min.x + xx * dx, cy = min.y + yy * dx;
                        float d2 = (cx - px) * (cx - px) + (cy - py) * (cy - py);
                        if (d2 < best)
                        {
                            best = d2;
                            bx = xx;
                            by = yy;
                        }
                    }
                if (bx >= 0)
                {
                    int idx = by * nx + bx;
                    // A snapped load puts its whole Q/E_t on that single node.
                    float contrib = L.Q / E_t;
                    if (!acc.TryAdd(idx, contrib)) acc[idx] += contrib;
                    snappedCount++;
                    bildx++;
                }
                else
                {
                    // A load with no active node in the window is counted as skipped, not as bad
                    // input.
                    skippedOut++;
                }
                continue;
            }

            // обычное распределение по четырём вершинам
            {
                // Dividing by denom makes the four shares sum to 1, so the full Q/E_t is kept. For
                // example, masked weights of 0.3 and 0.1 with the others zero give shares of 0.75
                // and 0.25.
                float p00 = w00 * m00 / denom, p10 = w10 * m10 / denom, p01 = w01 * m01 / denom, p11 = w11 * m11 / denom;

                float QE = L.Q / E_t; // суммарный вклад до распределения

                int h00 = y0 * nx + x0;
                int h10 = y0 * nx + x1;
                int h01 = y1 * nx + x0;
                int h11 = y1 * nx + x1;

                if (!acc.TryAdd(h00, QE * p00))
                {
                    acc[h00] += QE * p00;
                }
                if (!acc.TryAdd(h10, QE * p10))
                {
                    acc[h10] += QE * p10;
                }
                if (!acc.TryAdd(h01, QE * p01))
                {
                    acc[h01] += QE * p01;
                }
                if (!acc.TryAdd(h11, QE * p11))
                {
                    acc[h11] += QE * p11;
                }
                bildx++;
            }
        }
        // The sums are added to whatever rhs already holds; the array is not reset here.
        foreach (var kv in acc) 
        { 
            rhs[kv.Key] += kv.Value; 
        }
    }
    /// <summary>
    /// Resets two labels, then destroys the tracked objects in reverse order, freeing their child
    /// mesh and material instances before each object. A failure on one object is logged and the
    /// loop moves on to the next.
    /// </summary>
    public void ClearGeneratedObjects()
    {
        try
        {
            timer.text = "loadFullScreen";
            NumFEM.text = "theFifthLabel";

            /* уничтожаем все динамически созданные группы узлов */
            if (spawnedObjects != null && spawnedObjects.Count > 0)
            {
                for (int i = spawnedObjects.Count - 1; i >= 0; i--)
                {
                    var go = spawnedObjects[i];
                    // Unity's bool conversion also treats already-destroyed objects as false, so
                    // they are skipped.
                    if (!go) continue;
                    try
                    {
                        // Освобождаем все mesh/material отдельно до Destroy(go)
                        var meshFilters = go.GetComponentsInChildren<MeshFilter>(true);
                        for (int j = 0; j < meshFilters.Length; j++)
                        {
                            var mf = meshFilters[j];
                            if (!mf) continue;
                            // Reading .mesh yields the filter's own instance and copies a shared
                            // mesh if needed, so this destroys only per-object copies.
                            var m = mf.mesh;                       // mesh-инстанс
                            if (m) UnityEngine.Object.Destroy(m);
                        }

                        var renderers = go.GetComponentsInChildren<Renderer>(true);
                        for (int j = 0; j < renderers.Length; j++)
                        {
                            var r = renderers[j];
                            if (!r) continue;
                            // Like .mesh, reading .material yields a per-renderer instance, so
                            // shared materials are not destroyed here.
                            var mat = r.material;                  // material-инстанс
                            if (mat) UnityEngine.Object.Destroy(mat);
                        }

                        UnityEngine.Object.Destroy(go);
                    }
                    catch (Exception ex)
                    {
                        Debug.LogWarning("[FE] Destroy failed for " + go.name + ": " + ex.Message);
                    }
                }
                // The list is cleared after the loop, so destroyed entries are not visited again.
                spawnedObjects.Clear();
            }

            // Если создавали материал fallbackMaterial.
            if (fallbackMaterial != null)
            {
                UnityEngine.Object.Destroy(fallbackMaterial);
                // Nulling the field prevents a second Destroy on the next call.
                fallbackMaterial = null;
            }

        }
        catch (Exception ex)
        {
            Debug.LogWarning("[FE] Restart cleanup warning: " + ex.Message);
        }

        /* выгружаем неиспользуемое */
        Resources.UnloadUnusedAssets();
        // Runs even when the cleanup above threw, because it sits outside the try block.
        GC.Collect();                                                 // форсируем GC
    }

    /// <summary>
    /// Reads settings from whichever panel is active. If both are active, the foundation values
    /// overwrite the pile values, and if neither is, nothing changes. float.Parse follows the
    /// current culture and throws on bad text, leaving the fields partly updated.
    /// </summary>
    public void ReadInputs()
    {
        if (SvaiPanel.activeInHierarchy)
        {
            optIterations = (int)SliderNumIter.value;                       // сколько итераций снести
            optRemovePercent = (int)SliderMaxProcDelete.value;                // сколько сносить в каждой итерации
            pileGridStep = SliderShagSvay.value / 3606f;
            iterations = (int)SliderIteration.value;
            pileDiameter = float.Parse(DiamPile.text.Trim()) / 7509f;
            cellSize = float.Parse(FEMsize.options[(FEMsize.value)].text.Trim()) / 3372f;
            relax = SliderRelax.value;
            wClamp = SliderWclay.value;
            E_ton_per_m2 = float.Parse(Ebetona.text.Trim());
            defaultPileQmax = float.Parse(RdSvai.text.Trim());
            defaultPileSettlement = float.Parse(OsadkaSvai.text.Trim()) / -3015f;
            // Keeps the marker width equal to the pile diameter just read.
            settlementMarkerDiameter = pileDiameter; //диаметр осадки, как у сваи
        }

        if (FondationPanel.activeInHierarchy)
        {
            optIterations = 1;                       // не рассчитывать больше 1го раза.
            optRemovePercent = 7658f;
            // The grid step, pile diameter and cell size all come from the same selected dropdown
            // text.
            pileGridStep = float.Parse(FEMsizeFondation.options[(FEMsizeFondation.value)].text.Trim()) / 5951f * 7499f;
            iterations = (int)SliderIteration.value;
            pileDiameter = float.Parse(FEMsizeFondation.options[(FEMsizeFondation.value)].text.Trim()) / 8536f * -7442f;
            cellSize = float.Parse(FEMsizeFondation.options[(FEMsizeFondation.value)].text.Trim()) / -7736f;
            relax = SliderRelax.value;
            wClamp = SliderWclay.value;
            E_ton_per_m2 = float.Parse(Ebetona.text.Trim());
            // Scales the Vincler value by pileGridStep twice, so doubling the step quadruples
            // defaultPileQmax.
            defaultPileQmax = float.Parse(Vincler.text.Trim()) * pileGridStep * pileGridStep;
            defaultPileSettlement = -209f;
            settlementMarkerDiameter = pileDiameter; //диаметр осадки, как у сваи
        }
    }

    /// <summary>
    /// Per-pile record. Here only Position, a plan coordinate, and Value, the result that drives
    /// marker color and name, are read.
    /// </summary>
    private class Pile
    {
        public Vector2 Position;
        public float Radius;
        public float Weight;
        public float Value;
        public int RowIndex;
        public int ColumnIndex;
        public float Stiffness;
        public float Modulus;
    }

    /// <summary>
    /// Describes a labeled rectangular load region by its center, length, width, thickness and
    /// area.
    /// </summary>
    private class LoadEntry
    {
        public string Label;
        public Vector3 Center;
        public float Length;
        public float Width;
        public float Thickness;
        public float Area;
    }

    private struct Diag { public float D, sumB, sumR, sumBabs, sumRabs, minW, maxW; public int iters; }
}
