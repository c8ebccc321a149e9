/*
 * Turns rebar zones into sizes, masses, report text and see-through materials for the importer.
 * CreateZone sizes a zone from its axis bounds and cell plan, adding anchorage and an optional cut
 * length. MergeAdjacentZones then joins equivalent zones that touch, and RemoveRedundantZones
 * drops equivalent zones mostly covered by larger ones. The mass helpers turn diameter, step,
 * length and width into kilograms. UpdateSummary writes the cached metrics and reportText, which
 * BuildReportText joins with the deduplicated logMessages shown by RefreshSelectedZoneInfo. Debug
 * output goes through LogDebug, whose counter BeginDebugLog resets.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using UnityEngine;

public partial class LiraTableImporter : MonoBehaviour
{
    /// <summary>
    /// The comma becomes a dot, so "12,5" parses as 12.5 under the invariant culture; a second
    /// culture-specific parse is the fallback. Empty, unparseable or non-positive input gives
    /// DefaultLabelSize. Positive values are clamped, so 0.5 becomes 1 and 350 becomes 200.
    /// </summary>
    private float GetZoneLabelSize()
    {
        if (ZoneLabelSizeInput == null || string.IsNullOrWhiteSpace(ZoneLabelSizeInput.text))
            return DefaultLabelSize;

        string text = ZoneLabelSizeInput.text.Trim().Replace(',', '.');

        if (float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out float value) ||
            float.TryParse(text, NumberStyles.Float, CultureInfo.GetCultureInfo(AppText.LabelStrings.cei()), out value))
        {
            if (value > 0f)
                return Mathf.Clamp(value, 1f, 200f);
        }

        return DefaultLabelSize;
    }
    /// <summary>
    /// Y layers get an extra -90° turn so their labels run along the other axis; TopX, every other
    /// layer and a null zone keep the plain 90° tilt.
    /// </summary>
    private Quaternion GetZoneRotation(RebarZoneData zone)
    {
        if (zone == null)
            return Quaternion.Euler(90f, 0f, 0f);

        switch (zone.Layer)
        {
            case LiraZoneLayer.TopY:
            case LiraZoneLayer.BottomY:
                return Quaternion.Euler(90f, -90f, 0f);

            case LiraZoneLayer.TopX:
            default:
                return Quaternion.Euler(90f, 0f, 0f);
        }
    }


    private void ClearMessages()
    {
        logMessages.Clear();
    }

    /// <summary>
    /// Whitespace-only messages are dropped. A duplicate text is stored only once, but the Unity
    /// warning is still logged on every call. The info panel is refreshed so a new error shows at
    /// once.
    /// </summary>
    private void AddMessage(string message, bool unityWarning = true)
    {
        if (string.IsNullOrWhiteSpace(message))
            return;

        if (!logMessages.Contains(message))
            logMessages.Add(message);

        if (unityWarning)
            Debug.LogWarning("[LiraZones] " + message, this);

        RefreshSelectedZoneInfo();
    }
    /// <summary>
    /// Returns an empty string when there are no messages; otherwise a heading and one bullet per
    /// message, with the trailing newline trimmed.
    /// </summary>
    private string BuildMessageSummary()
    {
        if (logMessages.Count == 0)
            return string.Empty;

        System.Text.StringBuilder sb = new System.Text.StringBuilder();
        sb.AppendLine("Ошибки расчёта:");

        for (int i = 0; i < logMessages.Count; i++)
            sb.AppendLine("• " + logMessages[i]);

        return sb.ToString().TrimEnd();
    }

    /// <summary>
    /// Four outcomes: summary plus errors; summary plus a "no errors" line; errors alone; or a "not
    /// calculated" placeholder when both are empty. The "no errors" line only appears after an
    /// existing summary.
    /// </summary>
    private string BuildReportText()
    {
        System.Text.StringBuilder sb = new System.Text.StringBuilder();

        if (!string.IsNullOrWhiteSpace(reportText))
            sb.AppendLine(reportText.TrimEnd());

        if (logMessages.Count > 0)
        {
            // This blank line separates the errors from the summary only when a summary was
            // written.
            if (sb.Length > 0)
                sb.AppendLine();

            sb.AppendLine("Ошибки расчёта:");

            for (int i = 0; i < logMessages.Count; i++)
                sb.AppendLine("• " + logMessages[i]);
        }
        else if (sb.Length > 0)
        {
            sb.AppendLine();
            sb.AppendLine("Ошибки отсутствуют.");
        }

        if (sb.Length == 0)
            sb.Append("Итог не рассчитан.");

        return sb.ToString().TrimEnd();
    }

    /// <summary>
    /// Clears only the summary state that UpdateSummary fills; the debug counter cachedCount2 is
    /// left alone.
    /// </summary>
    private void ResetSummaryValues()
    {
        reportText = string.Empty;
        cachedMetric1 = 0.0;
        cachedMetric2 = 0.0;
        cachedMetric3 = 0.0;
        cachedMetric4 = 0.0;
        cachedMetric5 = 0.0;
        cachedMetric6 = 0.0;
        cachedCount1 = 0;
    }

    /// <summary>
    /// π·d²/4 gives mm², and ×1e-6 converts to m². For example, 12 mm gives 113.1 mm², which is
    /// 1.131e-4 m². A non-positive diameter gives 0.
    /// </summary>
    private static double CalculateBarArea(int diameterMm)
    {
        if (diameterMm <= 0)
            return 0.0;

        return Math.PI * diameterMm * diameterMm / 4.0 * 1e-6;
    }

    /// <summary>
    /// Multiplies a volume by 7850. The callers pass m² × m values, so the result is in the
    /// kilograms the summary reports.
    /// </summary>
    private static double CalculateSteelMass(double volume)
    {
        return volume * 7850.0;
    }

    /// <summary>
    /// floor(width/step)+1 bars, never fewer than one. For example, width 1000 with step 200 gives
    /// 6 bars, and width 150 with step 200 gives 1.
    /// </summary>
    private static int CalculateBarCount(double widthMm, int stepMm)
    {
        if (widthMm <= 0.0 || stepMm <= 0)
            return 0;

        return Math.Max(1, (int)Math.Floor(widthMm / stepMm) + 1);
    }

    /// <summary>
    /// Prefers the after-cut bar length, then before-cut, then base, then visual length, and
    /// finally LengthMeters clamped to non-negative. Millimetre fields are converted to metres.
    /// </summary>
    private static double GetZoneLengthMeters(RebarZoneData zone)
    {
        if (zone == null)
            return 0.0;

        if (zone.FullBarLengthAfterCutMm > 0)
            return zone.FullBarLengthAfterCutMm / 1000.0;

        if (zone.FullBarLengthBeforeCutMm > 0)
            return zone.FullBarLengthBeforeCutMm / 1000.0;

        if (zone.BaseZoneLengthMm > 0)
            return zone.BaseZoneLengthMm / 1000.0;

        if (zone.VisualZoneLengthMm > 0)
            return zone.VisualZoneLengthMm / 1000.0;

        return Math.Max(0.0, zone.LengthMeters);
    }

    /// <summary>
    /// Zones without a chosen diameter or step weigh nothing. Width falls back to the visual width
    /// when the base width is 0. Example: d=12, length 3 m, width 1000, step 200 gives 1.131e-4 × 3
    /// × 6 × 7850 ≈ 16.0 kg.
    /// </summary>
    private double CalculateZoneMass(RebarZoneData zone)
    {
        if (zone == null)
            return 0.0;

        if (zone.SelectedDiameterMm <= 0 || zone.SelectedStepMm <= 0)
            return 0.0;

        double barArea = CalculateBarArea(zone.SelectedDiameterMm);
        double barLength = GetZoneLengthMeters(zone);

        int barCount = CalculateBarCount(zone.BaseZoneWidthMm > 0 ? zone.BaseZoneWidthMm : zone.VisualZoneWidthMm, zone.SelectedStepMm);

        if (barCount <= 0 || barLength <= 0.0 || barArea <= 0.0)
            return 0.0;

        return CalculateSteelMass(barArea * barLength * barCount);
    }

    private double CalculateTotalMass()
    {
        double total = 0.0;

        // Null entries add 0, because CalculateZoneMass returns 0 for them.
        for (int i = 0; i < rebarZones.Count; i++)
            total += CalculateZoneMass(rebarZones[i]);

        return total;
    }

    /// <summary>
    /// Mass per square metre of a one-direction background mesh: 1000/step bars per metre, each 1 m
    /// long. Example: d=10, step 200 gives 7.854e-5 × 5 × 7850 ≈ 3.08 kg/m².
    /// </summary>
    private double CalculateBackgroundMassPerMeter(LayerBackgroundInfo background)
    {
        if (background.DiameterMm <= 0 || background.StepMm <= 0)
            return 0.0;

        double barArea = CalculateBarArea(background.DiameterMm);
        double barsPerMeter = 1000.0 / background.StepMm;

        return CalculateSteelMass(barArea * barsPerMeter * 1.0);
    }

    /// <summary>
    /// Adds the per-square-metre masses of all backgrounds given, multiplies by the area, then by
    /// 1.1. For example, 10 kg of bare mesh becomes 11 kg.
    /// </summary>
    private double CalculateBackgroundMass(double area, params LayerBackgroundInfo[] backgrounds)
    {
        if (area <= 0.0 || backgrounds == null || backgrounds.Length == 0)
            return 0.0;

        double massPerMeter = 0.0;

        for (int i = 0; i < backgrounds.Length; i++)
            massPerMeter += CalculateBackgroundMassPerMeter(backgrounds[i]);

        return massPerMeter * area * 1.1;
    }

    /// <summary>
    /// A node counts when any of the four grids holds a non-NaN value there. Area is nodes × step².
    /// For example, 40 nodes at 0.5 m gives 10 m². Both outputs stay 0 when every grid is null or
    /// the step is not positive.
    /// </summary>
    private void CountGridNodes(out int nodeCount, out double area)
    {
        nodeCount = 0;
        area = 0.0;

        // The first non-null grid sets the loop size, so every other non-null grid must be at
        // least that large or indexing throws.
        double[,] grid = GridAsxTop ?? GridAsyTop ?? GridAsxBot ?? GridAsyBot;

        if (grid == null || StepMeters <= 0.0)
            return;

        int rows = grid.GetLength(0);
        int columns = grid.GetLength(1);

        for (int y = 0; y < rows; y++)
        {
            for (int x = 0; x < columns; x++)
            {
                bool active =
                    (GridAsxTop != null && !double.IsNaN(GridAsxTop[y, x])) ||
                    (GridAsyTop != null && !double.IsNaN(GridAsyTop[y, x])) ||
                    (GridAsxBot != null && !double.IsNaN(GridAsxBot[y, x])) ||
                    (GridAsyBot != null && !double.IsNaN(GridAsyBot[y, x]));

                if (active)
                    nodeCount++;
            }
        }

        area = nodeCount * StepMeters * StepMeters;
    }

    /// <summary>
    /// The parameters go into the cached fields out of order: asTheoretical goes to cachedMetric5
    /// and mass to cachedMetric6. The zone count comes from rebarZones, not from a parameter.
    /// </summary>
    private void UpdateSummary(double usefulArea, int filledCells, double asTheoretical, double asRequired, double asSpacing, double reserve, double mass, int errorZones)
    {
        cachedMetric1 = usefulArea;
        cachedCount1 = filledCells;
        cachedMetric5 = asTheoretical;
        cachedMetric2 = asRequired;
        cachedMetric3 = asSpacing;
        cachedMetric4 = reserve;
        cachedMetric6 = mass;

        System.Text.StringBuilder summary = new System.Text.StringBuilder();
        summary.AppendLine("Итог");
        summary.AppendLine(string.Format("Полезная площадь фона: {0:F3} м²", usefulArea));
        summary.AppendLine(string.Format("Количество заполненных ячеек: {0}", filledCells));
        summary.AppendLine(string.Format("Зон: {0}", rebarZones.Count));
        summary.AppendLine(string.Format("Зон с ошибками: {0}", errorZones));
        summary.AppendLine(string.Format("Сумма ΣAs_теор: {0:F2} см²", asTheoretical));
        summary.AppendLine(string.Format("Сумма ΣAs_треб: {0:F2} см²", asRequired));
        summary.AppendLine(string.Format("Сумма ΣAs_расст: {0:F2} см²", asSpacing));
        summary.AppendLine(string.Format("Запас по армированию: {0:F2} см²", reserve));
        summary.AppendLine(string.Format("Вес каркаса: {0:F3} кг", mass));

        // Overwrites reportText, which BuildReportText later reads.
        reportText = summary.ToString().TrimEnd();
    }

    /// <summary>
    /// Does nothing without a text target. A pending selection with data takes priority over the
    /// summary.
    /// </summary>
    private void RefreshSelectedZoneInfo()
    {
        if (SelectedZoneInfoText == null)
            return;

        if (pendingSelection != null && pendingSelection.Data != null)
        {
            SelectedZoneInfoText.text = BuildZoneInfoText(pendingSelection.Data);
            return;
        }

        SelectedZoneInfoText.text = BuildReportText();
    }


    /// <summary>
    /// Returns the empty space between two intervals, or 0 when they touch or overlap. Example:
    /// [0,2] and [3,5] give 1; [0,2] and [1,4] give 0.
    /// </summary>
    private static float GetGapDistance(float aMin, float aMax, float bMin, float bMax)
    {
        if (aMax < bMin)
            return bMin - aMax;
        if (bMax < aMin)
            return aMin - bMax;
        return 0.0f;
    }

    /// <summary>
    /// Zones must share status and layer. Ok zones compare diameter and step. Other zones compare
    /// diameter and step when either has one, otherwise their short error text, with null treated
    /// as empty. A null argument never matches.
    /// </summary>
    private static bool AreZonesEquivalent(RebarZoneData a, RebarZoneData b)
    {
        if (a == null || b == null)
            return false;

        if (a.Status != b.Status)
            return false;

        if (a.Layer != b.Layer)
            return false;

        if (a.Status == LiraZoneStatus.Ok)
            return a.SelectedDiameterMm == b.SelectedDiameterMm && a.SelectedStepMm == b.SelectedStepMm;

        if (a.SelectedDiameterMm > 0 || b.SelectedDiameterMm > 0 || a.SelectedStepMm > 0 || b.SelectedStepMm > 0)
            return a.SelectedDiameterMm == b.SelectedDiameterMm && a.SelectedStepMm == b.SelectedStepMm;

        return string.Equals(a.ErrorMessageShort ?? string.Empty, b.ErrorMessageShort ?? string.Empty, StringComparison.Ordinal);
    }

    /// <summary>
    /// Projects the centre's x/z onto the zone axes and spans half the base length and width each
    /// way, after dividing by 1000. Anchorage and cut extensions are not included. Example: main
    /// centre 5 with base 2000 gives 4..6.
    /// </summary>
    private void GetZoneBounds(RebarZoneData a, out float mainMinMm, out float mainMaxMm, out float perpMinMm, out float perpMaxMm)
    {
        Vector2 center = new Vector2(a.Center.x, a.Center.z);
        float mainCenter = Vector2.Dot(center, a.MainAxis);
        float perpCenter = Vector2.Dot(center, a.PerpAxis);
        float baseLength = a.BaseZoneLengthMm / 1000.0f;
        float baseWidth = a.BaseZoneWidthMm / 1000.0f;

        mainMinMm = mainCenter - baseLength * 0.5f;
        mainMaxMm = mainCenter + baseLength * 0.5f;
        perpMinMm = perpCenter - baseWidth * 0.5f;
        perpMaxMm = perpCenter + baseWidth * 0.5f;
    }

    /// <summary>
    /// A plan is resolved only when the zone exists, has a diameter and step, and its status is not
    /// Error, so CutLengthError zones still count as resolved. A null zone yields Exists false with
    /// zero values and an empty error.
    /// </summary>
    private ZoneCellPlan BuildCellPlan(RebarZoneData a)
    {
        bool hasProvision = a != null && a.SelectedDiameterMm > 0 && a.SelectedStepMm > 0;
        bool resolved = false;

        if (a != null && hasProvision)
            resolved = a.Status != LiraZoneStatus.Error;

        ZoneCellPlan plan = new ZoneCellPlan();
        plan.Exists = a != null;
        plan.IsResolved = resolved;
        plan.DiameterMm = a != null ? a.SelectedDiameterMm : 0;
        plan.StepMm = a != null ? a.SelectedStepMm : 0;
        plan.AsRequired = a != null ? a.AsRequiredMax : 0.0;
        plan.AsProvided = a != null ? a.AsProvided : 0.0;
        plan.Reserve = a != null ? a.AsProvided - a.AsRequiredMax : 0.0;
        plan.ErrorShort = a != null ? (a.ErrorMessageShort ?? string.Empty) : string.Empty;
        return plan;
    }

    private RebarZoneData CreateZone(
        LiraZoneLayer layer,
        bool vertical,
        int sourceIndex,
        float height,
        LayerBackgroundInfo background,
        float angleDeg,
        Vector2 mainAxis,
        Vector2 perpAxis,
        float mainMin,
        float mainMax,
        float perpMin,
        float perpMax,
        int cellCount,
        double asTheoreticalMax,
        double asTheoreticalSum,
        double asRequiredMax,
        double asRequiredSum,
        ZoneCellPlan plan,
        List<int> allowedCutLengths)
    {
        // Reversed bounds clamp to zero size before rounding to whole millimetres.
        float baseLength = Mathf.Max(0.0f, mainMax - mainMin);
        float baseWidth = Mathf.Max(0.0f, perpMax - perpMin);

        int baseZoneLengthMm = Mathf.RoundToInt(baseLength * 1000.0f);
        int baseZoneWidthMm = Mathf.RoundToInt(baseWidth * 1000.0f);

        int anchorageOneSideMm = 0;
        int anchorageTotalMm = 0;
        int fullBarBeforeCutMm = baseZoneLengthMm;
        int fullBarAfterCutMm = baseZoneLengthMm;
        int visualZoneLengthMm = baseZoneLengthMm;
        bool cutLengthApplied = false;
        int allowedCutLengthUsedMm = 0;

        LiraZoneStatus status = LiraZoneStatus.Ok;
        string errorShort = string.Empty;
        string errorFull = string.Empty;

        // Anchorage is 40 bar diameters at each end. For example, d=12 gives 480 mm a side and 960
        // mm in total, so a 3000 mm base becomes a 3960 mm bar.
        if (plan.IsResolved)
        {
            anchorageOneSideMm = plan.DiameterMm * 40;
            anchorageTotalMm = anchorageOneSideMm * 2;
            fullBarBeforeCutMm = baseZoneLengthMm + anchorageTotalMm;
            fullBarAfterCutMm = fullBarBeforeCutMm;
            visualZoneLengthMm = fullBarBeforeCutMm;

            // With the toggle on, a length found in allowedCutLengths replaces the after-cut and
            // visual lengths. If none fits, the status becomes CutLengthError and the lengths stay
            // at the before-cut value.
            if (ZoneUseCutLengthsToggle != null && ZoneUseCutLengthsToggle.isOn)
            {
                if (TryGetMinimalAllowedCutLength(fullBarBeforeCutMm, allowedCutLengths, out int cutLengthMm))
                {
                    cutLengthApplied = true;
                    allowedCutLengthUsedMm = cutLengthMm;
                    fullBarAfterCutMm = cutLengthMm;
                    visualZoneLengthMm = cutLengthMm;
                }
                else
                {
                    status = LiraZoneStatus.CutLengthError;
                }
            }
        }
        else
        {
            // Unresolved plans keep the bare base length with no anchorage. They get a default
            // short error when the plan carries none.
            status = LiraZoneStatus.Error;
            errorShort = string.IsNullOrWhiteSpace(plan.ErrorShort) ? "ячейка не решена" : plan.ErrorShort;
            errorFull = "Нет расчётного расположения: " + errorShort;
        }

        float visualLength = visualZoneLengthMm / 1000.0f;
        // Extra visual length is split evenly between both ends of the main range. A visual length
        // shorter than the base clamps to zero, so the range never shrinks. Example: base 3.0 m
        // and visual 3.96 m extend each end by 0.48 m.
        float visualMainMin = mainMin - Mathf.Max(0.0f, visualLength - baseLength) * 0.5f;
        float visualMainMax = mainMax + Mathf.Max(0.0f, visualLength - baseLength) * 0.5f;

        float mainCenterMm = (visualMainMin + visualMainMax) * 0.5f;
        float perpCenterMm = (perpMin + perpMax) * 0.5f;

        Vector2 worldCenter = mainAxis * mainCenterMm + perpAxis * perpCenterMm;

        // The four corners are rebuilt in world x/z from the axis coordinates, with Vector2.y
        // standing for world z. The min/max below then gives an axis-aligned box around a possibly
        // rotated zone.
        Vector2 visualROne = mainAxis * visualMainMin + perpAxis * perpMin;
        Vector2 visualRTwo = mainAxis * visualMainMin + perpAxis * perpMax;
        Vector2 visualRThree = mainAxis * visualMainMax + perpAxis * perpMax;
        Vector2 visualRFour = mainAxis * visualMainMax + perpAxis * perpMin;

        RebarZoneData zone = new RebarZoneData();
        // zoneIdCounter is bumped on every creation, so merged zones also get new ids.
        zone.Id = "As" + ModelLayerIndex(layer) + "-" + (++zoneIdCounter);
        zone.Layer = layer;
        zone.Direction = vertical ? "VERTICAL" : "HORIZONTAL";
        zone.Source = "ASSOCIATIVE_FOOTPRINT_FROM_CELL_PLANS";
        zone.XMin = Mathf.Min(new float[] { visualROne.x, visualRTwo.x, visualRThree.x, visualRFour.x });
        zone.XMax = Mathf.Max(new float[] { visualROne.x, visualRTwo.x, visualRThree.x, visualRFour.x });
        zone.ZMin = Mathf.Min(new float[] { visualROne.y, visualRTwo.y, visualRThree.y, visualRFour.y });
        zone.ZMax = Mathf.Max(new float[] { visualROne.y, visualRTwo.y, visualRThree.y, visualRFour.y });
        zone.Center = new Vector3(worldCenter.x, height, worldCenter.y);
        zone.WidthMeters = baseWidth;
        zone.LengthMeters = visualLength;
        zone.VisualLengthMeters = visualLength;
        zone.VisualWidthMeters = baseWidth;
        zone.AreaMeters2 = visualLength * baseWidth;
        zone.CellCount = cellCount;
        zone.BackgroundAsCm2 = background.AsCm2;
        zone.BackgroundLabel = background.ShortLabel;
        zone.AsTheoreticalMax = asTheoreticalMax;
        // Averages are 0 when there are no cells; ReserveRatio is 0 when the required area is
        // effectively zero.
        zone.AsTheoreticalAvg = cellCount > 0 ? asTheoreticalSum / cellCount : 0.0;
        zone.AsTheoreticalSum = asTheoreticalSum;
        zone.AsRequiredMax = asRequiredMax;
        zone.AsRequiredAvg = cellCount > 0 ? asRequiredSum / cellCount : 0.0;
        zone.AsRequiredSum = asRequiredSum;
        zone.SelectedDiameterMm = plan.DiameterMm;
        zone.SelectedStepMm = plan.StepMm;
        zone.AsProvided = plan.AsProvided;
        zone.ReserveRatio = asRequiredMax > 1e-9 ? plan.AsProvided / asRequiredMax : 0.0;
        zone.BaseZoneLengthMm = baseZoneLengthMm;
        zone.BaseZoneWidthMm = baseZoneWidthMm;
        zone.AnchorageLengthOneSideMm = anchorageOneSideMm;
        zone.AnchorageLengthTotalMm = anchorageTotalMm;
        zone.FullBarLengthBeforeCutMm = fullBarBeforeCutMm;
        zone.FullBarLengthAfterCutMm = fullBarAfterCutMm;
        zone.VisualZoneLengthMm = visualZoneLengthMm;
        zone.VisualZoneWidthMm = baseZoneWidthMm;
        zone.CutLengthRuleApplied = cutLengthApplied;
        zone.AllowedCutLengthUsedMm = allowedCutLengthUsedMm;
        zone.Status = status;
        zone.ErrorMessageShort = errorShort;
        zone.ErrorMessageFull = errorFull;
        zone.AngleDeg = angleDeg;
        zone.MainAxis = mainAxis;
        zone.PerpAxis = perpAxis;
        // MainMin/MainMax hold the extended visual range. GetZoneBounds instead rebuilds the base
        // range from the centre, and IsRedundantZone compares these visual values.
        zone.MainMin = visualMainMin;
        zone.MainMax = visualMainMax;
        zone.PerpMin = perpMin;
        zone.PerpMax = perpMax;
        // Built last because BuildLabelShort reads the fully filled zone.
        zone.LabelShort = BuildLabelShort(zone);
        return zone;
    }

    /// <summary>
    /// The merged zone spans the union of both base bounds. Cell counts and sums are added, and
    /// maxima take the larger value. Layer, angle, axes and cell plan come from the first zone
    /// only. CreateZone then recomputes anchorage and cut length for the new length.
    /// </summary>
    private RebarZoneData MergeZones(RebarZoneData first, RebarZoneData second, bool vertical, int sourceIndex, float height, LayerBackgroundInfo background, List<int> allowedCutLengths)
    {
        float firstMainMin, firstMainMax, firstPerpMin, firstPerpMax;
        GetZoneBounds(first, out firstMainMin, out firstMainMax, out firstPerpMin, out firstPerpMax); float secondMainMin, secondMainMax, secondPerpMin, secondPerpMax; GetZoneBounds(second, out secondMainMin, out secondMainMax, out secondPerpMin, out secondPerpMax); float mainMin = Mathf.Min(firstMainMin, secondMainMin); float mainMax = Mathf.Max(firstMainMax, secondMainMax); float perpMin = Mathf.Min(firstPerpMin, secondPerpMin); float perpMax = Mathf.Max(firstPerpMax, secondPerpMax); return CreateZone(first.Layer, vertical, sourceIndex, height, background, first.AngleDeg, first.MainAxis, first.PerpAxis, mainMin, mainMax, perpMin, perpMax, first.CellCount + second.CellCount, Math.Max(first.AsTheoreticalMax, second.AsTheoreticalMax), first.AsTheoreticalSum + second.AsTheoreticalSum, Math.Max(first.AsRequiredMax, second.AsRequiredMax), first.AsRequiredSum + second.AsRequiredSum, BuildCellPlan(first), allowedCutLengths);
    }

    /// <summary>
    /// After each merge the scan restarts, because indices shift and the grown zone may now touch
    /// others. It stops after a full pass with no merge. The passed list is changed in place and
    /// returned. A null list gives a new empty list.
    /// </summary>
    private List<RebarZoneData> MergeAdjacentZones(List<RebarZoneData> zones, bool vertical, int sourceIndex, float height, LayerBackgroundInfo background, List<int> allowedCutLengths, float tolerance)
    {
        if (zones == null || zones.Count <= 1)
            return zones ?? new List<RebarZoneData>();

        bool merged;
        do
        {
            merged = false;

            for (int i = 0; i < zones.Count; i++)
            {
                for (int j = i + 1; j < zones.Count; j++)
                {
                    RebarZoneData za = zones[i];
                    RebarZoneData zb = zones[j];

                    if (!AreZonesEquivalent(za, zb))
                        continue;

                    float ax0, ax1, ay0, ay1, bx0, bx1, by0, by1;
                    GetZoneBounds(za, out ax0, out ax1, out ay0, out ay1);
                    GetZoneBounds(zb, out bx0, out bx1, out by0, out by1);

                    float dx = GetGapDistance(ax0, ax1, bx0, bx1);
                    float dy = GetGapDistance(ay0, ay1, by0, by1);

                    // Zones merge only when the gaps on both axes are within tolerance, with 1e-6
                    // of float slack; overlapping or touching zones have a gap of 0.
                    if (dx > tolerance + 1e-6f || dy > tolerance + 1e-6f)
                        continue;

                    LogDebug("Соседние зоны совместимы, объединяю: " + za.Id + "+" + zb.Id + " (" + za.LabelShort + " + " + zb.LabelShort + "), gap=" + FormatNumber(dx) + "/" + FormatNumber(dy));

                    // The merged zone takes slot i, zone j is removed, and both loops exit so the
                    // pass restarts.
                    zones[i] = MergeZones(za, zb, vertical, sourceIndex, height, background, allowedCutLengths);
                    zones.RemoveAt(j);
                    merged = true;
                    break;
                }

                if (merged)
                    break;
            }
        }
        while (merged);

        return zones;
    }

    /// <summary>
    /// Resolved plans match on diameter and step. Unresolved plans match on error text, with null
    /// treated as empty. Exists and the As values are ignored.
    /// </summary>
    private static bool AreCellPlansEqual(ZoneCellPlan first, ZoneCellPlan second)
    {
        if (first.IsResolved != second.IsResolved)
            return false;

        if (first.IsResolved)
            return first.DiameterMm == second.DiameterMm && first.StepMm == second.StepMm;

        return (first.ErrorShort ?? string.Empty) == (second.ErrorShort ?? string.Empty);
    }

    /// <summary>
    /// Copies the template, or falls back to URP Unlit. The full colour is applied when there is no
    /// template, when forceColor is set, or when appendTintToTemplateAlpha is off; otherwise only
    /// the colour's alpha replaces the template's alpha and its hue is kept.
    /// </summary>
    private Material CreateZoneMaterial(Color color, Material template, bool forceColor = false, bool appendTintToTemplateAlpha = true)
    {
        Material mat;

        if (template != null)
        {
            mat = new Material(template);
        }
        else
        {
            mat = new Material(Shader.Find("Universal Render Pipeline/Unlit"));
        }

        ConfigureTransparentMaterial(mat);

        if (template == null || forceColor || !appendTintToTemplateAlpha)
        {
            SetMaterialColor(mat, color);
        }
        else
        {
            float finalAlpha = Mathf.Clamp01(color.a);
            SetMaterialOpacity(mat, finalAlpha);
        }

        return mat;
    }
    /// <summary>
    /// Without a template the shader falls back through Sprites/Default, Unlit/Color and URP Unlit.
    /// With a template the colour is kept as-is unless UseZoneLineMaterialTemplateAsIs is off or
    /// bypassTemplateAlpha is set. Unlike zone materials, this one is not switched to transparent.
    /// </summary>
    private Material CreateLineMaterial(Color color, bool bypassTemplateAlpha = false)
    {
        Shader foundShader;
        if (!(ZoneLineMaterialTemplate != null))
            foundShader = Shader.Find("Sprites/Default") ?? Shader.Find("Unlit/Color") ??
                   Shader.Find("Universal Render Pipeline/Unlit");
        else
            foundShader = ZoneLineMaterialTemplate.shader;

        Shader shader = foundShader;

        Material material = ZoneLineMaterialTemplate != null
            ? new Material(ZoneLineMaterialTemplate)
            : new Material(shader);

        if (ZoneLineMaterialTemplate == null || bypassTemplateAlpha || !UseZoneLineMaterialTemplateAsIs)
            SetMaterialColor(material, color);

        return material;
    }

    /// <summary>
    /// Keeps ZoneOpacity in 0..1 before every marker re-applies it.
    /// </summary>
    private void ClampOpacityAndApply()
    {
        ZoneOpacity = Mathf.Clamp01(ZoneOpacity);
        RefreshZoneLines();
    }

    /// <summary>
    /// A MaterialPropertyBlock changes only this renderer, not the shared material. The existing
    /// block is read first so other overrides survive. RGB comes from the material and alpha from
    /// ZoneOpacity, for both the URP and legacy colour properties.
    /// </summary>
    public void ApplyOpacityToRenderer(Renderer renderer, Material material)
    {
        if (renderer == null || material == null)
            return;

        float opacity = Mathf.Clamp01(ZoneOpacity);

        MaterialPropertyBlock mpb = new MaterialPropertyBlock();
        renderer.GetPropertyBlock(mpb);

        if (material.HasProperty("_BaseColor"))
        {
            Color baseColor = material.GetColor("_BaseColor");
            baseColor.a = opacity;
            mpb.SetColor("_BaseColor", baseColor);
        }

        if (material.HasProperty("_Color"))
        {
            Color legacyColor = material.GetColor("_Color");
            legacyColor.a = opacity;
            mpb.SetColor("_Color", legacyColor);
        }

        renderer.SetPropertyBlock(mpb);
    }

    private void RefreshZoneLines()
    {
        if (legendRoot == null)
            return;

        // Inactive children are included, so hidden markers also pick up the new opacity.
        ZoneMarker[] listeners = legendRoot.GetComponentsInChildren<ZoneMarker>(true);
        for (int i = 0; i < listeners.Length; i++)
            listeners[i].ApplyOpacity();
    }

    /// <summary>
    /// Checks _Color first, then _BaseColor, then material.color; a null material reads as fully
    /// opaque.
    /// </summary>
    private static float GetMaterialOpacity(Material material)
    {
        if (material == null)
            return 1f;

        if (material.HasProperty("_Color"))
            return material.GetColor("_Color").a;

        if (material.HasProperty("_BaseColor"))
            return material.GetColor("_BaseColor").a;

        return material.color.a;
    }

    /// <summary>
    /// Writes material.color and both named colour properties, so both URP and legacy-style shaders
    /// receive the colour.
    /// </summary>
    private static void SetMaterialColor(Material material, Color color)
    {
        if (material == null)
            return;

        material.color = color;

        if (material.HasProperty("_Color"))
            material.SetColor("_Color", color);

        if (material.HasProperty("_BaseColor"))
            material.SetColor("_BaseColor", color);
    }

    /// <summary>
    /// Changes only alpha; each property keeps its own RGB. Values outside 0..1 are clamped first.
    /// </summary>
    private static void SetMaterialOpacity(Material material, float opacity)
    {
        if (material == null)
            return;

        opacity = Mathf.Clamp01(opacity);

        Color color = material.color;
        color.a = opacity;
        material.color = color;

        if (material.HasProperty("_Color"))
        {
            Color legacyColor = material.GetColor("_Color");
            legacyColor.a = opacity;
            material.SetColor("_Color", legacyColor);
        }

        if (material.HasProperty("_BaseColor"))
        {
            Color baseColor = material.GetColor("_BaseColor");
            baseColor.a = opacity;
            material.SetColor("_BaseColor", baseColor);
        }
    }
    private static void ConfigureTransparentMaterial(Material material)
    {
        if (material == null)
            return;

        // URP Unlit materials are switched to a transparent surface with standard alpha blending,
        // no depth writes, and render queue 3000.
        if (material.shader != null && material.shader.name.Contains("Universal Render Pipeline/Unlit"))
        {
            material.SetFloat("_Surface", 1f);
            material.SetOverrideTag("RenderType", "Transparent");
            material.SetInt("_SrcBlend", (int)UnityEngine.Rendering.BlendMode.SrcAlpha);
            material.SetInt("_DstBlend", (int)UnityEngine.Rendering.BlendMode.OneMinusSrcAlpha);
            material.SetInt("_ZWrite", 0);
            material.DisableKeyword("_ALPHATEST_ON");
            material.EnableKeyword("_ALPHABLEND_ON");
            material.DisableKeyword("_ALPHAPREMULTIPLY_ON");
            material.renderQueue = 3000;
        }

        // These apply to any shader that has the property: alpha clipping on, culling off (0) so
        // both faces draw, the double-sided flag cleared, and depth writes off.
        if (material.HasProperty("_AlphaClip"))
            material.SetFloat("_AlphaClip", 1f);

        if (material.HasProperty("_Cull"))
            material.SetFloat("_Cull", 0f);

        if (material.HasProperty("_DoubleSidedEnable"))
            material.SetFloat("_DoubleSidedEnable", 0f);

        if (material.HasProperty("_ZWrite"))
            material.SetFloat("_ZWrite", 0f);
    }
    /// <summary>
    /// Returns the shared length of two intervals, or 0 when they don't meet. Example: [0,4] and
    /// [3,6] give 1.
    /// </summary>
    private static float GetOverlapLength(float aMin, float aMax, float bMin, float bMax)
    {
        return Mathf.Max(0f, Mathf.Min(aMax, bMax) - Mathf.Max(aMin, bMin));
    }

    /// <summary>
    /// A zone is redundant against an equivalent, not-smaller other zone when their perpendicular
    /// centres lie within tolerance and at least 85% of the zone's visual-range area falls inside
    /// the other. Example: a 2 m² zone with 1.8 m² overlap gives 0.9, so it is redundant.
    /// </summary>
    private bool IsRedundantZone(RebarZoneData zone, RebarZoneData other, float tolerance)
    {
        if (zone == null || other == null)
            return false;

        if (zone == other)
            return false;

        if (!AreZonesEquivalent(zone, other))
            return false;

        float mainOverlap = GetOverlapLength(zone.MainMin, zone.MainMax, other.MainMin, other.MainMax);
        float perpOverlap = GetOverlapLength(zone.PerpMin, zone.PerpMax, other.PerpMin, other.PerpMax);
        float overlapArea = mainOverlap * perpOverlap;

        float zoneArea = Mathf.Max(1e-6f, (zone.MainMax - zone.MainMin) * (zone.PerpMax - zone.PerpMin));
        float otherArea = Mathf.Max(1e-6f, (other.MainMax - other.MainMin) * (other.PerpMax - other.PerpMin));
        if (otherArea + 1e-6f < zoneArea)
            return false;

        float perpOffset = Mathf.Abs(Vector2.Dot(new Vector2(zone.Center.x, zone.Center.z), zone.PerpAxis) - Vector2.Dot(new Vector2(other.Center.x, other.Center.z), other.PerpAxis));
        return perpOffset <= tolerance && overlapArea / zoneArea >= 0.85f;
    }

    /// <summary>
    /// Returns a new list and leaves the input unchanged. A child is removed only when its
    /// container's visual area is at least 5% larger, so two nearly equal zones both stay. Removed
    /// zones are skipped as containers in later checks.
    /// </summary>
    private List<RebarZoneData> RemoveRedundantZones(List<RebarZoneData> zones, float tolerance)
    {
        if (zones == null || zones.Count <= 1)
            return zones ?? new List<RebarZoneData>();

        bool[] keep = new bool[zones.Count];
        for (int i = 0; i < keep.Length; i++)
            keep[i] = true;

        for (int child = 0; child < zones.Count; child++)
        {
            if (!keep[child])
                continue;

            for (int container = 0; container < zones.Count; container++)
            {
                if (child == container || !keep[container])
                    continue;
                if (!IsRedundantZone(zones[child], zones[container], tolerance))
                    continue;

                float childArea = Mathf.Max(1e-6f, zones[child].VisualLengthMeters * zones[child].VisualWidthMeters);
                float containerArea = Mathf.Max(1e-6f, zones[container].VisualLengthMeters * zones[container].VisualWidthMeters);

                if (containerArea >= childArea * 1.05f)
                {
                    LogDebug("Scan-line фон: удалил дочернюю зону " + zones[child].Id + " (" + zones[child].LabelShort + ") внутри большей " + zones[container].Id + " (" + zones[container].LabelShort + "): smallVisualArea=" + FormatNumber(childArea) + ", bigVisualArea=" + FormatNumber(containerArea));
                    keep[child] = false;
                    break;
                }
            }
        }

        return zones.Where((RebarZoneData za, int t) => keep[t]).ToList();
    }

    /// <summary>
    /// Uses the invariant culture so log numbers never depend on the machine's locale.
    /// </summary>
    private string FormatNumber(float value)
    {
        return value.ToString(AppText.LabelStrings.va(), CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// A resolved plan reads as "diameter-step @ provided area"; otherwise the error text, or a
    /// placeholder when there is none.
    /// </summary>
    private string DescribeCellPlan(ZoneCellPlan plan)
    {
        if (plan.IsResolved)
            return string.Format(CultureInfo.InvariantCulture, "{0}-{1} @ {2}", plan.DiameterMm, plan.StepMm, plan.AsProvided.ToString(AppText.LabelStrings.zn(), CultureInfo.InvariantCulture));
        if (!string.IsNullOrWhiteSpace(plan.ErrorShort))
            return "ошибка: " + plan.ErrorShort;
        return "нет зоны";
    }

    /// <summary>
    /// The counter is reset only while debug logging is on.
    /// </summary>
    private void BeginDebugLog()
    {
        if (!ZoneDebugLogging)
            return;
        cachedCount2 = 0;
        Debug.Log("LiraZones debug start", this);
    }

    /// <summary>
    /// Allows at most max(1, ZoneDebugMaxLogs) messages per session, so 0 still allows one. On
    /// reaching the limit a single notice is added, and later messages are dropped silently.
    /// </summary>
    private void LogDebug(string message)
    {
        if (!ZoneDebugLogging)
            return;
        if (cachedCount2 >= Mathf.Max(1, ZoneDebugMaxLogs))
            return;
        cachedCount2++;
        Debug.Log("LiraZones: " + message, this);
        if (cachedCount2 == Mathf.Max(1, ZoneDebugMaxLogs))
            Debug.Log("LiraZones debug limit reached. See next line for final summary logs.", this);
    }

    /// <summary>
    /// Each pair is tested on both base bounds and visual ranges. Pairs whose visual ranges don't
    /// meet are skipped. Pairs under 10% of the smaller visual area are skipped unless their base
    /// bounds intersect. From 35% a pair is labelled merge/nested. Example: 0.5 m² over a smaller
    /// 1.2 m² is 41.7%, so MERGE/NESTED. Output goes through LogDebug and its cap.
    /// </summary>
    private void LogOverlapDetails(List<RebarZoneData> zones, LiraZoneLayer layer)
    {
        if (!ZoneDebugLogging || zones == null || zones.Count <= 1)
            return;

        for (int i = 0; i < zones.Count; i++)
        {
            for (int j = i + 1; j < zones.Count; j++)
            {
                RebarZoneData za = zones[i];
                RebarZoneData zb = zones[j];

                float ax0, ax1, ay0, ay1;
                GetZoneBounds(za, out ax0, out ax1, out ay0, out ay1);
                float bx0, bx1, by0, by1;
                GetZoneBounds(zb, out bx0, out bx1, out by0, out by1);

                float dx = GetOverlapLength(ax0, ax1, bx0, bx1);
                float dy = GetOverlapLength(ay0, ay1, by0, by1);
                float intersection = dx * dy;

                float visualMainOverlap = GetOverlapLength(za.MainMin, za.MainMax, zb.MainMin, zb.MainMax);
                float visualPerpOverlap = GetOverlapLength(za.PerpMin, za.PerpMax, zb.PerpMin, zb.PerpMax);
                float visualIntersection = visualMainOverlap * visualPerpOverlap;
                if (visualIntersection <= 1e-6f)
                    continue;

                float smallArea = Mathf.Max(1e-6f, za.VisualLengthMeters * za.VisualWidthMeters);
                float bigArea = Mathf.Max(1e-6f, zb.VisualLengthMeters * zb.VisualWidthMeters);
                float overlapToSmall = visualIntersection / Mathf.Min(smallArea, bigArea);
                if (overlapToSmall < 0.10f && intersection <= 1e-6f)
                    continue;

                string cls = overlapToSmall >= 0.35f ? "MERGE/NESTED overlap" : "PARTIAL overlap";

                LogDebug(
                    string.Format("DEBUG {0}: layer={1}, {2}({3}) vs {4}({5})", new object[] { cls, layer, za.Id, za.LabelShort, zb.Id, zb.LabelShort }) +
                    ", OverlapArea=" + FormatNumber(intersection) +
                    ", UnionArea=" + FormatNumber(visualIntersection) +
                    ", Overlap/min=" + FormatNumber(overlapToSmall * 100.0f) + "%, " +
                    string.Format("base={0}x{1}mm/{2}x{3}mm", new object[] { za.BaseZoneLengthMm, za.BaseZoneWidthMm, za.VisualZoneLengthMm, za.VisualZoneWidthMm }) +
                    string.Format("; base={0}x{1}mm/{2}x{3}mm", new object[] { zb.BaseZoneLengthMm, zb.BaseZoneWidthMm, zb.VisualZoneLengthMm, zb.VisualZoneWidthMm }));
            }
        }
    }
}
