/*
 * BuildZones reads the marking panel once and then handles the four layers in enum order. For each
 * layer it bins cells whose As exceeds the background into rows across the bars, splits each row
 * into runs with one layout, and turns each run into a zone. The zones are then merged, pruned,
 * checked against the size limits, added to rebarZones and drawn. rebarZones, layerBackgrounds,
 * zoneCutLengths and hasZoneResult hold the result of the last build. The export reads that
 * result, but it reads the angle inputs again at export time, so an angle edited after a build
 * shows up only in the exported file.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using UnityEngine;
using TMPro;

// Zone marking: for each layer, the cells whose As exceeds the background get a bar layout from the
// diameter and step lists; runs of equal layouts along the bars become zones, which are merged,
// deduplicated, checked against the size limits, drawn and summed up. The zones are exported as the
// JSON file that the SmartRebar add-in imports.
public partial class LiraTableImporter : MonoBehaviour
{
    /// <summary>
    /// Set back to zero at the start of every layer in BuildZones, so the count restarts for each
    /// layer.
    /// </summary>
    private int zoneIdCounter;
    /// <summary>
    /// Indexed by (int)LiraZoneLayer. Each build overwrites all four entries, and the mass totals
    /// and the JSON export read them.
    /// </summary>
    private readonly LayerBackgroundInfo[] layerBackgrounds = new LayerBackgroundInfo[4];
    /// <summary>
    /// Replaced with the freshly parsed list on every build, and exported as AllowedCutLengthsMm.
    /// </summary>
    private List<int> zoneCutLengths = new List<int>();

    // LIRA's layer numbers: As1 bottom X, As2 top X, As3 bottom Y, As4 top Y.
    private static int ModelLayerIndex(LiraZoneLayer layer)
    {
        switch (layer)
        {
            case LiraZoneLayer.BottomX: return 1;
            case LiraZoneLayer.TopX: return 2;
            case LiraZoneLayer.BottomY: return 3;
            // TopY and any value beyond the first three map to 4. The export also sorts its layers
            // by this number.
            default: return 4;
        }
    }

    /// <summary>
    /// Each grid is indexed [i, j] by the positions in GridX and GridZ. BottomY is reached through
    /// the default branch.
    /// </summary>
    private double[,] GridOfLayer(LiraZoneLayer layer)
    {
        switch (layer)
        {
            case LiraZoneLayer.TopX: return GridAsxTop;
            case LiraZoneLayer.TopY: return GridAsyTop;
            case LiraZoneLayer.BottomX: return GridAsxBot;
            default: return GridAsyBot;
        }
    }

    /// <summary>
    /// For these layers BuildZones swaps the main and perpendicular axes, so runs are scanned
    /// across the rotated X direction.
    /// </summary>
    private static bool IsVertical(LiraZoneLayer layer)
    {
        return layer == LiraZoneLayer.TopY || layer == LiraZoneLayer.BottomY;
    }

    // As of bars of the given diameter at the given step, in cm² per metre of width.
    private static double BarsAsCm2(int diameterMm, int stepMm)
    {
        // The area of one bar in mm² times the bars per metre, divided by 100 to give cm². For
        // example, Ø12 at a 200 mm step: π·144/4 = 113.1 mm² × 5 = 565.5 mm², which is 5.65 cm²/m.
        // A zero or negative step gives 0.
        return stepMm > 0 ? Math.PI * diameterMm * diameterMm / 4.0 * (1000.0 / stepMm) / 100.0 : 0.0;
    }

    private static List<int> ReadIntList(TMP_InputField input)
    {
        var list = new List<int>();
        if (input == null || input.text == null) return list;
        // Entries are split on semicolons, commas, spaces and tabs. Anything that is not a
        // positive integer is dropped, and order and duplicates are kept. For example, "10; 12,x
        // 0" gives [10, 12].
        foreach (string s in input.text.Split(new[] { ';', ',', ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries))
            if (int.TryParse(s.Trim(), out int v) && v > 0) list.Add(v);
        return list;
    }

    private static float ReadFloat(TMP_InputField input)
    {
        if (input == null || string.IsNullOrWhiteSpace(input.text)) return 0f;
        // A decimal comma becomes a point, so "1,5" reads as 1.5. Empty or unparsable text gives
        // 0, which the size limits treat as "no limit".
        return float.TryParse(input.text.Trim().Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out float v) ? v : 0f;
    }

    private static int ReadDropdownNumber(TMP_Dropdown dropdown)
    {
        if (dropdown == null || dropdown.options.Count == 0) return 0;
        // Every digit of the selected option's text is joined into one number, so "Ø12" gives 12.
        // The index is clamped so an out-of-range value still reads an existing option.
        string digits = new string(dropdown.options[Mathf.Clamp(dropdown.value, 0, dropdown.options.Count - 1)].text.Where(char.IsDigit).ToArray());
        return int.TryParse(digits, out int v) ? v : 0;
    }

    private LayerBackgroundInfo ReadBackground(LiraZoneLayer layer)
    {
        LayerBackgroundInfo bg = new LayerBackgroundInfo();
        switch (layer)
        {
            case LiraZoneLayer.TopX: bg.DiameterMm = ReadDropdownNumber(BgTopXDiameterDropdown); bg.StepMm = ReadDropdownNumber(BgTopXStepDropdown); break;
            case LiraZoneLayer.TopY: bg.DiameterMm = ReadDropdownNumber(BgTopYDiameterDropdown); bg.StepMm = ReadDropdownNumber(BgTopYStepDropdown); break;
            case LiraZoneLayer.BottomX: bg.DiameterMm = ReadDropdownNumber(BgBottomXDiameterDropdown); bg.StepMm = ReadDropdownNumber(BgBottomXStepDropdown); break;
            default: bg.DiameterMm = ReadDropdownNumber(BgBottomYDiameterDropdown); bg.StepMm = ReadDropdownNumber(BgBottomYStepDropdown); break;
        }
        // With a zero step the background has 0 As, so every cell with As above zero becomes a
        // zone cell.
        bg.AsCm2 = BarsAsCm2(bg.DiameterMm, bg.StepMm);
        // The label stays empty unless both the diameter and the step are positive.
        bg.ShortLabel = bg.DiameterMm > 0 && bg.StepMm > 0 ? "Ø" + bg.DiameterMm + "/" + bg.StepMm : string.Empty;
        return bg;
    }

    /// <summary>
    /// The cheapest layout of the lists that covers the As the background leaves over: the least
    /// As provided, then the larger step. None covers it: an unresolved plan.
    /// </summary>
    private static ZoneCellPlan PlanCell(double asRequired, List<int> diameters, List<int> steps)
    {
        // The plan starts with an error text, and the loop clears it once some layout covers the
        // requirement. With empty lists the plan comes back unresolved.
        ZoneCellPlan plan = new ZoneCellPlan { Exists = true, AsRequired = asRequired, ErrorShort = "As треб. > As подбора" };
        foreach (int d in diameters)
            foreach (int s in steps)
            {
                double provided = BarsAsCm2(d, s);
                // The 1e-9 tolerance lets a layout that gives exactly the required As count as
                // covering it.
                if (provided + 1e-9 < asRequired) continue;
                // A candidate is kept only if it provides less As than the current best, or the
                // same As with a larger step. Example: 5.0 cm² required, diameters [10, 12], steps
                // [150, 200]. Then 10/150 gives 5.24, 10/200 gives 3.93 and fails, 12/150 gives
                // 7.54, and 12/200 gives 5.65. Ø10/150 wins with a reserve of 0.24.
                if (plan.IsResolved && (provided > plan.AsProvided + 1e-9 || (Math.Abs(provided - plan.AsProvided) <= 1e-9 && s <= plan.StepMm))) continue;
                plan.IsResolved = true; plan.DiameterMm = d; plan.StepMm = s; plan.AsProvided = provided;
                plan.Reserve = provided - asRequired; plan.ErrorShort = string.Empty;
            }
        return plan;
    }

    private void BuildZones()
    {
        // The earlier result is cleared first, so an early return leaves hasZoneResult false and
        // the export refuses to run.
        ClearZones();
        BeginDebugLog();
        // Only the top X grid is tested here. The other three grids are assumed to exist together
        // with it.
        if (GridX == null || GridZ == null || GridAsxTop == null)
        {
            LogWarning("Нет сетки As: зоны не построены.");
            return;
        }
        EnsureRebarLayerRoots();

        List<int> diameters = ReadIntList(ZoneDiametersInput);
        List<int> steps = ReadIntList(ZoneStepsInput);
        zoneCutLengths = ReadIntList(ZoneCutLengthsInput);
        // The panel values are in mm and are turned into metres to match the grid coordinates.
        float mergeGap = ReadFloat(ZoneMergeGapInput) / 1000f;
        float gapLength = ReadFloat(ZoneGapLengthInput) / 1000f;
        float step = (float)StepMeters;

        for (int l = 0; l < 4; l++)
        {
            LiraZoneLayer layer = (LiraZoneLayer)l;
            zoneIdCounter = 0;
            bool vertical = IsVertical(layer);
            LayerBackgroundInfo background = ReadBackground(layer);
            layerBackgrounds[l] = background;
            float angle = ReadFloat(vertical ? RebarYAngleInput : RebarXAngleInput);
            float rad = angle * Mathf.Deg2Rad;
            // along is the unit vector at the entered angle and across is that vector turned 90°.
            // At 0° they are (1,0) and (0,1).
            Vector2 along = new Vector2(Mathf.Cos(rad), Mathf.Sin(rad)), across = new Vector2(-Mathf.Sin(rad), Mathf.Cos(rad));
            Vector2 mainAxis = vertical ? across : along, perpAxis = vertical ? along : across;
            // Each layer index lifts the zones by ZoneLayerOffset, so the four layers are drawn at
            // separate heights.
            float height = BaseElevationMeters + ZoneYOffset + l * ZoneLayerOffset;
            double[,] grid = GridOfLayer(layer);
            // The perpendicular coordinate of the first grid node is the origin for the row keys.
            float p0 = Vector2.Dot(new Vector2((float)GridX[0], (float)GridZ[0]), perpAxis);

            // Cells needing more than the background, in rows across the bars, each row along them.
            var rows = new Dictionary<int, List<(float m, float p, double asT, double asR, ZoneCellPlan plan)>>();
            for (int i = 0; i < GridX.Length; i++)
                for (int j = 0; j < GridZ.Length; j++)
                {
                    double asT = grid[i, j];
                    // NaN cells are skipped, and so are cells whose As is not more than 1e-6 above
                    // the background.
                    if (double.IsNaN(asT) || asT - background.AsCm2 <= 1e-6) continue;
                    Vector2 c = new Vector2((float)GridX[i], (float)GridZ[j]);
                    float m = Vector2.Dot(c, mainAxis), p = Vector2.Dot(c, perpAxis);
                    ZoneCellPlan plan = PlanCell(asT - background.AsCm2, diameters, steps);
                    // The row number is the perpendicular offset in grid steps, rounded. With a
                    // 0.5 m step, an offset of 1.02 m gives 2.04 and lands in row 2. Rounding puts
                    // nodes of a rotated grid into the nearest row.
                    int key = Mathf.RoundToInt((p - p0) / step);
                    if (!rows.ContainsKey(key)) rows[key] = new List<(float, float, double, double, ZoneCellPlan)>();
                    // The stored values are the cell's total As and the excess over the
                    // background, which is the part the zone must carry.
                    rows[key].Add((m, p, asT, asT - background.AsCm2, plan));
                    if (ZoneDebugVerboseCells) LogDebug(layer + " " + c + ": " + DescribeCellPlan(plan));
                }

            // Scan line: a run goes on while the next cell has the same layout and the cells
            // between them that need nothing span no more than the gap length.
            var zones = new List<RebarZoneData>();
            foreach (var row in rows.Values)
            {
                // Cells are ordered along the bars, so only neighbours in that order are compared.
                row.Sort((a, b) => a.m.CompareTo(b.m));
                int start = 0;
                // k runs one past the end so the last run is always flushed as a zone.
                for (int k = 1; k <= row.Count; k++)
                {
                    // A run continues while the spacing is at most 1.5 steps plus the gap length
                    // and the layout matches the run's first cell. With a 0.5 m step and a 0.3 m
                    // gap, up to 1.05 m is allowed. One missing cell (1.0 m) is bridged, two
                    // missing cells (1.5 m) split the run.
                    if (k < row.Count && row[k].m - row[k - 1].m <= step * 1.5f + gapLength && AreCellPlansEqual(row[k].plan, row[start].plan)) continue;
                    var run = row.GetRange(start, k - start);
                    float p = run.Average(c => c.p);
                    // The zone extends half a step beyond the first and last cell centres along
                    // the bars, and half a step either side of the row's mean perpendicular
                    // position.
                    zones.Add(CreateZone(layer, vertical, l, height, background, angle, mainAxis, perpAxis,
                        run[0].m - step * 0.5f, run[run.Count - 1].m + step * 0.5f, p - step * 0.5f, p + step * 0.5f, run.Count,
                        run.Max(c => c.asT), run.Sum(c => c.asT), run.Max(c => c.asR), run.Sum(c => c.asR), run[0].plan, zoneCutLengths));
                    start = k;
                }
            }

            zones = MergeAdjacentZones(zones, vertical, l, height, background, zoneCutLengths, mergeGap);
            zones = RemoveRedundantZones(zones, step * 0.5f);
            LogOverlapDetails(zones, layer);
            foreach (RebarZoneData zone in zones)
            {
                // A zone outside the size limits keeps its layout but is marked as an error.
                if (!IsZoneAcceptable(zone))
                {
                    zone.Status = LiraZoneStatus.Error;
                    zone.ErrorMessageShort = "размер вне пределов";
                    zone.ErrorMessageFull = "Размер зоны " + zone.BaseZoneLengthMm + "x" + zone.BaseZoneWidthMm + " мм (" + zone.CellCount + " яч.) вне заданных пределов";
                    // The label is rebuilt so it carries the error text after the status change.
                    zone.LabelShort = BuildLabelShort(zone);
                }
                // Zones outside the limits are still kept and drawn, only with the error status.
                rebarZones.Add(zone);
                DrawZone(zone, LayerRootOf(layer), diameters);
            }
        }

        CountGridNodes(out int nodeCount, out double area);
        double asTheoretical = rebarZones.Sum(z => z.AsTheoreticalSum);
        double asRequired = rebarZones.Sum(z => z.AsRequiredSum);
        // The As actually placed is the layout's As times the number of cells. Its excess over the
        // required sum is reported as the reserve.
        double asSpacing = rebarZones.Sum(z => z.AsProvided * z.CellCount);
        double mass = CalculateTotalMass() + CalculateBackgroundMass(area, layerBackgrounds);
        UpdateSummary(area, nodeCount, asTheoretical, asRequired, asSpacing, asSpacing - asRequired, mass, rebarZones.Count(z => z.Status != LiraZoneStatus.Ok));
        // This flag is set only after every layer has been built, and it gates the export.
        hasZoneResult = true;
        RefreshSelectedZoneInfo();
    }

    private void ClearZones()
    {
        rebarZones.Clear();
        hasZoneResult = false;
        pendingSelection = null;
        // The children of each legend root that is not null are destroyed, while the roots
        // themselves are kept.
        foreach (GameObject root in new[] { legend1, legend2, legend3, legend4, legend5 })
            if (root != null) DestroyChildren(root.transform);
    }

    // The smallest allowed cut length that holds the bar.
    private static bool TryGetMinimalAllowedCutLength(int lengthMm, List<int> allowedCutLengths, out int cutLengthMm)
    {
        cutLengthMm = 0;
        if (allowedCutLengths == null) return false;
        foreach (int c in allowedCutLengths)
            if (c >= lengthMm && (cutLengthMm == 0 || c < cutLengthMm)) cutLengthMm = c;
        return cutLengthMm > 0;
    }

    // Size limits of the marking panel (mm; empty or 0 sets no limit): least cells, least length and
    // width, largest length and width of the zone's base footprint.
    private bool IsZoneAcceptable(RebarZoneData zone)
    {
        // The limits are read from the panel on every call. Zero minimums let every zone pass.
        float minCells = ReadFloat(ZoneMinCellsInput), minLength = ReadFloat(ZoneMinLengthInput), minWidth = ReadFloat(ZoneMinWidthInput);
        float maxLength = ReadFloat(ZoneMaxLengthInput), maxWidth = ReadFloat(ZoneMaxWidthInput);
        return zone.CellCount >= minCells && zone.BaseZoneLengthMm >= minLength && zone.BaseZoneWidthMm >= minWidth
            && (maxLength <= 0f || zone.BaseZoneLengthMm <= maxLength) && (maxWidth <= 0f || zone.BaseZoneWidthMm <= maxWidth);
    }

    private string BuildLabelShort(RebarZoneData zone)
    {
        // When no layout was found, the label shows only the short error.
        if (zone.SelectedDiameterMm <= 0 || zone.SelectedStepMm <= 0)
            return "! " + zone.ErrorMessageShort;
        string label = "Ø" + zone.SelectedDiameterMm + "/" + zone.SelectedStepMm;
        // The cut length is added when the rule was applied, and "L?" marks a zone for which no
        // cut length fits.
        if (zone.CutLengthRuleApplied) label += " L" + zone.AllowedCutLengthUsedMm;
        if (zone.Status == LiraZoneStatus.CutLengthError) label += " L?";
        else if (zone.Status == LiraZoneStatus.Error) label += " ! " + zone.ErrorMessageShort;
        return label;
    }

    private string BuildZoneInfoText(RebarZoneData zone)
    {
        var sb = new StringBuilder();
        sb.AppendLine("Зона " + zone.Id + " (" + zone.Layer + ", As" + ModelLayerIndex(zone.Layer) + "): " + zone.LabelShort);
        sb.AppendLine("Статус: " + zone.Status + (string.IsNullOrEmpty(zone.ErrorMessageFull) ? string.Empty : " — " + zone.ErrorMessageFull));
        // Invariant culture keeps a point as the decimal sign, whatever the system locale.
        sb.AppendLine(string.Format(CultureInfo.InvariantCulture, "Ячеек: {0}; зона {1}x{2} мм; стержень {3} мм (анкеровка 2x{4}), после раскроя {5} мм",
            zone.CellCount, zone.BaseZoneLengthMm, zone.BaseZoneWidthMm, zone.FullBarLengthBeforeCutMm, zone.AnchorageLengthOneSideMm, zone.FullBarLengthAfterCutMm));
        sb.AppendLine(string.Format(CultureInfo.InvariantCulture, "As теор. max {0:F2}, As треб. max {1:F2}, As факт {2:F2} см²/м, запас x{3:F2}",
            zone.AsTheoreticalMax, zone.AsRequiredMax, zone.AsProvided, zone.ReserveRatio));
        sb.Append("Фон: " + zone.BackgroundLabel + string.Format(CultureInfo.InvariantCulture, " ({0:F2} см²/м)", zone.BackgroundAsCm2));
        return sb.ToString();
    }

    // A clicked zone marker shows its zone in the info text.
    internal void SelectZone(ZoneMarker marker)
    {
        // The marker is kept, and the info text is refreshed from it.
        pendingSelection = marker;
        RefreshSelectedZoneInfo();
    }

    // Plan corners of a zone's visual rectangle (with anchorage), or of its base footprint.
    private static Vector2[] ZoneCorners(RebarZoneData zone, bool visual)
    {
        float m0 = zone.MainMin, m1 = zone.MainMax;
        if (!visual)
        {
            // The base footprint is centred on the visual midpoint and is BaseZoneLengthMm long.
            // For example, 2400 mm gives ±1.2 m around the centre.
            float mc = (m0 + m1) * 0.5f, half = zone.BaseZoneLengthMm / 2000f;
            m0 = mc - half; m1 = mc + half;
        }
        // The corners go round the rectangle in order, so the mesh triangles and the looped
        // outline can use them directly.
        return new[] { zone.MainAxis * m0 + zone.PerpAxis * zone.PerpMin, zone.MainAxis * m0 + zone.PerpAxis * zone.PerpMax,
                       zone.MainAxis * m1 + zone.PerpAxis * zone.PerpMax, zone.MainAxis * m1 + zone.PerpAxis * zone.PerpMin };
    }

    // A zone is drawn as a flat rectangle with its outline and label, coloured by its diameter's
    // place in the list (red: no layout or outside the limits, orange: no cut length fits).
    private void DrawZone(RebarZoneData zone, GameObject root, List<int> diameters)
    {
        Color color;
        Material template;
        bool asIs;
        if (zone.Status == LiraZoneStatus.Error) { color = new Color(1f, 0f, 0f); template = ZoneErrorMaterialTemplate; asIs = UseZoneErrorMaterialTemplateAsIs; }
        else if (zone.Status == LiraZoneStatus.CutLengthError) { color = new Color(1f, 0.5f, 0f); template = ZoneCutLengthProblemMaterialTemplate; asIs = UseZoneCutLengthProblemMaterialTemplateAsIs; }
        else
        {
            // A diameter missing from the list falls back to the first colour.
            int index = Math.Max(0, diameters.IndexOf(zone.SelectedDiameterMm));
            // The list position is spread over palette indices 0 to 19. With four diameters, index
            // 2 gives 2·19/3 = 12 in integer division.
            color = heatPalette[diameters.Count > 1 ? index * 19 / (diameters.Count - 1) : 0];
            template = ZoneMaterialTemplate; asIs = UseZoneMaterialTemplateAsIs;
        }
        color.a = ZoneOpacity;

        float y = zone.Center.y;
        // The corners lie in the X–Z plane at the zone's centre height.
        Vector3[] corners = ZoneCorners(zone, true).Select(c => new Vector3(c.x, y, c.y)).ToArray();
        GameObject go = new GameObject(zone.Id);
        go.transform.SetParent(root.transform, false);
        // Each half of the quad is listed in both windings, so it shows from above and from below.
        Mesh mesh = new Mesh { name = zone.Id, vertices = corners, triangles = new[] { 0, 1, 2, 0, 2, 3, 0, 2, 1, 0, 3, 2 } };
        mesh.RecalculateNormals();
        mesh.RecalculateBounds();
        go.AddComponent<MeshFilter>().sharedMesh = mesh;
        Material material = CreateZoneMaterial(color, template, !asIs);
        go.AddComponent<MeshRenderer>().sharedMaterial = material;
        go.AddComponent<MeshCollider>();

        GameObject outline = new GameObject("Outline");
        outline.transform.SetParent(go.transform, false);
        LineRenderer line = outline.AddComponent<LineRenderer>();
        // The outline uses the fill colour at full opacity.
        line.sharedMaterial = CreateLineMaterial(new Color(color.r, color.g, color.b, 1f));
        line.loop = true;
        line.positionCount = 4;
        line.SetPositions(corners);

        // Labels are drawn when the toggle is on or when no toggle is assigned.
        if (ZoneShowLabelsToggle == null || ZoneShowLabelsToggle.isOn)
        {
            GameObject label = new GameObject("Label");
            label.transform.SetParent(go.transform, false);
            label.transform.position = zone.Center + Vector3.up * ZoneLabelYOffset;
            label.transform.rotation = GetZoneRotation(zone);
            TextMesh text = label.AddComponent<TextMesh>();
            text.text = zone.LabelShort;
            text.characterSize = GetZoneLabelSize() * 0.01f;
            text.anchor = TextAnchor.MiddleCenter;
        }

        ZoneMarker marker = go.AddComponent<ZoneMarker>();
        marker.Data = zone;
        marker.Owner = this;
        marker.ZoneMaterial = material;
        marker.ApplyOpacity();
    }

    // ===================== JSON export =====================

    /// <summary>
    /// Writes the zones as the JSON file that the SmartRebar add-in imports (its RebarZonesDocument):
    /// beside the LIRA rebar table, or, where that fails and the fallback is on, in
    /// persistentDataPath. The path written is kept in LastSavedZonesJsonPath.
    /// </summary>
    public void ExportZonesJson()
    {
        // Nothing is written until a build has finished.
        if (!hasZoneResult)
        {
            AddMessage("Нет зон для экспорта: сначала импорт с разметкой зон.");
            return;
        }
        // The JSON is built once, before any path is tried, so the fallback writes the same text.
        string json = JsonConvert.SerializeObject(BuildZonesDocument(), ZonesJsonPrettyPrint ? Formatting.Indented : Formatting.None);
        string path = null;
        try
        {
            // An empty or invalid RebarPath, or a failed write, ends up in the catch block.
            path = Path.Combine(Path.GetDirectoryName(Path.GetFullPath(RebarPath)), ZonesJsonDefaultFileName);
            File.WriteAllText(path, json);
        }
        catch (Exception ex)
        {
            if (!ZonesJsonFallbackToPersistentDataPath)
            {
                AddMessage("JSON не сохранён: " + ex.Message);
                return;
            }
            path = Path.Combine(Application.persistentDataPath, ZonesJsonDefaultFileName);
            // This second write is outside the try, so a failure here leaves the method with an
            // exception.
            File.WriteAllText(path, json);
        }
        // The path is recorded only after a write succeeded.
        LastSavedZonesJsonPath = path;
        LogInfo("JSON зон сохранён: " + path);
    }

    /// <summary>
    /// Plan points are stored as x and y, and are written out as X and Z.
    /// </summary>
    private static object P2(Vector2 p) { return new { X = p.x, Z = p.y }; }
    private static object P3(Vector2 p, float y) { return new { X = p.x, Y = y, Z = p.y }; }

    private static object Bounds2(IEnumerable<Vector2> points)
    {
        // Width is measured along X and length along Z. The point set must not be empty, because
        // Min and Max throw on an empty sequence.
        float minX = points.Min(p => p.x), maxX = points.Max(p => p.x), minZ = points.Min(p => p.y), maxZ = points.Max(p => p.y);
        return new { MinX = minX, MaxX = maxX, MinZ = minZ, MaxZ = maxZ, WidthMeters = maxX - minX, LengthMeters = maxZ - minZ };
    }

    private static float SignedArea(List<Vector2> loop)
    {
        float a = 0f;
        // Shoelace sum, which is positive for counter-clockwise loops in the x–y plane. The unit
        // square (0,0),(1,0),(1,1),(0,1) gives +1.
        for (int i = 0, j = loop.Count - 1; i < loop.Count; j = i++) a += loop[j].x * loop[i].y - loop[i].x * loop[j].y;
        return a * 0.5f;
    }

    private object Contour(RebarZoneData zone, bool visual)
    {
        Vector2[] c = ZoneCorners(zone, visual);
        float length = visual ? zone.VisualLengthMeters : zone.BaseZoneLengthMm / 1000f;
        float mc = (zone.MainMin + zone.MainMax) * 0.5f;
        return new
        {
            MainMin = visual ? zone.MainMin : mc - length * 0.5f, MainMax = visual ? zone.MainMax : mc + length * 0.5f,
            zone.PerpMin, zone.PerpMax, LengthMeters = length, zone.WidthMeters,
            CornersXZ = c.Select(P2).ToArray(), CornersXYZ = c.Select(p => P3(p, zone.Center.y)).ToArray()
        };
    }

    private object Loop(List<Vector2> loop, bool outer)
    {
        float perimeter = 0f;
        // j starts at the last point, so the closing edge is counted too.
        for (int i = 0, j = loop.Count - 1; i < loop.Count; j = i++) perimeter += Vector2.Distance(loop[i], loop[j]);
        float signed = SignedArea(loop);
        return new
        {
            IsOuter = outer, SignedAreaMeters2 = signed, AreaMeters2 = Math.Abs(signed), PerimeterMeters = perimeter,
            PointsXZ = loop.Select(P2).ToArray(), PointsXYZ = loop.Select(p => P3(p, BaseElevationMeters)).ToArray()
        };
    }

    /// <summary>
    /// The slab's outline and holes from the imported plates: edges that only one element has lie
    /// on them. The largest loop is the outline (turned counter-clockwise), the others are holes
    /// (clockwise).
    /// </summary>
    private List<List<Vector2>> BuildSlabLoops()
    {
        // Points are rounded to millimetres, so vertices that plates share still match despite
        // float noise.
        Func<Vector2, (int, int)> key = p => (Mathf.RoundToInt(p.x * 1000f), Mathf.RoundToInt(p.y * 1000f));
        var edges = new Dictionary<((int, int), (int, int)), int>();
        var points = new Dictionary<(int, int), Vector2>();
        foreach (RebarRec r in lastRecs)
            for (int i = 0; i < r.Outline.Length; i++)
            {
                var a = key(r.Outline[i]); var b = key(r.Outline[(i + 1) % r.Outline.Length]);
                // Each key keeps the last exact coordinate seen for it.
                points[a] = r.Outline[i];
                // The edge endpoints are put in a fixed order, so the same edge coming from two
                // plates hits one key.
                var e = a.CompareTo(b) < 0 ? (a, b) : (b, a);
                edges[e] = edges.TryGetValue(e, out int n) ? n + 1 : 1;
            }
        // An edge seen once belongs to the boundary. An edge shared by two plates has a count of 2
        // and is dropped.
        var free = edges.Where(e => e.Value == 1).Select(e => e.Key).ToList();
        var loops = new List<List<Vector2>>();
        while (free.Count > 0)
        {
            var loop = new List<(int, int)> { free[0].Item1 };
            var at = free[0].Item2;
            free.RemoveAt(0);
            // The walk follows any free edge that touches the current end, until it is back at the
            // start. If no edge continues, the open chain is still kept as a loop.
            while (at != loop[0])
            {
                loop.Add(at);
                int next = free.FindIndex(e => e.Item1 == at || e.Item2 == at);
                if (next < 0) break;
                at = free[next].Item1 == at ? free[next].Item2 : free[next].Item1;
                free.RemoveAt(next);
            }
            loops.Add(loop.Select(k => points[k]).ToList());
        }
        // The loop with the largest absolute area is taken as the outline.
        loops = loops.OrderByDescending(l => Math.Abs(SignedArea(l))).ToList();
        for (int i = 0; i < loops.Count; i++)
            if ((SignedArea(loops[i]) > 0f) != (i == 0)) loops[i].Reverse();
        return loops;
    }

    private object BuildZonesDocument()
    {
        CountGridNodes(out int cells, out double area);
        double zonesKg = CalculateTotalMass(), backgroundKg = CalculateBackgroundMass(area, layerBackgrounds);
        List<List<Vector2>> loops = BuildSlabLoops();
        List<Vector2> outer = loops.Count > 0 ? loops[0] : new List<Vector2>();
        // The area centroid of the outline.
        float a6 = 6f * SignedArea(outer), cx = 0f, cz = 0f;
        for (int i = 0, j = outer.Count - 1; i < outer.Count; j = i++)
        {
            float f = outer[j].x * outer[i].y - outer[i].x * outer[j].y;
            cx += (outer[j].x + outer[i].x) * f; cz += (outer[j].y + outer[i].y) * f;
        }
        Vector2 centroid = Mathf.Abs(a6) > 1e-9f ? new Vector2(cx / a6, cz / a6) : Vector2.zero;
        float step = (float)StepMeters, angle = ReadFloat(RebarXAngleInput);
        // The grid bounds are extended by half a step beyond the extreme nodes, so they cover
        // whole cells.
        var gridCorners = new[] { new Vector2((float)GridX.Min() - step / 2, (float)GridZ.Min() - step / 2), new Vector2((float)GridX.Max() + step / 2, (float)GridZ.Max() + step / 2) };

        return new
        {
            SchemaVersion = 1,
            ExportedAtUtc = DateTime.UtcNow.ToString("o", CultureInfo.InvariantCulture),
            ApplicationName = Application.productName,
            LengthUnit = "m",
            StepMeters = step,
            BaseElevationMeters,
            ModelLocalRotationDeg = angle,
            HasLocalRotation = Mathf.Abs(angle) > 1e-6f,
            ModelOriginXYZ = new { X = 0f, Y = BaseElevationMeters, Z = 0f },
            GridBoundsXZ = Bounds2(gridCorners),
            GeneratedCellsCount = cells,
            SlabAreaM2 = (float)area,
            ZoneCount = rebarZones.Count,
            ProblemZoneCount = rebarZones.Count(z => z.Status != LiraZoneStatus.Ok),
            CutLengthRuleEnabled = ZoneUseCutLengthsToggle != null && ZoneUseCutLengthsToggle.isOn,
            AllowedCutLengthsMm = zoneCutLengths.ToArray(),
            TotalZonesSteelKg = (float)zonesKg,
            TotalBackgroundSteelKg = (float)backgroundKg,
            TotalSteelKg = (float)(zonesKg + backgroundKg),
            SteelKgPerM2 = area > 0 ? (float)((zonesKg + backgroundKg) / area) : 0f,
            Slab = new
            {
                OccupiedCellCount = cells,
                BoundsXZ = outer.Count > 0 ? Bounds2(outer) : null,
                CentroidXZ = P2(centroid),
                CentroidXYZ = P3(centroid, BaseElevationMeters),
                OuterContour = outer.Count > 0 ? Loop(outer, true) : null,
                Holes = loops.Skip(1).Select(l => Loop(l, false)).ToArray(),
                Contours = loops.Select((l, i) => Loop(l, i == 0)).ToArray()
            },
            Layers = Enumerable.Range(0, 4).Select(l => (LiraZoneLayer)l).OrderBy(ModelLayerIndex).Select(layer =>
            {
                LayerBackgroundInfo bg = layerBackgrounds[(int)layer];
                RebarZoneData[] zones = rebarZones.Where(z => z.Layer == layer).ToArray();
                return new
                {
                    Layer = "As" + ModelLayerIndex(layer),
                    ModelLayerIndex = ModelLayerIndex(layer),
                    ModelLayerName = layer.ToString(),
                    Direction = IsVertical(layer) ? "VERTICAL" : "HORIZONTAL",
                    AngleDeg = ReadFloat(IsVertical(layer) ? RebarYAngleInput : RebarXAngleInput),
                    BackgroundDiameterMm = bg.DiameterMm,
                    BackgroundStepMm = bg.StepMm,
                    BackgroundAsCm2 = (float)bg.AsCm2,
                    BackgroundLabel = bg.ShortLabel,
                    ZoneCount = zones.Length,
                    Zones = zones.Select(z => new
                    {
                        z.Id,
                        Layer = "As" + ModelLayerIndex(layer),
                        z.Direction,
                        Status = z.Status.ToString(),
                        ProblemType = z.Status == LiraZoneStatus.Ok ? "None" : z.Status.ToString(),
                        IsProblem = z.Status != LiraZoneStatus.Ok,
                        z.ErrorMessageShort,
                        z.ErrorMessageFull,
                        z.LabelShort,
                        z.CellCount,
                        z.AngleDeg,
                        CenterXZ = new { X = z.Center.x, Z = z.Center.z },
                        CenterXYZ = new { X = z.Center.x, Y = z.Center.y, Z = z.Center.z },
                        z.SelectedDiameterMm,
                        z.SelectedStepMm,
                        AsProvided = (float)z.AsProvided,
                        RevitBoundaryContour = Contour(z, false),
                        VisualContour = Contour(z, true)
                    }).ToArray()
                };
            }).ToArray()
        };
    }
}
