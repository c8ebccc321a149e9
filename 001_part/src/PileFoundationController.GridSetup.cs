/*
 * Builds and runs a plate-on-piles analysis for a slab. TrySetupGrid picks the slab footprint and
 * rasterises it into an occupancy grid, making the cells coarser until the cropped grid fits
 * maxGpuNodes. It then gathers point loads from pile entries and, optionally, wall entries, and
 * lays piles out on that grid. RunPlateSolver takes those outputs, spreads pile values onto nodes
 * with bilinear weights, iterates a biharmonic stencil on the GPU through plateShader with two
 * swapped buffers, and returns reactions keyed by pile index. ComputeReactionStats and
 * RefreshResultTexts turn reaction values into UI text, the latter by the dropdown choice and by
 * which of SvaiPanel and FondationPanel is active. Helpers parse separator-delimited records,
 * measure an object's footprint and heading, merge loads that snap to one lattice point, and track
 * spawned objects.
 */
using TMPro;
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

public partial class PileFoundationController : MonoBehaviour
{
    /// <summary>
    /// Shader.PropertyToID gives the same int for a given name for the whole session, so each ID is
    /// resolved once in a static field instead of on every use.
    /// </summary>
    private static readonly int propertyIdPrimary = Shader.PropertyToID(AppText.LabelStrings.PrimaryPropertyName());

    private static readonly int propertyIdSecondary = Shader.PropertyToID(AppText.LabelStrings.SecondaryPropertyName());

    /// <summary>
    /// Returns false in four cases: the shader is missing, the slab is missing, the footprint
    /// covers no cell, or nine grid attempts all exceed maxGpuNodes. On success the fields
    /// footprintPoints, slabTopLevel, slabBottom, footprintBounds and activeCellCount describe the
    /// chosen slab and grid.
    /// </summary>
    private bool TrySetupGrid(out Vector2 origin, out int nx, out int nz, out float step, out uint[] mask, out float thickness,
        out List<(Vector2 pos, float force)> pointLoads, out List<Pile> piles, out int pileStepCells)
    {
        // Outputs are cleared first, so each early false return leaves them defined; baseHeight is
        // reset to NaN on every call.
        origin = default;
        nx = nz = 0;
        step = 0f;
        mask = null;
        thickness = 0f;
        pointLoads = null;
        piles = null;
        pileStepCells = 0;
        baseHeight = float.NaN;

        if (plateShader == null)
        {
            LogError(AppText.LabelStrings.ShaderMissing());
            return false;
        }

        if (!TryFindSlabPick(out footprintPoints, out slabTopLevel, out var placeholderThickness))
        {
            LogError(AppText.LabelStrings.SlabMissing());
            return false;
        }

        // A picked thickness at or below 0.001 counts as absent, and the slabThickness field is
        // used instead; slabBottom is measured down from the slab top by whichever thickness wins.
        thickness = placeholderThickness > 0.001f ? placeholderThickness : slabThickness;
        slabBottom = slabTopLevel - thickness;

        footprintBounds = ComputeFootprintBounds(footprintPoints, slabTopLevel);
        LogMessage(string.Format(AppText.LabelStrings.FootprintInfo(), footprintPoints.Count, footprintBounds.size.x, footprintBounds.size.z, slabTopLevel, thickness));

        // The cell size is never below 0.05, even when cellSize is zero or negative.
        step = Mathf.Max(0.05f, cellSize);
        Vector2 originXZ = new Vector2(footprintBounds.min.x, footprintBounds.min.z);
        int attempt = 0;
        int fullNx, fullNz, minX, maxX, minZ, maxZ;
        uint[] fullGrid;
        while (true)
        {
            attempt++;
            // The full grid spans the footprint bounds plus one node, with at least 8 per axis; a
            // 12.3 by 6 footprint at step 0.5 gives CeilToInt(24.6)+1 = 26 by 13.
            fullNx = Mathf.Max(8, Mathf.CeilToInt(footprintBounds.size.x / step) + 1);
            fullNz = Mathf.Max(8, Mathf.CeilToInt(footprintBounds.size.z / step) + 1);
            // BuildOccupancyMask also reports the index range of active cells, and that range
            // later crops the grid.
            fullGrid = BuildOccupancyMask(footprintPoints, originXZ, fullNx, fullNz, step, out minX, out maxX, out minZ, out maxZ);

            int activeCount = fullGrid.Count(v => v == 1u);
            activeCellCount = activeCount;
            LogMessage(string.Format(AppText.LabelStrings.GridAttemptInfo(), attempt, fullNx, fullNz, step, activeCount, fullNx * fullNz, minX, maxX, minZ, maxZ));
            // A coarser step cannot give an empty footprint any cells, so this fails at once
            // instead of retrying.
            if (activeCount == 0)
            {
                LogError(AppText.LabelStrings.NoActiveCells());
                return false;
            }

            // Only the bounding box of active cells counts toward the GPU limit, not the full
            // grid.
            nx = Math.Max(1, maxX - minX + 1);
            nz = Math.Max(1, maxZ - minZ + 1);
            long cellsLong = (long)nx * nz;
            if (cellsLong <= maxGpuNodes)
            {
                break;
            }

            // The step grows by at least a factor of 2, or by the rounded-up square root of the
            // overshoot; 40000 cells against a 10000 limit gives factor 2, and 250000 gives factor
            // 5.
            float scale = step * Mathf.Max(2f, Mathf.Ceil(Mathf.Sqrt((float)cellsLong / maxGpuNodes)));
            LogGridWarning(string.Format(AppText.LabelStrings.GridTooLarge(), cellsLong, maxGpuNodes, step, scale));
            step = scale;

            // The limit is checked after step has grown, so at most nine grids are built before
            // giving up.
            if (attempt > 8)
            {
                LogError(AppText.LabelStrings.GridAttemptsExceeded());
                return false;
            }
        }

        // Copies the active bounding box row by row out of the full grid; row z of the crop starts
        // at (minZ+z)*fullNx+minX in the source.
        mask = new uint[nx * nz];
        for (int z = 0; z < nz; z++)
        {
            int srcRow = ((minZ + z) * fullNx) + minX;
            int dstRow = z * nx;
            Array.Copy(fullGrid, srcRow, mask, dstRow, nx);
        }

        // The crop's origin moves past the skipped cells: with minX 3 and step 0.5, the x origin
        // shifts by 1.5.
        origin = new Vector2(originXZ.x + minX * step, originXZ.y + minZ * step);

        // Loads are gathered without reference to the grid; wall loads join only when
        // enableWallLoads is set, and all entries are expanded into point loads together.
        var impactLoads = CollectPileLoads2();
        var wallImpacts = enableWallLoads ? CollectWallLoads() : new List<LoadEntry>();

        var combinedImpacts = new List<LoadEntry>(impactLoads.Count + wallImpacts.Count);
        combinedImpacts.AddRange(impactLoads);
        combinedImpacts.AddRange(wallImpacts);

        pointLoads = ExpandPylonLoads(combinedImpacts);

        // Merging happens before the summary log, so the logged count and the total absolute force
        // describe the merged list.
        if (mergeCoincidentLoads)
        {
            var before = pointLoads;
            pointLoads = MergeCoincidentPointLoads(pointLoads, mergeEps);
            LogMessage(string.Format(AppText.LabelStrings.MergedLoadsInfo(), before.Count, pointLoads.Count, pointLoads.Sum(pw => Mathf.Abs(pw.force))));
        }

        LogMessage(string.Format(AppText.LabelStrings.LoadSummaryInfo(), impactLoads.Count, wallImpacts.Count, pointLoads.Count, pointLoads.Sum(pw => Mathf.Abs(pw.force))));

        // Piles are placed on the cropped mask and its origin, so their positions share the
        // solver's coordinates.
        piles = BuildPileGrid(mask, origin, nx, nz, step, out pileStepCells, out int xrayCount, out bool sideCountSupportedR);
        LogMessage(string.Format(AppText.LabelStrings.PileSummaryInfo(), piles.Count, pileStepCells, pileStepCells * step, xrayCount, sideCountSupportedR ? AppText.LabelStrings.SupportFlagYes() : AppText.LabelStrings.SupportFlagNo()));
        return true;
    }

    private static void LogGridWarning(string message)
    {
        Debug.LogWarning(AppText.LabelStrings.GridWarningPrefix() + message);
    }

    /// <summary>
    /// Turns each load entry into evenly spaced point loads along a horizontal segment. Area is the
    /// total force, split equally among the nodes; Width is the segment length; Thickness is its
    /// heading in degrees, negated when invertPylonYaw is set. Entries with a non-finite centre or
    /// area, or an area no larger than minPylonLoadAbs in magnitude, are dropped.
    /// </summary>
    private List<(Vector2 pos, float force)> ExpandPylonLoads(List<LoadEntry> entries)
    {
        List<(Vector2, float)> list = new List<(Vector2, float)>(entries.Count * 4);
        foreach (LoadEntry entry in entries)
        {
            if (!IsFiniteValue(entry.Center.x) || !IsFiniteValue(entry.Center.z) || !IsFiniteValue(entry.Area) || Mathf.Abs(entry.Area) <= minPylonLoadAbs)
            {
                continue;
            }
            // Node spacing is pylonNodeStep but never below 0.3; a width of 2 with step 0.5 gives
            // 4 nodes carrying Area/4 each, and a zero or negative width gives a single node at
            // the centre.
            int nodeCount = Mathf.Max(1, Mathf.CeilToInt(entry.Width / Mathf.Max(0.3f, pylonNodeStep)));
            float nodeForce = entry.Area / (float)nodeCount;
            float yaw = (invertPylonYaw ? (0f - entry.Thickness) : entry.Thickness) * ((float)Math.PI / 180f);
            Vector2 direction = new Vector2(Mathf.Cos(yaw), Mathf.Sin(yaw));
            Vector2 center = new Vector2(entry.Center.x, entry.Center.z);
            for (int i = 0; i < nodeCount; i++)
            {
                // Offsets run from -0.5 to 0.5 of the width, so the 4-node example places nodes at
                // -1, -1/3, 1/3 and 1 from the centre along the heading.
                float offset = ((nodeCount == 1) ? 0f : ((float)i / (float)(nodeCount - 1) - 0.5f));
                Vector2 point = center + direction * (offset * entry.Width);
                // A point that comes out non-finite is skipped, and its share of the force is not
                // moved to another node.
                if (IsFiniteValue(point.x) && IsFiniteValue(point.y))
                {
                    list.Add((point, nodeForce));
                }
            }
        }
        return list;
    }

    /// <summary>
    /// Splits a record on a fixed separator character and needs at least seven fields; field 0 is
    /// not read. Defaults are assigned before any check, so a false return still leaves defined
    /// values. Fields 1 to 3 must parse or the record is rejected, while sides, length and value
    /// fall back to defaults when they fail.
    /// </summary>
    private bool ParseParameterRecord(string record, out float sizeX, out float sizeY, out float sizeZ, out float length, out float minSide, out float maxSide, out float value)
    {
        sizeX = sizeY = sizeZ = length = 2f;
        minSide = maxSide = 1.2f;
        value = 0.6f;
        if (string.IsNullOrEmpty(record))
        {
            return false;
        }
        string[] parts = record.Split('\uFFE7');
        if (parts.Length < 7)
        {
            return false;
        }
        if (!TryParseFloatInvariant(parts[1], out var rawX))
        {
            return false;
        }
        if (!TryParseFloatInvariant(parts[2], out var rawY))
        {
            return false;
        }
        if (!TryParseFloatInvariant(parts[3], out var rawZ))
        {
            return false;
        }
        // Each size is its raw number divided by its own divisor: 1000, 2000 and 3000 in turn.
        sizeX = rawX / 1000f;
        sizeY = rawY / 2000f;
        sizeZ = rawZ / 3000f;
        // Sides are accepted only as a pair, and only when both scaled values lie strictly between
        // 0.2 and 20; raw 800 and 600 become 0.4 and 0.6, stored as min 0.4 and max 0.6.
        if (TryParseFloatInvariant(parts[4], out var rawSideA) && TryParseFloatInvariant(parts[5], out var rawSideB))
        {
            float sideA = Mathf.Abs(rawSideA) / 2000f;
            float sideB = Mathf.Abs(rawSideB) / 1000f;
            if (sideA > 0.2f && sideB > 0.2f && sideA < 20f && sideB < 20f)
            {
                minSide = Mathf.Min(sideA, sideB);
                maxSide = Mathf.Max(sideA, sideB);
            }
        }
        // Length uses the same divide-by-1000 scaling with a 0.1 to 20 window, so raw 1500 gives
        // 1.5 and raw 50 keeps the default 2.
        if (TryParseFloatInvariant(parts[6], out var rawLength))
        {
            float parsedLength = Mathf.Abs(rawLength) / 1000f;
            if (parsedLength > 0.1f && parsedLength < 20f)
            {
                length = parsedLength;
            }
        }
        // When the last field is not numeric, fields are scanned from the end for the first number
        // whose magnitude lies between 0.01 and 500; if none qualifies, value keeps whatever the
        // failed parse of the last field left in it.
        if (!TryParseFloatInvariant(parts[^1], out value))
        {
            for (int index = parts.Length - 1; index >= 0; index--)
            {
                if (TryParseFloatInvariant(parts[index], out var candidate) && Mathf.Abs(candidate) > 0.01f && Mathf.Abs(candidate) < 500f)
                {
                    value = candidate;
                    break;
                }
            }
        }
        return true;
    }

    public void SolveFromUi()
    {
        UpdateStatsDisplay();
    }

    /// <summary>
    /// Reduces the reactions to min, max and a midpoint, each rounded to one decimal. The third
    /// value is (min+max)/2, not the mean, so 10, 12 and 30 give 10, 30 and 20. UI texts are
    /// written only when there is nothing to show: empty input and all-non-finite input each get
    /// their own placeholder texts and return zeros.
    /// </summary>
    public (float min, float max, float avg) ComputeReactionStats(Dictionary<int, float> reactions)
    {
        if (reactions == null || reactions.Count == 0)
        {
            if ((bool)uiMinText)
            {
                uiMinText.text = AppText.LabelStrings.EmptyMinText();
            }
            if ((bool)uiAvgText)
            {
                uiAvgText.text = AppText.LabelStrings.EmptyAvgText();
            }
            if ((bool)uiMaxText)
            {
                uiMaxText.text = AppText.LabelStrings.EmptyMaxText();
            }
            return (min: 0f, max: 0f, avg: 0f);
        }
        float minValue = float.MaxValue;
        float maxValue = float.MinValue;
        float sum = 0f;
        int count = 0;
        foreach (KeyValuePair<int, float> item in reactions)
        {
            // With statsUseAbsolute, magnitudes are compared, so -40 counts as larger than 30;
            // non-finite values are skipped after that step.
            float value = (statsUseAbsolute ? Mathf.Abs(item.Value) : item.Value);
            if (!float.IsFinite(value))
            {
                continue;
            }
            if (value < minValue)
            {
                minValue = value;
            }
            if (value > maxValue)
            {
                maxValue = value;
            }
            // sum and count only decide whether any value was valid; the returned third value does
            // not use them.
            sum += value;
            count++;
        }
        if (count == 0)
        {
            if ((bool)uiMinText)
            {
                uiMinText.text = AppText.LabelStrings.NoValidMinText();
            }
            if ((bool)uiAvgText)
            {
                uiAvgText.text = AppText.LabelStrings.NoValidAvgText();
            }
            if ((bool)uiMaxText)
            {
                uiMaxText.text = AppText.LabelStrings.NoValidMaxText();
            }
            return (min: 0f, max: 0f, avg: 0f);
        }
        float midValue = (maxValue + minValue) / 2f;
        // Rounds to one decimal with halves away from zero, so 2.25 becomes 2.3 and -2.25 becomes
        // -2.3.
        float roundedMin = (float)Math.Round(minValue, 1, MidpointRounding.AwayFromZero);
        float roundedMax = (float)Math.Round(maxValue, 1, MidpointRounding.AwayFromZero);
        float roundedAvg = (float)Math.Round(midValue, 1, MidpointRounding.AwayFromZero);
        _ = SvaiPanel.activeInHierarchy;
        if (FondationPanel.activeInHierarchy)
        {
            _ = pileGridStep;
            _ = pileGridStep;
        }
        return (min: roundedMin, max: roundedMax, avg: roundedAvg);
    }

    /// <summary>
    /// Returns the smaller and larger horizontal size of the object and the heading, in degrees, of
    /// its longer local axis. Sizes come from the world-aligned bounds of the first child
    /// MeshRenderer, so a rotated object reports its enclosing box; with no renderer the sizes
    /// default to 0.4 and 2.
    /// </summary>
    private (float minDim, float maxDim, float angle) MeasureObjectFootprint(GameObject target)
    {
        float sizeX = 0.4f;
        float sizeZ = 2f;
        MeshRenderer meshRenderer = target.GetComponentInChildren<MeshRenderer>();
        if ((bool)meshRenderer)
        {
            Bounds bounds = meshRenderer.bounds;
            sizeX = bounds.size.x;
            sizeZ = bounds.size.z;
        }
        MeshFilter meshFilter = target.GetComponentInChildren<MeshFilter>();
        // The long axis is chosen from the mesh's local bounds times lossyScale; a tie or a
        // missing mesh keeps local X.
        bool alongX = true;
        if ((bool)meshFilter && (bool)meshFilter.sharedMesh)
        {
            Bounds meshBounds = meshFilter.sharedMesh.bounds;
            Vector3 lossyScale = target.transform.lossyScale;
            float scaledX = Mathf.Abs(meshBounds.size.x * lossyScale.x);
            float scaledZ = Mathf.Abs(meshBounds.size.z * lossyScale.z);
            alongX = scaledX >= scaledZ;
        }
        Vector3 localAxis = (alongX ? Vector3.right : Vector3.forward);
        Vector3 worldAxis = target.transform.TransformDirection(localAxis);
        // Flattens the axis onto the ground plane; an axis pointing straight up or down leaves
        // nothing, so world X is used to keep the angle defined.
        worldAxis.y = 0f;
        if (worldAxis.sqrMagnitude < 1E-10f)
        {
            worldAxis = Vector3.right;
        }
        worldAxis.Normalize();
        // Atan2 of z over x, times 57.29578, gives degrees from -180 to 180, measured from world X
        // toward world Z.
        float angle = Mathf.Atan2(worldAxis.z, worldAxis.x) * 57.29578f;
        float max = Mathf.Max(sizeX, sizeZ);
        return (minDim: Mathf.Min(sizeX, sizeZ), maxDim: max, angle: angle);
    }

    /// <summary>
    /// Fills the three result texts from the minReaction and maxReaction fields according to the
    /// dropdown entry. The none option clears them; an entry containing the settlement keyword
    /// shows settlements; any other entry shows loads or pressures. The variant depends on whether
    /// SvaiPanel or FondationPanel is active, and if neither is, the texts keep their old values.
    /// </summary>
    private void RefreshResultTexts()
    {
        if (uiMinText == null || uiAvgText == null || uiMaxText == null)
        {
            return;
        }
        // IpyriDropdown is preferred, otherwise a TMP_Dropdown on this object is used; an empty
        // option list leaves everything unchanged.
        TMP_Dropdown dropdown = ((IpyriDropdown != null) ? IpyriDropdown : GetComponent<TMP_Dropdown>());
        if (dropdown == null || dropdown.options.Count == 0)
        {
            return;
        }
        // The option text is trimmed and lower-cased before comparison, so the keywords it is
        // matched against only match when they are lower-case.
        string selected = (dropdown.options[dropdown.value].text ?? string.Empty).Trim().ToLowerInvariant();
        if (selected == AppText.LabelStrings.NoneOption() || string.IsNullOrEmpty(selected))
        {
            uiMinText.text = (uiAvgText.text = (uiMaxText.text = AppText.LabelStrings.NoneValueText()));
            SetPanelsActive(false, false);
            return;
        }
        if (selected.Contains(AppText.LabelStrings.SettlementKeyword()))
        {
            if (SvaiPanel.activeInHierarchy)
            {
                // pileStiffness is defaultPileQmax over defaultPileSettlement: 100 over 0.01 gives
                // 10000, and a maxReaction of 50 then gives 2.5*50/10000 = 0.0125. A zero divisor
                // produces infinity or NaN, which the check below turns into the invalid text.
                float pileStiffness = defaultPileQmax / defaultPileSettlement;
                float maxSettlement = 2.5f * maxReaction / pileStiffness;
                float minSettlement = 2.75f * minReaction / pileStiffness;
                if (!IsFiniteValue(maxSettlement) || !IsFiniteValue(minSettlement))
                {
                    uiMinText.text = (uiAvgText.text = (uiMaxText.text = AppText.LabelStrings.PileSettlementInvalid()));
                    SetPanelsActive(false, true);
                    return;
                }
                // The middle text is 1.75 times the sum of max and min settlement; for 0.0125 and
                // 0.01 that is 0.039375 before formatting.
                float avgSettlement = 1.75f * (maxSettlement + minSettlement);
                float shownMin = minSettlement;
                float shownMax = maxSettlement;
                uiMinText.text = shownMin.ToString(AppText.LabelStrings.PileSettlementMinFormat(), CultureInfo.InvariantCulture);
                uiAvgText.text = avgSettlement.ToString(AppText.LabelStrings.PileSettlementAvgFormat(), CultureInfo.InvariantCulture);
                uiMaxText.text = shownMax.ToString(AppText.LabelStrings.PileSettlementMaxFormat(), CultureInfo.InvariantCulture);
                SetPanelsActive(false, true);
                ValDim.text = AppText.LabelStrings.PileSettlementUnit();
            }
            // The pile branch above does not return, so when both panels are active this branch
            // runs next and its texts replace the pile values.
            if (FondationPanel.activeInHierarchy)
            {
                // The slab branch divides defaultPileQmax by a fixed 36 and uses its own factors,
                // 5.5 and 5.25, instead of defaultPileSettlement.
                float slabStiffness = defaultPileQmax / 36f;
                float maxSettlement = 5.5f * maxReaction / slabStiffness;
                float minSettlement = 5.25f * minReaction / slabStiffness;
                if (!IsFiniteValue(maxSettlement) || !IsFiniteValue(minSettlement))
                {
                    uiMinText.text = (uiAvgText.text = (uiMaxText.text = AppText.LabelStrings.SlabSettlementInvalid()));
                    SetPanelsActive(false, true);
                    return;
                }
                float avgSettlement = 1.75f * (maxSettlement + minSettlement);
                float shownMin = minSettlement;
                float shownMax = maxSettlement;
                uiMinText.text = shownMin.ToString(AppText.LabelStrings.SlabSettlementMinFormat(), CultureInfo.InvariantCulture);
                uiAvgText.text = avgSettlement.ToString(AppText.LabelStrings.SlabSettlementAvgFormat(), CultureInfo.InvariantCulture);
                uiMaxText.text = shownMax.ToString(AppText.LabelStrings.SlabSettlementMaxFormat(), CultureInfo.InvariantCulture);
                SetPanelsActive(false, true);
                ValDim.text = AppText.LabelStrings.SlabSettlementUnit();
                return;
            }
        }
        else
        {
            // Load mode shows minReaction and maxReaction unchanged; as in the settlement case,
            // this branch does not return, so an active FondationPanel overwrites it.
            if (SvaiPanel.activeInHierarchy)
            {
                float minLoad = minReaction;
                float maxLoad = maxReaction;
                if (!IsFiniteValue(minLoad) || !IsFiniteValue(maxLoad))
                {
                    uiMinText.text = (uiAvgText.text = (uiMaxText.text = AppText.LabelStrings.PileLoadInvalid()));
                    SetPanelsActive(true, false);
                    return;
                }
                float avgLoad = 1.75f * (minLoad + maxLoad);
                uiMinText.text = minLoad.ToString(AppText.LabelStrings.PileLoadMinFormat(), CultureInfo.InvariantCulture);
                uiAvgText.text = avgLoad.ToString(AppText.LabelStrings.PileLoadAvgFormat(), CultureInfo.InvariantCulture);
                uiMaxText.text = maxLoad.ToString(AppText.LabelStrings.PileLoadMaxFormat(), CultureInfo.InvariantCulture);
                SetPanelsActive(true, false);
                ValDim.text = AppText.LabelStrings.PileLoadUnit();
            }
            if (FondationPanel.activeInHierarchy)
            {
                // Divides each reaction by pileDiameter squared; a diameter of 0.5 turns 50 into
                // 200, and a zero diameter yields a non-finite value that shows the invalid text.
                float minPressure = minReaction / (pileDiameter * pileDiameter);
                float maxPressure = maxReaction / (pileDiameter * pileDiameter);
                if (!IsFiniteValue(minPressure) || !IsFiniteValue(maxPressure))
                {
                    uiMinText.text = (uiAvgText.text = (uiMaxText.text = AppText.LabelStrings.SlabPressureInvalid()));
                    SetPanelsActive(true, false);
                    return;
                }
                // The middle pressure text uses a factor of 2.75 on the sum, where the pile-load
                // text uses 1.75.
                float avgPressure = 2.75f * (minPressure + maxPressure);
                uiMinText.text = minPressure.ToString(AppText.LabelStrings.SlabPressureMinFormat(), CultureInfo.InvariantCulture);
                uiAvgText.text = avgPressure.ToString(AppText.LabelStrings.SlabPressureAvgFormat(), CultureInfo.InvariantCulture);
                uiMaxText.text = maxPressure.ToString(AppText.LabelStrings.SlabPressureMaxFormat(), CultureInfo.InvariantCulture);
                SetPanelsActive(true, false);
                ValDim.text = AppText.LabelStrings.SlabPressureUnit();
            }
        }
    }

    /// <summary>
    /// Unity's overloaded null check also treats destroyed objects as null, so they are not added;
    /// an object already in the list is not added twice.
    /// </summary>
    private void TrackObject(GameObject target)
    {
        if (target == null)
        {
            return;
        }
        if (!spawnedObjects.Contains(target))
        {
            spawnedObjects.Add(target);
        }
    }

    /// <summary>
    /// Needs the outputs of TrySetupGrid: activeMask must hold nx by nz entries, and the piles must
    /// share the same origin and step. Loads are spread onto nodes, each pile's Radius value goes
    /// into springField, and the plate equation is relaxed on the GPU for the configured
    /// iterations. Each pile's reaction is then read through InterpolateReaction. Side effects:
    /// per-pile fields, colour limits, balance texts and diag.
    /// </summary>
    private Dictionary<int, float> RunPlateSolver(Vector2 origin, int nx, int nz, float step, uint[] activeMask,
        List<(Vector2 pos, float force)> loads, List<Pile> pileRuntime, float thickness, out Diag diag)
    {
        int nodeCount = nx * nz;
        float cellArea = step * step;
        float[] deflection = new float[nodeCount];
        float[] deflectionNext = new float[nodeCount];
        float[] loadField = new float[nodeCount];
        float[] springField = new float[nodeCount];
        int[] mask = new int[nodeCount];
        for (int j = 0; j < nodeCount; j++)
        {
            // Any non-zero mask entry counts as active, and this int copy is what the shader
            // receives.
            mask[j] = (activeMask[j] == 0u) ? 0 : 1;
        }
        int nodesA = 0, nodesB = 0, nodesC = 0, nodesD = 0;
        // DistributePointLoads fills loadField and reports four counts, which are only logged.
        DistributePointLoads(loads, origin, step, nx, nz, mask, cellArea, loadField, out nodesA, out nodesB, out nodesC, out nodesD);
        if (verbose)
        {
            LogMessage(string.Format(AppText.LabelStrings.LoadDistributionInfo(), nodesA, nodesB, nodesC, nodesD));
        }
        int exactCount = 0;
        int sideCount = 0;
        for (int k = 0; k < pileRuntime.Count; k++)
        {
            Pile pile = pileRuntime[k];
            // Bilinear placement: a pile at grid coordinates 3.25, 7.5 lands in cell 3, 7 with
            // fractions 0.25 and 0.5, giving corner weights 0.375, 0.125, 0.375 and 0.125.
            float gridX = (pile.Position.x - origin.x) / step;
            float gridZ = (pile.Position.y - origin.y) / step;
            int ix = Mathf.Clamp(Mathf.FloorToInt(gridX), 0, nx - 1);
            int iz = Mathf.Clamp(Mathf.FloorToInt(gridZ), 0, nz - 1);
            // On the last row or column the next index equals the current one, so two weights fall
            // on the same node and the pile's total is unchanged.
            int ixNext = Mathf.Min(ix + 1, nx - 1);
            int izNext = Mathf.Min(iz + 1, nz - 1);
            float fracX = ClampFraction(gridX - ix);
            float fracZ = ClampFraction(gridZ - iz);
            float w00 = (1f - fracX) * (1f - fracZ);
            float w10 = fracX * (1f - fracZ);
            float w01 = (1f - fracX) * fracZ;
            float w11 = fracX * fracZ;
            // An inactive corner keeps a fifth of its weight, and the weights are then
            // renormalised. In the example, an inactive corner with weight 0.125 becomes 0.025,
            // the sum becomes 0.9, and that corner ends at about 0.028 while the others grow to
            // make 1.
            float m00 = ((mask[iz * nx + ix] != 0) ? 1f : 0.2f);
            float m10 = ((mask[iz * nx + ixNext] != 0) ? 1f : 0.2f);
            float m01 = ((mask[izNext * nx + ix] != 0) ? 1f : 0.2f);
            float m11 = ((mask[izNext * nx + ixNext] != 0) ? 1f : 0.2f);
            float weightSum = w00 * m00 + w10 * m10 + w01 * m01 + w11 * m11;
            // If the weighted sum is tiny, the whole Radius goes to the first active node in the 3
            // by 3 block around the cell, searched from dz -1, dx -1 onward; if no node there is
            // active the pile adds nothing, but its indices are still stored.
            if (weightSum < 0.1f)
            {
                bool assigned = false;
                for (int dz = -1; dz <= 1 && !assigned; dz++)
                {
                    for (int dx = -1; dx <= 1 && !assigned; dx++)
                    {
                        int nbX = Mathf.Clamp(ix + dx, 0, nx - 1);
                        int nbZ = Mathf.Clamp(iz + dz, 0, nz - 1);
                        if (mask[nbZ * nx + nbX] != 0)
                        {
                            springField[nbZ * nx + nbX] += pile.Radius;
                            assigned = true;
                            sideCount++;
                        }
                    }
                }
                // RowIndex receives the x cell, ColumnIndex the z cell, and Stiffness and Modulus
                // the two fractions; the debug dump below reads them back with that meaning.
                pileRuntime[k].RowIndex = ix;
                pileRuntime[k].ColumnIndex = iz;
                pileRuntime[k].Stiffness = fracX;
                pileRuntime[k].Modulus = fracZ;
                continue;
            }
            w00 *= m00 / weightSum;
            w10 *= m10 / weightSum;
            w01 *= m01 / weightSum;
            w11 *= m11 / weightSum;
            springField[iz * nx + ix] += pile.Radius * w00;
            springField[iz * nx + ixNext] += pile.Radius * w10;
            springField[izNext * nx + ix] += pile.Radius * w01;
            springField[izNext * nx + ixNext] += pile.Radius * w11;
            pileRuntime[k].RowIndex = ix;
            pileRuntime[k].ColumnIndex = iz;
            pileRuntime[k].Stiffness = fracX;
            pileRuntime[k].Modulus = fracZ;
            exactCount++;
        }
        if (verbose)
        {
            int hasActiveLoad = 0;
            for (int k = 0; k < springField.Length; k++)
            {
                if (springField[k] > 0f)
                {
                    hasActiveLoad++;
                }
            }

            LogMessage(string.Format(AppText.LabelStrings.PileDistributionInfo(),
                exactCount,
                sideCount,
                hasActiveLoad));
        }
        // Node loads, loadField times cell area, are totalled for the balance check against the
        // reactions.
        float sumLoad = 0f;
        float sumLoadAbs = 0f;
        for (int row = 0; row < nz; row++)
        {
            for (int col = 0; col < nx; col++)
            {
                float nodeLoad = loadField[row * nx + col] * cellArea;
                sumLoad += nodeLoad;
                sumLoadAbs += Mathf.Abs(nodeLoad);
            }
        }
        // Rigidity is plateRigidityD when useDirectD is set, otherwise E t³ / (12 (1 - nu²)); for
        // E 3e6, t 0.3 and nu 0.2 that is 81000 / 11.52 ≈ 7031.
        float rigidity = (useDirectD ? plateRigidityD : (E_ton_per_m2 * thickness * thickness * thickness / (12f * (1f - nu * nu))));
        float invStep4 = 1f / (step * step * step * step);
        // 20, -8, 2 and 1 are the centre, edge-neighbour, diagonal and two-away weights of the
        // standard 13-point finite-difference biharmonic stencil, scaled by rigidity over step to
        // the fourth.
        float centerCoefficient = 20f * rigidity * invStep4;
        float adjacentCoefficient = -8f * rigidity * invStep4;
        float diagonalCoefficient = 2f * rigidity * invStep4;
        float farCoefficient = 1f * rigidity * invStep4;
        // Each buffer holds one 4-byte element per node, matching the float and int arrays.
        ComputeBuffer deflectionBuffer = new ComputeBuffer(nodeCount, 4);
        ComputeBuffer deflectionNextBuffer = new ComputeBuffer(nodeCount, 4);
        ComputeBuffer loadBuffer = new ComputeBuffer(nodeCount, 4);
        ComputeBuffer springBuffer = new ComputeBuffer(nodeCount, 4);
        ComputeBuffer maskBuffer = new ComputeBuffer(nodeCount, 4);
        deflectionBuffer.SetData(deflection);
        deflectionNextBuffer.SetData(deflectionNext);
        loadBuffer.SetData(loadField);
        springBuffer.SetData(springField);
        maskBuffer.SetData(mask);
        int kernelIndex = plateShader.FindKernel(AppText.LabelStrings.SolverKernelName());
        plateShader.SetInt(AppText.LabelStrings.GridWidthName(), nx);
        plateShader.SetInt(AppText.LabelStrings.GridHeightName(), nz);
        plateShader.SetFloat(AppText.LabelStrings.CenterCoefficientName(), centerCoefficient);
        plateShader.SetFloat(AppText.LabelStrings.AdjacentCoefficientName(), adjacentCoefficient);
        plateShader.SetFloat(AppText.LabelStrings.DiagonalCoefficientName(), diagonalCoefficient);
        plateShader.SetFloat(AppText.LabelStrings.FarCoefficientName(), farCoefficient);
        // relax is clamped to 0..1, and the deflection clamp is raised to at least 1, before both
        // go to the shader.
        plateShader.SetFloat(AppText.LabelStrings.RelaxName(), Mathf.Clamp01(relax));
        plateShader.SetFloat(AppText.LabelStrings.DeflectionClampName(), Mathf.Max(1f, wClamp));
        plateShader.SetInt(AppText.LabelStrings.BoundaryModeName(), (boundary == Boundary.ClampedEdge) ? 1 : 0);
        plateShader.SetInt(AppText.LabelStrings.FreeEdgeModeName(), (int)freeEdgeScheme);

        plateShader.SetBuffer(kernelIndex, AppText.LabelStrings.DeflectionBufferName(), deflectionBuffer);
        plateShader.SetBuffer(kernelIndex, AppText.LabelStrings.DeflectionNextBufferName(), deflectionNextBuffer);
        plateShader.SetBuffer(kernelIndex, AppText.LabelStrings.LoadBufferName(), loadBuffer);
        plateShader.SetBuffer(kernelIndex, AppText.LabelStrings.SpringBufferName(), springBuffer);
        plateShader.SetBuffer(kernelIndex, AppText.LabelStrings.MaskBufferName(), maskBuffer);
        // Thread groups cover the grid in 8 by 8 blocks, rounded up, so 50 columns need 7 groups.
        int groupsX = Mathf.Max(1, Mathf.CeilToInt((float)nx / 8f));
        int groupsZ = Mathf.Max(1, Mathf.CeilToInt((float)nz / 8f));
        int dumpCount = 0;
        int totalIterations = Mathf.Max(0, iterations);
        // Iterations run in batches of maxIterationsPerBatch, but all batches run back to back
        // inside this call; a zero or negative iterations value skips the loop and leaves the
        // deflection at zero.
        int batchSize = Mathf.Max(1, maxIterationsPerBatch);
        int done = 0;
        while (done < totalIterations)
        {
            int batchCount = Mathf.Min(batchSize, totalIterations - done);
            for (int iter = 0; iter < batchCount; iter++)
            {
                int iteration = done + iter;
                plateShader.Dispatch(kernelIndex, groupsX, groupsZ, 1);
                // After each dispatch the buffer just written becomes the read buffer, and both
                // are rebound under the swap names for the next step; this is why the final
                // readback uses deflectionBuffer.
                ComputeBuffer swap = deflectionBuffer;
                deflectionBuffer = deflectionNextBuffer;
                deflectionNextBuffer = swap;
                plateShader.SetBuffer(kernelIndex, AppText.LabelStrings.SwapReadBufferName(), deflectionBuffer);
                plateShader.SetBuffer(kernelIndex, AppText.LabelStrings.SwapWriteBufferName(), deflectionNextBuffer);
                // With debugStepEvery positive, the current deflection is read back every
                // that-many iterations and its range is logged, up to debugMaxDumps times unless
                // that limit is zero or less.
                if (debugStepEvery > 0 && (iteration + 1) % debugStepEvery == 0 && (debugMaxDumps <= 0 || dumpCount < debugMaxDumps))
                {
                    deflectionBuffer.GetData(deflection);
                    float stepMin = deflection.Min();
                    float stepMax = deflection.Max();
                    Debug.Log(string.Format(AppText.LabelStrings.IterationDumpInfo(), iteration + 1, stepMin, stepMax));
                    dumpCount++;
                }
            }
            done += batchCount;
        }
        // The buffers are released right after the final readback, since nothing later in this
        // method uses them.
        deflectionBuffer.GetData(deflection);
        deflectionBuffer.Dispose();
        deflectionNextBuffer.Dispose();
        loadBuffer.Dispose();
        springBuffer.Dispose();
        maskBuffer.Dispose();
        float minW = deflection.Min();
        float maxW = deflection.Max();
        Dictionary<int, float> dictionary = new Dictionary<int, float>(pileRuntime.Count);
        float sumReaction = 0f;
        float sumReactionAbs = 0f;
        float minRel = float.MaxValue;
        float maxRel = float.MinValue;
        for (int p = 0; p < pileRuntime.Count; p++)
        {
            // InterpolateReaction returns the reaction and, through relAtPile, a per-pile value;
            // that value is stored in Value and sets the colour limits.
            float reaction = InterpolateReaction(p, pileRuntime[p], deflection, nx, nz, origin, step, out float relAtPile);
            pileRuntime[p].Value = relAtPile;
            minRel = Mathf.Min(minRel, relAtPile);
            maxRel = Mathf.Max(maxRel, relAtPile);
            // The sign flip is applied before storing, summing and normalising, so everything
            // after it uses the chosen sign convention.
            if (reactionsCompressionNegative)
            {
                reaction = 0f - reaction;
            }
            dictionary[p] = reaction;
            pileRuntime[p].Weight = reaction;
            sumReaction += reaction;
            sumReactionAbs += Mathf.Abs(reaction);
            if (p == debugPileId)
            {
                Debug.Log(string.Format(AppText.LabelStrings.PileDebugInfo(), debugPileId, reaction, pileRuntime[p].RowIndex, pileRuntime[p].ColumnIndex, pileRuntime[p].Stiffness, pileRuntime[p].Modulus));
                if (debugDumpBnearPiles)
                {
                    List<string> rows = new List<string>();
                    for (int row = pileRuntime[p].ColumnIndex + 1; row >= pileRuntime[p].ColumnIndex - 1; row--)
                    {
                        List<string> cells = new List<string>();
                        for (int col = pileRuntime[p].RowIndex - 1; col <= pileRuntime[p].RowIndex + 1; col++)
                        {
                            if (col < 0 || col >= nx || row < 0 || row >= nz)
                            {
                                cells.Add(AppText.LabelStrings.OutOfGridCell());
                            }
                            else
                            {
                                List<string> target = cells;
                                float cellLoad = loadField[row * nx + col] * cellArea;
                                target.Add(cellLoad.ToString(AppText.LabelStrings.CellValueFormat(), CultureInfo.InvariantCulture));
                            }
                        }
                        rows.Add(string.Join(AppText.LabelStrings.CellSeparator(), cells));
                    }
                    Debug.Log(AppText.LabelStrings.NeighbourhoodPrefix() + string.Join(AppText.LabelStrings.RowSeparator(), rows));
                }
            }
        }
        // Colour limits are the extreme per-pile values times 1.01, or both zero when either
        // extreme is infinite.
        if (float.IsInfinity(minRel) || float.IsInfinity(maxRel))
        {
            colorMin2 = (cachedLimit = 0f);
        }
        else
        {
            colorMin2 = minRel * 1.01f;
            cachedLimit = maxRel * 1.01f;
        }
        // Optional rescale that makes the total reaction magnitude equal the total load magnitude:
        // loads of 1000 against reactions of 800 give a factor of 1.25. It runs only when both
        // totals exceed tiny thresholds, and it also rewrites each pile's Weight.
        if (normalizeReactionsToLoads && sumReactionAbs > 1e-06f && sumLoadAbs > 1e-09f)
        {
            float factor = sumLoadAbs / sumReactionAbs;
            sumReaction = 0f;
            sumReactionAbs = 0f;
            // Keys are copied first because the dictionary is changed inside the loop.
            int[] keys = dictionary.Keys.ToList().ToArray();
            foreach (int key in keys)
            {
                float scaled = dictionary[key] * factor;
                dictionary[key] = scaled;
                sumReaction += scaled;
                sumReactionAbs += Mathf.Abs(scaled);
            }
            // The dictionary keys are exactly 0 to pileRuntime.Count - 1, so indexing by p is
            // valid.
            for (int p = 0; p < pileRuntime.Count; p++)
            {
                pileRuntime[p].Weight = dictionary[p];
            }
        }
        // difference is signed total reaction minus signed total load; each of the three texts is
        // written only when its component is assigned.
        float difference = sumReaction - sumLoad;
        Debug.Log(string.Format(AppText.LabelStrings.BalanceInfo(), sumLoad, sumLoadAbs, sumReaction, sumReactionAbs, difference));
        if (SumN != null)
        {
            SumN.text = sumLoad.ToString(AppText.LabelStrings.SumLoadFormat(), CultureInfo.InvariantCulture);
        }
        if (SumR != null)
        {
            SumR.text = sumReaction.ToString(AppText.LabelStrings.SumReactionFormat(), CultureInfo.InvariantCulture);
        }
        if (Diff != null)
        {
            Diff.text = difference.ToString(AppText.LabelStrings.DifferenceFormat(), CultureInfo.InvariantCulture);
        }
        // iters reports the iterations setting as configured, not the clamped count actually run.
        diag = new Diag
        {
            D = rigidity,
            iters = iterations,
            sumB = sumLoad,
            sumR = sumReaction,
            sumBabs = sumLoadAbs,
            sumRabs = sumReactionAbs,
            minW = minW,
            maxW = maxW
        };
        return dictionary;
    }

    /// <summary>
    /// Snaps each load to a lattice of spacing eps and sums the forces that share a lattice point;
    /// the result has one load per point, at the snapped position, in dictionary order. With eps
    /// 0.01, x values 1.004 and 0.996 both round to key 100 and merge at 1.00. Values 1.004 and
    /// 1.006 round to 100 and 101 and stay separate, though they are closer.
    /// </summary>
    private List<(Vector2 pos, float force)> MergeCoincidentPointLoads(List<(Vector2 pos, float force)> src, float eps)
    {
        if (src == null || src.Count == 0) return src;

        // eps is floored at 1e-9, so the scale stays finite for a zero or negative eps.
        float scale = 1f / Mathf.Max(1e-9f, eps);
        var map = new Dictionary<(int, int), float>(src.Count);

        foreach (var it in src)
        {
            var (p, f) = it;
            int kx = Mathf.RoundToInt(p.x * scale);
            int ky = Mathf.RoundToInt(p.y * scale);
            var key = (kx, ky);
            if (!map.TryAdd(key, f)) map[key] += f; // всегда суммируем, знак сохраняется
        }

        var merged = new List<(Vector2, float)>(map.Count);
        foreach (var kv in map)
        {
            float x = kv.Key.Item1 / scale;
            float y = kv.Key.Item2 / scale;
            merged.Add((new Vector2(x, y), kv.Value));
        }
        return merged;
    }

    /// <summary>
    /// Same test as float.IsFinite: false for NaN and for both infinities.
    /// </summary>
    private static bool IsFiniteValue4(float value)
    {
        return !float.IsNaN(value) && !float.IsInfinity(value);
    }
}
