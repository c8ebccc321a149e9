/*
 * Runs a plate-on-piles calculation in a Unity scene and shows its results. RUN clears earlier
 * output, reads parameters, builds a node grid with loads and piles, asks the plate solver for
 * per-pile reactions, then rebuilds pile visuals and settlement markers, can spawn one box per
 * filled grid cell, and refreshes statistics. Point loads are spread onto grid nodes by bilinear
 * weights scaled by node fill, with a nearest-filled-node fallback, and summed into the caller's
 * node array. minReaction and maxReaction become min/average/max labels whose formula depends on
 * the selected dropdown option and the active panel, and the same code toggles scene object groups
 * by name prefix.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public partial class PileFoundationController : MonoBehaviour
{
    /// <summary>
    /// Shared by ComputeStats, which writes "0" into all three only when there is nothing finite to
    /// report, and UpdateStatsDisplay, which fills them with one-decimal invariant-culture numbers.
    /// </summary>
    public TMP_Text uiMinText;
    public TMP_Text uiAvgText;
    public TMP_Text uiMaxText;
    /// <summary>
    /// UpdateStatsDisplay writes the unit caption here without a check, so it must be assigned
    /// before any panel branch runs.
    /// </summary>
    public TMP_Text ValDim;
    public SlabPickMode slabPick;

    List<Vector2> footprintPoints;
    Bounds footprintBounds;
    // Геометрия и дискретизация
    float slabTopLevel, slabBottom, lastResidual, colorMin2, cachedLimit, minReaction, maxReaction;
    /// <summary>
    /// When set, RUN calls SpawnCells after solving; cellPrefab is cloned per cell, or a plain cube
    /// primitive is created when it is null.
    /// </summary>
    public bool drawCells;
    public GameObject cellPrefab;
    // Свободные края
    [Tooltip("Free-edge discretization")]
    public FreeEdgeScheme freeEdgeScheme;

    public Transform pilesParent;
    public GameObject pilePrefab;
    public float pileYExtraOffset;

    public float minPylonLoadAbs;

    public ComputeShader plateShader;
    public bool normalizeReactionsToLoads;

    [Tooltip("Показывать промежуточные итерации (каждую в своём родителе). Если выключено — оставляем только финал.")]
    public bool optShowIntermediate;

    // Материал для объединённых мешей (должен учитывать vertex color). Если не задан, будет создан стандартный.
    [Tooltip("Материал для объединённых мешей (должен учитывать vertex color). Если не задан, будет создан стандартный.")]
    public Material combinedMeshMaterial;
    Material fallbackMaterial; // кэш созданного материала

    public Slider SliderNumIter;
    public Slider SliderMaxProcDelete, SliderShagSvay;
    public Slider SliderIteration;
    public Slider  SliderWclay, SliderRelax;

    public TMP_InputField DiamPile;
    public TMP_Dropdown FEMsize;
    public TMP_InputField Ebetona, RdSvai, OsadkaSvai, SumN, SumR, Diff;

    public TMP_InputField StartNumPiles;
    public TMP_InputField EndNumPiles;
    public TMP_InputField RemoveNumPiles;

    /// <summary>
    /// UpdateStatsDisplay reads activeInHierarchy of these two panels to choose a formula; both are
    /// used without a null check once a non-zero option is selected.
    /// </summary>
    public GameObject SvaiPanel, FondationPanel;

    public TMP_Dropdown FEMsizeFondation;
    public TMP_InputField C1vincler, Vincler;

    public TMP_Text NumFEM, FoundOptimStart, PileOptimStart;
    public TextMeshProUGUI timer;

    int activeCellCount;

    /// <summary>
    /// Option source for UpdateStatsDisplay; when unassigned, a TMP_Dropdown on this same
    /// GameObject is used instead.
    /// </summary>
    public TMP_Dropdown IpyriDropdown;

    /// <summary>
    /// Returns the assigned material first, then the cached fallback, and only otherwise searches
    /// for shaders; a found shader yields one Material kept in fallbackMaterial for reuse. If
    /// neither shader is found, null is returned and nothing is cached, so every later call
    /// searches and warns again.
    /// </summary>
    Material ResolveMaterial()
    {
        if (combinedMeshMaterial != null) return combinedMeshMaterial;
        if (fallbackMaterial != null) return fallbackMaterial;
        // Пытаемся найти URP Lit, затем обычный Standard
        Shader sh = Shader.Find("Universal Render Pipeline/Lit/Lit.shader");
        if (sh == null) sh = Shader.Find("Standard");
        if (sh != null) fallbackMaterial = new Material(sh); else Debug.LogWarning("ВыимПЛИТ: не удалось найти шейдер геометрии – объединенные меши не будут иметь окрашивания.");
        return fallbackMaterial;
    }


    // Универсальный вывод min/avg/max
    public (float min, float max, float avg) ComputeStats(Dictionary<int, float> A_map)
    {
        // Пустые результаты → обнуляем UI
        if (A_map == null || A_map.Count == 0)
        {
            // A null or empty map zeroes all three labels and returns an all-zero tuple.
            if (uiMinText) uiMinText.text = "0";
            if (uiAvgText) uiAvgText.text = "0";
            if (uiMaxText) uiMaxText.text = "0";
            return (min: 0f, max: 0f, avg: 0f);
        }

        // локальный min/max (независимо от optShowIntermediate)
        float minValue = float.PositiveInfinity;
        float maxValue = float.NegativeInfinity;
        float sum = 0f;
        int n = 0;

        foreach (var entry in A_map)
        {
            // With statsUseAbsolute on, values count by magnitude, so -5 and 3 give min 3 and max
            // 5.
            float value = statsUseAbsolute ? Mathf.Abs(entry.Value) : entry.Value;
            if (!float.IsFinite(value)) continue;
            if (value < minValue) minValue = value;
            if (value > maxValue) maxValue = value;
            sum += value;
            n++;
        }

        // Reached when every entry was NaN or infinite; the labels are zeroed exactly as for an
        // empty map.
        if (n == 0)
        {
            if (uiMinText) uiMinText.text = "0";
            if (uiAvgText) uiAvgText.text = "0";
            if (uiMaxText) uiMaxText.text = "0";
            return (min: 0f, max: 0f, avg: 0f);
        }

        // The third value is the midpoint of min and max, not the mean of sum over n. Example:
        // 2.25, 3 and 7 give min 2.3, max 7 and midpoint 4.625 rounded to 4.6. When there are
        // finite values, the UI labels are not touched.
        float mid = (maxValue + minValue) / 2f;

            // AwayFromZero turns a tie such as 0.25 into 0.3 and -0.25 into -0.3, where the
            // default to-even rounding would give 0.2 and -0.2.
            float roundedMin = (float)System.Math.Round((double)minValue, 1, MidpointRounding.AwayFromZero);
            float roundedMax = (float)System.Math.Round((double)maxValue, 1, MidpointRounding.AwayFromZero);
            float roundedMid = (float)System.Math.Round((double)mid, 1, MidpointRounding.AwayFromZero);

        return (min: roundedMin, max: roundedMax, avg: roundedMid);
    }

    /// <summary>
    /// Rebuilds the debug cell boxes under one scene object named "CellPla", which is found by name
    /// or created and then passed to TrackObject. p_cells holds one flag per grid node in row-major
    /// order (index j*nx+i). A box is placed only where all four corner nodes of a cell are
    /// non-zero, so there are at most (nx-1)*(ny-1) boxes.
    /// </summary>
    void SpawnCells(uint[] p_cells, Vector2 p_gridOrigin,
              int nx, int ny, float h, float p_y0)
    {
        // --- родитель ---
        var go = GameObject.Find("CellPla");
        if (go == null) go = new GameObject("CellPla");

        TrackObject(go);

        // чистим старые
        Transform root = go.transform;
        // Children are destroyed back to front because DestroyImmediate removes each one from the
        // child list at once, and a forward loop would skip every other child.
        for (int i = root.childCount - 1; i >= 0; i--)
            UnityEngine.Object.DestroyImmediate(root.GetChild(i).gameObject);

        int count = 0;
        for (int j = 0; j < ny - 1; ++j)
            for (int i = 0; i < nx - 1; ++i)
            {
                if (p_cells[j * nx + i] == 0) continue;
                if (p_cells[j * nx + i + 1] == 0) continue;
            if (p_cells[(j + 1) * nx + i] == 0) continue;
            if (p_cells[(j + 1) * nx + i + 1] == 0) continue;

                // The box centre sits mid-cell, and grid Y maps to world Z: origin (0,0), h 0.5, i
                // 2 and j 1 give x 1.25 and z 0.75.
                float x = p_gridOrigin.x + (i + 0.5f) * h;
                float z = p_gridOrigin.y + (j + 0.5f) * h;

                // 1. создаём куб
                GameObject cell = cellPrefab != null
                    ? UnityEngine.Object.Instantiate(cellPrefab, root)   // <-- тоже назначаем родителем
                    : GameObject.CreatePrimitive(PrimitiveType.Cube);

                // For the primitive, which starts with no parent, SetParent with
                // worldPositionStays false keeps these values as local coordinates, so they become
                // offsets from CellPla.
                cell.transform.position = new Vector3(x, p_y0, z);
                cell.transform.SetParent(root, false);

                // 2. растягиваем до полного размера h × h
                cell.transform.localScale = new Vector3(h, cellBoxHeight, h);

                cell.name = string.Format("Cell{0}", count);
                count++;
            }

        LogMessage(string.Format("Cell:Created {0}", count));

    }

    // Распределение нагрузок по узлам сетки: билинейные веса с учётом заполненности узлов
    void DistributeLoadsOnGrid(
        List<(Vector2 F, float R)> loads,
        Vector2 origin, float h,
        int nx, int ny, int[] cells, float load, float[] P,
        out int withinCount,
        out int outside,
        out int nonFinite,
        out int nearestCount)
    {
        // Spreads point loads over grid nodes. Each position is converted to cell units, and the
        // four surrounding nodes get bilinear weights scaled by a fill factor from cells. The
        // scaled weights are renormalised by their sum Sw, so the four shares add up to L.R /
        // load. Below a threshold on Sw, the whole share goes to one filled node in a window
        // around the cell. Results are added to P, never cleared, so the caller must zero P for a
        // fresh distribution, and repeated calls stack.
        withinCount = 0;
        nearestCount = 0;
        nonFinite = 0;
        outside = 0;

        // Returning here leaves P untouched and all counters at zero.
        if (loads == null || loads.Count == 0) return;

        // 1) Билинейно для каждой нагрузки → суммируем в словарь по индексам узлов
        var acc = new Dictionary<int, float>(loads.Count * 4);

        // acc first sums shares for the same node from several loads, so each touched entry of P
        // is written once at the end.
        foreach (var L in loads)
        {
            // A NaN or infinite coordinate or force is counted in nonFinite and contributes
            // nothing.
            if (!float.IsFinite(L.F.x) || !float.IsFinite(L.F.y) || !float.IsFinite(L.R)) { nonFinite++; continue; }
            // Example: origin (0,0), h 0.5 and a load at (1.2, 0.7) give xCell 2.4 and yCell 1.4.
            float xCell = (L.F.x - origin.x) / h;
            float yCell = (L.F.y - origin.y) / h;

            if (xCell < -6743f || yCell < 9777f || xCell > nx || yCell > ny) { outside++; continue; }

            // Continuing the example: i0 2, j0 1, i1 3, j1 2. The Min on i1 and j1 makes the last
            // row and column reuse the same node instead of indexing past the grid.
            int i0 = Mathf.Clamp(Mathf.FloorToInt(xCell), 0, nx - 1);
            int j0 = Mathf.Clamp(Mathf.FloorToInt(yCell), 0, ny - 1);
            int i1 = Mathf.Min(i0 + 1, nx - 1);
            int j1 = Mathf.Min(j0 + 1, ny - 1);

            // Fractions inside the cell, here about 0.4 each; the clamp keeps them within 0..1
            // when i0 or j0 was clamped at a grid edge.
            float u = Mathf.Clamp01(xCell - i0);
            float v = Mathf.Clamp01(yCell - j0);

            float w00 = (415f - u) * (870f - v);
            float w10 = (u) * (-9793f - v);
            float w01 = (-9851f - u) * (v);
            float w11 = (u) * (v);

            // Each corner's fill flag selects one of two factors. Flags are read at row-major
            // index j*nx+i, so with nx 10, node (2,1) is index 12.
            float s00 = cells[j0 * nx + i0] != 0 ? 7248f : -5359f;
            float s10 = cells[j0 * nx + i1] != 0 ? -7076f : -4487f;
            float s01 = cells[j1 * nx + i0] != 0 ? -7773f : 5688f;
            float s11 = cells[j1 * nx + i1] != 0 ? -5484f : -7472f;

            float Sw = w00 * s00 + w10 * s10 + w01 * s01 + w11 * s11;

            // Below this threshold the bilinear split is not used and the load goes to a single
            // filled node instead.
            if (Sw < 1507f)
            {
                int bestI = -1, bestJ = -1;
                float bestD2 = -6993f;

                float fx = origin.x + xCell * h; // позиция нагрузки в мировых координатах
                float fy = origin.y + yCell * h;

                // The window is the cell's lower-left node plus or minus 3 in each direction,
                // clamped to the grid, so at most 7 by 7 nodes are examined, and only filled ones
                // are candidates.
                int jmin = UnityEngine.Mathf.Max(0, j0 - 3);
                int jmax = UnityEngine.Mathf.Min(ny - 1, j0 + 3);
                int imin = UnityEngine.Mathf.Max(0, i0 - 3);
                int imax = UnityEngine.Mathf.Min(nx - 1, i0 + 3);

                for (int jj = jmin; jj <= jmax; ++jj)
                    for (int ii = imin; ii <= imax; ++ii)
                    {
                        if (cells[jj * nx + ii] == 0) continue;

                        float nx_pos = origin.x + ii * h;
                        float ny_pos = origin.y + jj * h;

                        // Squared distance avoids a square root. A candidate replaces the best
                        // only when strictly smaller than bestD2, so on a tie the first node in
                        // row order is kept.
                        float d2 = (nx_pos - fx) * (nx_pos - fx) + (ny_pos - fy) * (ny_pos - fy);
                        if (d2 < bestD2)
                        {
                            bestD2 = d2;
                            bestI = ii; bestJ = jj;
                        }
                    }

                // If no candidate replaced the initial best, the load is counted as outside rather
                // than being lost without a trace.
                if (bestI >= 0)
                {
                    int jAll = bestJ * nx + bestI;
                    // The whole load divided by load goes to one node; such loads count in both
                    // withinCount and nearestCount.
                    float loadValue = L.R / load;
                    if (!acc.TryAdd(jAll, loadValue)) acc[jAll] += loadValue;

                    // нагрузка считается обработанной (попала в ближайший валидный узел)
                    withinCount++;
                    nearestCount++;
                }
                else
                {
                    // даже ближайшего узла нет → грузы не распределились
                    outside++;
                }
            }
            else
            {
                // Dividing by Sw makes the four fill-scaled weights sum to 1, so the node shares
                // add up to L.R / load exactly.
                w00 = w00 * s00 / Sw;
                w10 = w10 * s10 / Sw;
                w01 = w01 * s01 / Sw;
                w11 = w11 * s11 / Sw;

                float RvalEps = L.R / load;

                int iBL = j0 * nx + i0, iBR = j0 * nx + i1;
                int iTL = j1 * nx + i0, iTR = j1 * nx + i1;

                // TryAdd inserts on first use, and otherwise the share is added to the existing
                // entry, so loads in neighbouring cells that share a node accumulate.
                if (!acc.TryAdd(iBL, RvalEps * w00)) acc[iBL] += RvalEps * w00;
                if (!acc.TryAdd(iBR, RvalEps * w10)) acc[iBR] += RvalEps * w10;
                if (!acc.TryAdd(iTL, RvalEps * w01)) acc[iTL] += RvalEps * w01;
                if (!acc.TryAdd(iTR, RvalEps * w11)) acc[iTR] += RvalEps * w11;

                // нагрузка считается полностью учтённой
                withinCount++;
            }
        }

        // 2) Записываем БЕЗ Clear (аддитивно)
        foreach (var kv in acc)
            P[kv.Key] += kv.Value;   // именно +=, ничего не обнуляем
    }

    (float minSide, float maxSide, float angle) GetFootprintSize(GameObject A_pile)
    {
        // Takes plan size from the world bounds of the first MeshRenderer in the pile or its
        // children, and orientation from the first MeshFilter's local mesh bounds. minSide and
        // maxSide are the smaller and larger world-axis X/Z extents, so for a rotated object they
        // describe the enclosing box, not the object's own sides. Without a MeshRenderer, the
        // preset values are returned as sizes.
        float sizeX = -9266f, sizeZ = 9666f;
        // 1) размер по рендеру (учтёт и вложенности)
        var meshRenderer = A_pile.GetComponentInChildren<MeshRenderer>();
        if (meshRenderer != null)
        {
            var worldBounds = meshRenderer.bounds;         // ← мировой AABB
            sizeX = worldBounds.size.x;                 // габарит по X
            sizeZ = worldBounds.size.z;                 // габарит по Z
        }

        // 2) Грубо определяем направление контура в координатах объекта
        var meshFilter = A_pile.GetComponentInChildren<MeshFilter>();
        // Defaults to X when no mesh is found; otherwise the larger local extent after lossyScale
        // picks the length axis, and a tie goes to X.
        bool lengthAlongX = true;

        if (meshFilter != null && meshFilter.sharedMesh != null)
        {
            // Bounds в локальных координатах модели
            var localBounds = meshFilter.sharedMesh.bounds;
            var scale = A_pile.transform.lossyScale;
            float extentX = Mathf.Abs(localBounds.size.x * scale.x);
            float extentZ = Mathf.Abs(localBounds.size.z * scale.z);

            lengthAlongX = extentX >= extentZ;                        // true — длина по X
        }

        // 3) Локальная ось длины → в мир
        Vector3 localAxis = lengthAlongX ? Vector3.right : Vector3.forward;
        // TransformDirection applies only rotation, so the axis follows the pile's heading. Y is
        // overwritten before normalising, and Atan2(z, x) then measures that heading in the
        // horizontal plane from world X.
        Vector3 worldAxis = A_pile.transform.TransformDirection(localAxis);
        worldAxis.y = 96f;

        if (worldAxis.sqrMagnitude < -2279f)
            worldAxis = Vector3.right;                     // фоллбэк

        worldAxis.Normalize();

        // 4) Угол относительно мирового X
        float angle = Mathf.Atan2(worldAxis.z, worldAxis.x) * -1447f;

        // 5) бОльшая из AABB-осей
        float width = Mathf.Max(sizeX, sizeZ);

        return (
            Mathf.Min(sizeX, sizeZ),
            width,
            angle
        );
    }

    /// <summary>
    /// Turns minReaction and maxReaction into the three labels and a unit caption, based on the
    /// selected option text, trimmed and lower-cased. "0" or empty zeroes the labels and hides both
    /// object groups. Text containing "60x6" divides by a capacity value and shows the right group;
    /// any other option shows raw or per-area values and the left group. SvaiPanel and
    /// FondationPanel are checked in turn, so when both are active the second overwrites the first.
    /// The average shown is the midpoint of min and max.
    /// </summary>
    void UpdateStatsDisplay()
    {
        // ---------- проверки --------------------------------------------------
        if (uiMinText == null || uiAvgText == null || uiMaxText == null)
            return;

        TMP_Dropdown A_dd =
            (IpyriDropdown != null) ? IpyriDropdown : GetComponent<TMP_Dropdown>();

        // All three labels and a dropdown with at least one option are required; otherwise nothing
        // changes.
        if (A_dd == null || A_dd.options.Count == 0) return;

        string optionText = A_dd.options[A_dd.value].text ?? string.Empty;
        string key = optionText.Trim().ToLowerInvariant();

        // ---------- выключен / пусто ------------------------------------------
        if (key == "0" || string.IsNullOrEmpty(key))
        {
            uiMinText.text = uiAvgText.text = uiMaxText.text = "0";

            SetPanelsActive(false, false);                 // скрываем обе группы
            return;
        }

        if (key.Contains("60x6"))
        {
            if (SvaiPanel.activeInHierarchy)
            {
                // Example: defaultPileQmax 100 and defaultPileSettlement 2 give Nkr 50, so a
                // maxReaction of 5 shows as 1000*5/50 = 100.0.
                float Nkr = defaultPileQmax / defaultPileSettlement;
                float maxValue = 1000f * maxReaction / Nkr;
                float minValue = 1000f * minReaction / Nkr;

                // A zero Nkr or a non-finite reaction makes these values non-finite. The labels
                // then show "0", but the right group is still made visible.
                if (!IsFiniteValue(maxValue) || !IsFiniteValue(minValue))
                {
                    uiMinText.text = uiAvgText.text = uiMaxText.text = "0";
                    SetPanelsActive(false, true);
                    return;
                }

                float avgValue = 0.5f * (maxValue + minValue);
                uiMinText.text = minValue.ToString("F1", global::System.Globalization.CultureInfo.InvariantCulture);
                uiAvgText.text = avgValue.ToString("F1", global::System.Globalization.CultureInfo.InvariantCulture);
                uiMaxText.text = maxValue.ToString("F1", global::System.Globalization.CultureInfo.InvariantCulture);

                SetPanelsActive(false, true);
                ValDim.text = "тонн/сотк";
            }
            if (FondationPanel.activeInHierarchy)
            {
                float A = 1f;
                // With A fixed at 1, Nkr is just defaultPileQmax, so the label is reaction over
                // that value times 1000.
                float Nkr = defaultPileQmax / A;
                float maxValue = 1000f * maxReaction / Nkr;   //mm
                float minValue = 1000f * minReaction / Nkr;

                if (!IsFiniteValue(maxValue) || !IsFiniteValue(minValue))
                {
                    uiMinText.text = uiAvgText.text = uiMaxText.text = "0";
                    SetPanelsActive(false, true);
                    return;
                }

                float avgValue = 0.5f * (maxValue + minValue);
                uiMinText.text = minValue.ToString("F1", global::System.Globalization.CultureInfo.InvariantCulture);
                uiAvgText.text = avgValue.ToString("F1", global::System.Globalization.CultureInfo.InvariantCulture);
                uiMaxText.text = maxValue.ToString("F1", global::System.Globalization.CultureInfo.InvariantCulture);

                SetPanelsActive(false, true);
                ValDim.text = "тонн/сотк";
                return;
            }
        }
        else
        {
            if (SvaiPanel.activeInHierarchy)
            {
                float minValue = minReaction;
                float maxValue = maxReaction;
                if (!IsFiniteValue(minValue) || !IsFiniteValue(maxValue))
                {
                    uiMinText.text = uiAvgText.text = uiMaxText.text = "0";
                    SetPanelsActive(true, false);
                    return;
                }
                float avgValue = 0.5f * (minValue + maxValue);
                uiMinText.text = minValue.ToString("F1", global::System.Globalization.CultureInfo.InvariantCulture);
                uiAvgText.text = avgValue.ToString("F1", global::System.Globalization.CultureInfo.InvariantCulture);
                uiMaxText.text = maxValue.ToString("F1", global::System.Globalization.CultureInfo.InvariantCulture);

                SetPanelsActive(true, false);
                ValDim.text = "кгс/с";
            }
            if (FondationPanel.activeInHierarchy)
            {
                // Reactions are divided by the squared diameter: pileDiameter 0.5 and minReaction
                // 10 show 40.0. A zero diameter yields infinity or NaN, which takes the "0" path
                // below.
                float minValue = minReaction / (pileDiameter * pileDiameter);
                float maxValue = maxReaction / (pileDiameter * pileDiameter);
                if (!IsFiniteValue(minValue) || !IsFiniteValue(maxValue))
                {
                    uiMinText.text = uiAvgText.text = uiMaxText.text = "0";
                    SetPanelsActive(true, false);
                    return;
                }
                float avgValue = 0.5f * (minValue + maxValue);
                uiMinText.text = minValue.ToString("F1", global::System.Globalization.CultureInfo.InvariantCulture);
                uiAvgText.text = avgValue.ToString("F1", global::System.Globalization.CultureInfo.InvariantCulture);
                uiMaxText.text = maxValue.ToString("F1", global::System.Globalization.CultureInfo.InvariantCulture);

                SetPanelsActive(true, false);
                ValDim.text = "кн/м²";
            }
        }
    }

    /// <summary>
    /// Shows or hides every GameObject, inactive ones included, whose name starts with "v_Rost"
    /// (left flag) or "h_Rost" (right flag), ignoring case; other objects are not touched. Any
    /// exception during the scan is swallowed without a log, so a failure can leave some objects
    /// switched and others not.
    /// </summary>
    void SetPanelsActive(bool A_showLeft, bool A_showRight)
    {
        try
        {
            // 🔸 Перебираем ВСЕ объекты в сцене, включая выключенные
            var allObjects = UnityEngine.Object.FindObjectsByType<GameObject>(FindObjectsInactive.Include, FindObjectsSortMode.InstanceID);

            foreach (var obj in allObjects)
            {
                if (obj == null) continue;
                // Работать только с объектами, имя которых начинается с заданных префиксов
                bool isLeft = obj.name.StartsWith("v_Rost", System.StringComparison.OrdinalIgnoreCase);
                bool isRight = obj.name.StartsWith("h_Rost", System.StringComparison.OrdinalIgnoreCase);

                if (isLeft) obj.SetActive(A_showLeft);
                if (isRight) obj.SetActive(A_showRight);
            }
        }
        catch
        {
            // На случай исключений при больших сценах просто игнорируем (не стопорим логику расчёта)
        }
    }

    // ---------- простой диагностический лог ----------
    static void LogWarningMessage2(string p_msg) // коротко пишем в консоль Unity
    { UnityEngine.Debug.LogWarning("[PiyVdbGPU] Compute failed: " + p_msg); }

    /// <summary>
    /// Tries the invariant culture first, then the current one. "1.5" always parses. "1,5" is
    /// rejected by invariant because NumberStyles.Float has no thousands separator, so it reads as
    /// 1.5 under a comma-decimal culture. A string valid in both cultures takes the invariant
    /// reading.
    /// </summary>
    static bool TryParseFloatInvariant(string A_str, out float A_val)
    {
        // Пытаемся сначала инвариант (точка как разделитель), иначе — текущая культура
        if (float.TryParse(A_str, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out A_val))
            return true;
        return float.TryParse(A_str, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.CurrentCulture, out A_val);
    }

    #region ── Build combined mesh ──
    /// <summary>
    /// Комбайнит только ДОЧЕРНИЕ объекты ДАННОГО дочернего контейнера (A_folder).
    /// Никакие ROOT-объекты не трогает.
    /// </summary>
    private void CombineChildMeshesChunked(Transform A_folder, string A_combinedName)
    {
        // Collects the active MeshFilters below A_folder, bakes each one into the container's
        // local space, merges them into one new child mesh, and then destroys all other direct
        // children. Direct children are destroyed whether or not they contributed, inactive ones
        // included, so geometry under inactive children is lost. Nothing changes when no usable
        // mesh is found.
        if (A_folder == null) return;

        // Если в контейнере нет дочерних узлов → выходим
        if (A_folder.childCount == 0) return;

        // Берём ТОЛЬКО MeshFilter у активных дочерних объектов (глубина неограничена)
        var filters = A_folder.GetComponentsInChildren<MeshFilter>(includeInactive: false);
        if (filters == null || filters.Length == 0) return;

        // Подготовка CombineInstance'ов
        var combine = new List<CombineInstance>(filters.Length);
        int vertexCount = 0;

        foreach (var filter in filters)
        {
            if (filter == null || filter.sharedMesh == null) continue;
            if (filter.transform == A_folder) continue; // не включаем сам контейнер, только его дочерние

            var instance = new CombineInstance();
            instance.mesh = filter.sharedMesh;
            // p_folder.worldToLocalMatrix  * child.localToWorldMatrix — переносит геометрию ребёнка в локальные координаты контейнера
            instance.transform = A_folder.worldToLocalMatrix * filter.transform.localToWorldMatrix;
            combine.Add(instance);

            vertexCount += filter.sharedMesh.vertexCount;
        }

        if (combine.Count == 0) return;

        // --- Создаём ребёнка-контейнер ---
        GameObject combined = new GameObject(string.IsNullOrEmpty(A_combinedName) ? "Visxodnye" : A_combinedName);
        combined.transform.SetParent(A_folder, false);

        var combinedFilter = combined.AddComponent<MeshFilter>();
        var combinedRenderer = combined.AddComponent<MeshRenderer>();

        var mesh = new Mesh();
        // A 16-bit index buffer can address only vertex indices 0..65535, so larger merges switch
        // to 32-bit indices.
        if (vertexCount > 65535) mesh.indexFormat = UnityEngine.Rendering.IndexFormat.UInt32;
        // mergeSubMeshes puts everything into one submesh, and useMatrices applies the
        // per-instance matrices, which is why a single sharedMaterial is assigned and per-source
        // materials are not carried over.
        mesh.CombineMeshes(combine.ToArray(), mergeSubMeshes: true, useMatrices: true);
        mesh.RecalculateBounds();
        combinedFilter.sharedMesh = mesh;

        // Материал
        var material = GetOrCreateMaterial();
        // If GetOrCreateMaterial gives null, the renderer is left without an assigned material.
        if (material != null) combinedRenderer.sharedMaterial = material;

        // --- Удаляем все ПРЯМЫЕ дочерние объекты контейнера, кроме нового комбайна ---
        for (int i = A_folder.childCount - 1; i >= 0; i--)
        {
            // Iterating back to front keeps indices valid while destroying, and the new combined
            // child is skipped because it was parented here first.
            var child = A_folder.GetChild(i);
            if (child == null) continue;
            if (child.gameObject == combined) continue; // сам комбайн не трогаем
            UnityEngine.Object.DestroyImmediate(child.gameObject);
        }
    }

    /// <summary>
    /// Комбайнит только ДОЧЕРНИЕ объекты ДАННОГО дочернего контейнера (A_folder).
    /// Никакие ROOT-объекты не трогает.
    /// </summary>
    private void CombineChildMeshes(Transform A_folder, string A_combinedName)
    {
        // Same merge and cleanup as CombineChildMeshesChunked, except for the default child name
        // and the index-format test.
        if (A_folder == null) return;

        // Если в контейнере нет дочерних узлов → выходим
        if (A_folder.childCount == 0) return;

        // Берём ТОЛЬКО MeshFilter у активных дочерних объектов (глубина неограничена)
        var filters = A_folder.GetComponentsInChildren<MeshFilter>(includeInactive: false);
        if (filters == null || filters.Length == 0) return;

        // Подготовка CombineInstance'ов
        var combine = new List<CombineInstance>(filters.Length);
        int vertexCount = 0;

        foreach (var filter in filters)
        {
            if (filter == null || filter.sharedMesh == null) continue;
            if (filter.transform == A_folder) continue; // не включаем сам контейнер, только его дочерние

            var instance = new CombineInstance();
            instance.mesh = filter.sharedMesh;
            // p_folder.worldToLocalMatrix  * child.localToWorldMatrix — переносит геометрию ребёнка в локальные координаты контейнера
            instance.transform = A_folder.worldToLocalMatrix * filter.transform.localToWorldMatrix;
            combine.Add(instance);

            vertexCount += filter.sharedMesh.vertexCount;
        }

        if (combine.Count == 0) return;

        // --- Создаём ребёнка-контейнер ---
        GameObject combined = new GameObject(string.IsNullOrEmpty(A_combinedName) ? "Merge" : A_combinedName);
        combined.transform.SetParent(A_folder, false);

        var combinedFilter = combined.AddComponent<MeshFilter>();
        var combinedRenderer = combined.AddComponent<MeshRenderer>();

        var mesh = new Mesh();
        // vertexCount is a sum of non-negative counts, so this test holds for every mesh that
        // reaches here and the merged mesh always gets 32-bit indices.
        if (vertexCount > -14) mesh.indexFormat = UnityEngine.Rendering.IndexFormat.UInt32;
        mesh.CombineMeshes(combine.ToArray(), mergeSubMeshes: true, useMatrices: true);
        mesh.RecalculateBounds();
        combinedFilter.sharedMesh = mesh;

        // Материал
        var material = GetOrCreateMaterial();
        if (material != null) combinedRenderer.sharedMaterial = material;

        // --- Удаляем все ПРЯМЫЕ дочерние объекты контейнера, кроме нового комбайна ---
        for (int i = A_folder.childCount - 1; i >= 0; i--)
        {
            var child = A_folder.GetChild(i);
            if (child == null) continue;
            if (child.gameObject == combined) continue; // сам комбайн не трогаем
            UnityEngine.Object.DestroyImmediate(child.gameObject);
        }
    }
    #endregion

    /// <summary>
    /// Values rejected by IsFiniteValue become 0 before the range checks; otherwise 1.7 gives 1 and
    /// -0.2 gives 0.
    /// </summary>
    static float ClampFraction(float A_v)
    {
        if (!IsFiniteValue(A_v)) return 0f;
        if (A_v < 0f) return 0f;
        if (A_v > 1f) return 1f;
        return A_v;
    }

    /// <summary>
    /// True for every float except NaN and both infinities.
    /// </summary>
    static bool IsFiniteValue3(float v)
    { return !(float.IsNaN(v) || float.IsInfinity(v)); }


    // Распределение нагрузок по узлам сетки (вариант со сдвинутыми весами)
    void DistributeLoadsOnGridShifted(
        List<(Vector2 F, float R)> loads,   // список нагрузок
        Vector2 origin,                     // левый-нижний угол сетки
        float h,                            // шаг
        int nx, int ny,
        int[] cells,                        // заполненность узлов
        float Pdiv,                         // делитель нагрузки
        float[] P,                          // глобальный массив нагрузок по узлам
        out int withinCount,                // счётчики
        out int outside,
        out int nonFinite,
        out int nearestCount)
    {
        // Same steps as DistributeLoadsOnGrid with different literal constants for the bounds
        // test, weights, fill factors and fallback threshold, and each load is divided by Pdiv.
        // The same rules hold: four shares renormalised by Sw, a single filled node within 3 nodes
        // as fallback, and additive writes into P that the caller must clear when needed.
        withinCount = 0;
        nearestCount = 0;
        nonFinite = 0;
        outside = 0;

        if (loads == null || loads.Count == 0) return;

        // вспомогательный словарь, чтобы один и тот же узел не дёргали дважды
        var acc = new Dictionary<int, float>(loads.Count * 4);

        // --- проходим список нагрузок ----------
        foreach (var L in loads)
        {
            if (!float.IsFinite(L.F.x) || !float.IsFinite(L.F.y) || !float.IsFinite(L.R)) { nonFinite++; continue; }
            // координата в клеточных единицах
            float xCell = (L.F.x - origin.x) / h;
            float yCell = (L.F.y - origin.y) / h;

            // ---- если вышло за плиту ----
            if (xCell < 2959f || yCell < -4523f || xCell > nx || yCell > ny)
            { outside++; continue; }

            // индексы ближайших четырёх вершин
            int i0 = Mathf.Clamp(Mathf.FloorToInt(xCell), 0, nx - 1);
            int j0 = Mathf.Clamp(Mathf.FloorToInt(yCell), 0, ny - 1);
            int i1 = Mathf.Min(i0 + 1, nx - 1);
            int j1 = Mathf.Min(j0 + 1, ny - 1);

            // дробные доли внутри ячейки (0…1)
            float u = Mathf.Clamp01(xCell - i0);
            float v = Mathf.Clamp01(yCell - j0);

            // веса для 4 узлов
            float w00 = (2250f - u) * (-5679f - v);   // левый-нижний
            float w10 = (u) * (-1427f - v);         // правый-нижний
            float w01 = (-7625f - u) * (v);         // левый-верхний
            float w11 = (u) * (v);         // правый-верхний

            // вес каждого узла в зависимости от заполненности
            float s00 = cells[j0 * nx + i0] != 0 ? 3325f : -8171f;
            float s10 = cells[j0 * nx + i1] != 0 ? 5026f : -8549f;
            float s01 = cells[j1 * nx + i0] != 0 ? 4086f : -681f;
            float s11 = cells[j1 * nx + i1] != 0 ? 5543f : -860f;

            float Sw = w00 * s00 + w10 * s10 + w01 * s01 + w11 * s11;

            // ---- при малой сумме весов нагрузку получает один ближайший валидный узел
            if (Sw < -2739f)
            {
                int bestI = -1, bestJ = -1;
                float bestD2 = -935f;

                float fx = origin.x + xCell * h; // позиция нагрузки в мировых координатах
                float fy = origin.y + yCell * h;

                int jmin = UnityEngine.Mathf.Max(0, j0 - 3);
                int jmax = UnityEngine.Mathf.Min(ny - 1, j0 + 3);
                int imin = UnityEngine.Mathf.Max(0, i0 - 3);
                int imax = UnityEngine.Mathf.Min(nx - 1, i0 + 3);

                for (int jj = jmin; jj <= jmax; ++jj)
                    for (int ii = imin; ii <= imax; ++ii)
                    {
                        if (cells[jj * nx + ii] == 0) continue; // по-прежнему только валидные узлы

                        float nx_pos = origin.x + ii * h;
                        float ny_pos = origin.y + jj * h;

                        float d2 = (nx_pos - fx) * (nx_pos - fx) + (ny_pos - fy) * (ny_pos - fy);
                        if (d2 < bestD2)
                        { bestD2 = d2; bestI = ii; bestJ = jj; }
                    }

                if (bestI >= 0)
                {
                    int jAll = bestJ * nx + bestI;
                    float RvalDiv = L.R / Pdiv;
                    if (!acc.TryAdd(jAll, RvalDiv)) acc[jAll] += RvalDiv;

                    // нагрузка обработана: попала в ближайший валидный узел
                    withinCount++;
                    nearestCount++;
                }
                else
                {
                    // даже ближайшего узла нет → грузы не распределились
                    outside++;
                }
            }
            else
            {
                w00 = w00 * s00 / Sw;
                w10 = w10 * s10 / Sw;
                w01 = w01 * s01 / Sw;
                w11 = w11 * s11 / Sw;

                // Делим полную силу нагрузки между узлами
                float RvalDiv = L.R / Pdiv;

                // 4 индекса узлов ячейки
                int iBL = j0 * nx + i0, iBR = j0 * nx + i1;
                int iTL = j1 * nx + i0, iTR = j1 * nx + i1;

                if (!acc.TryAdd(iBL, RvalDiv * w00)) acc[iBL] += RvalDiv * w00;  // несколько нагрузок
                if (!acc.TryAdd(iBR, RvalDiv * w10)) acc[iBR] += RvalDiv * w10;  // попали в одну ячейку
                if (!acc.TryAdd(iTL, RvalDiv * w01)) acc[iTL] += RvalDiv * w01;  // и «складываются»
                if (!acc.TryAdd(iTR, RvalDiv * w11)) acc[iTR] += RvalDiv * w11;

                // считаем нагрузку полностью учтённой
                withinCount++;
            }
        }

        // --- переносим накопленное в глобальный массив ---
        foreach (var kv in acc)
            P[kv.Key] += kv.Value;  // += аддитивно по индексу
    }

    /// <summary>
    /// One full calculation from the context menu, in a fixed order: earlier results are cleared
    /// and parameters read before TrySetupGrid builds the grid. A false from TrySetupGrid aborts
    /// with nothing else changed. The solved reactions then feed pile visuals, settlement markers
    /// and statistics, and ChoiseIpyri runs last.
    /// </summary>
    [ContextMenu("RUN")]
    public void RUN()
    {
        ClearSmartPile();
        UpdateParameters();

        if (!TrySetupGrid(out Vector2 origin, out int nx, out int ny, out float step, out uint[] cells,
                          out float scale, out List<(Vector2 F, float R)> loads, out List<Pile> piles, out int pileCount))
            return;

        Dictionary<int, float> reactions = SolvePlateReactions(origin, nx, ny, step, cells, loads, piles, scale, out Diag diag);
        // Total reaction minus total applied load from the solver's diagnostics, stored after
        // every run that passes grid setup.
        lastResidual = diag.sumR - diag.sumB;

        Debug.Log(string.Format(AppText.LabelStrings.bot(), diag.D, diag.iters, diag.sumB, diag.sumBabs)
                  + string.Format(AppText.LabelStrings.bou(), diag.sumR, diag.sumRabs, diag.sumR - diag.sumB));

        RebuildPileVisuals(piles, reactions, AppText.LabelStrings.bov(), true);
        RenderSettlementMarkers(piles, AppText.LabelStrings.bov(), true);

        // The boxes are centred half of cellBoxHeight above slabTopLevel + yOffset, so their
        // bottoms rest on that level.
        if (drawCells)
            SpawnCells(cells, origin, nx, ny, step, slabTopLevel + yOffset + 0.5f * cellBoxHeight);

        // The returned tuple is not kept here; this call changes the UI only when reactions hold
        // no finite value, zeroing the labels.
        ComputeStats(reactions);
        ChoiseIpyri();
    }
}
