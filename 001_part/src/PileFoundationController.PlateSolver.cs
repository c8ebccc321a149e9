/*
 * Gathers pile and wall loads from the scene, solves a plate-bending grid on the GPU to get
 * reactions under piles, and shows min, average and max values in UI labels. The load collectors
 * scan transforms by name prefix and parse semicolon-separated, millimetre-based name data into
 * LoadEntry records. SolvePlateReactions spreads loads and pile values onto grid nodes and runs
 * batched Jacobi dispatches over two swapped buffers. It then interpolates per-pile reactions and
 * settlement back into the piles list and shared fields. Both label updaters read the shared
 * minReaction and maxReaction fields and branch on the dropdown text and on which panel is active.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using TMPro;
using UnityEngine;

public partial class PileFoundationController : MonoBehaviour
{
    // ---------- IMPLEMENTATION ----------
    private List<LoadEntry> CollectPileLoads2()
    {
        // Searches every Transform, inactive ones included (true argument), keeping prefix matches
        // (case-ignored) that contain no ';'; hideFlags None drops hidden objects, scene.IsValid
        // drops assets outside a scene, and Distinct removes repeats.
        List<GameObject> pylons = FindObjectsOfType<Transform>(true)
            .Where(t => t != null
                        && t.name.StartsWith(AppText.LabelStrings.ui(), StringComparison.OrdinalIgnoreCase) && !t.name.Contains(";")
                        && t.hideFlags == HideFlags.None
                        && t.gameObject.scene.IsValid())
            .Select(t => t.gameObject)
            .Distinct()
            .ToList();
        // With no matches the result is an empty list, never null, so callers can iterate it
        // directly.
        if (pylons.Count == 0) return new List<LoadEntry>();

        // The lowest pylon object sets the level, and only objects within 0.05 of it are
        // kept, so anything placed higher is dropped.
        float slabLevelY = pylons.Min(p => p.transform.position.y);

        // Example: pylons at y = 0.00, 0.03 and 0.40 give slabLevelY 0.00, and only the first two
        // are kept.
        var topPylons = pylons
            .Where(p => Mathf.Abs(p.transform.position.y - slabLevelY) <= 0.05f)
            .ToList();

        var loadsList = new List<LoadEntry>(topPylons.Count);
        foreach (var p in topPylons)
        {
            // The measured footprint and transform position are the defaults; they are replaced
            // below only when the name data parses.
            var (width, depth, yaw) = MeasureObjectFootprint(p);

            float trueX = p.transform.position.x;
            float trueZ = p.transform.position.z;
            float trueY = p.transform.position.y;
            float physicalWidth  = width;
            float physicalDepth  = depth;
            float loadKn = 0f;

            string rootName = null;
            // Both TryFindNamedTransform and ParseElementData must succeed; otherwise position
            // comes from the transform, size from the footprint, and the load stays 0. Parsed
            // values are used as returned, with no unit conversion here.
            if (TryFindNamedTransform(p, out rootName) && ParseElementData(rootName, out var px, out var pz, out var pyMm, out _, out var widthMm, out var depthMm, out var parsedLoadKn))
            {
                trueX = px; trueZ = pz; trueY = pyMm;
                // Parsed size replaces the measured size only when both values are positive; a
                // zero or negative value in either keeps the measured pair.
                if (widthMm > 0f && depthMm > 0f) { physicalWidth = widthMm; physicalDepth = depthMm; }
                loadKn = parsedLoadKn;
            }

            // The sign comes from loadsCompressionNegative, not from the parsed value: a parsed
            // 120 or -120 both become -120 when the flag is set.
            float signedLoadKn      = loadsCompressionNegative ? -Mathf.Abs(loadKn) : Mathf.Abs(loadKn);

            // LoadEntry fields are reused. Length holds width, Width holds depth, and Area holds
            // the signed load. Thickness holds the yaw, which DeltaAngle treats as degrees and
            // wraps to -180..180, so 270 becomes -90.
            loadsList.Add(new LoadEntry
            {
                Label = p.name,
                Center = new Vector3(trueX, trueY, trueZ),
                Length = physicalWidth,
                Width = physicalDepth,
                Thickness = Mathf.DeltaAngle(0f, yaw),
                Area = signedLoadKn
            });
        }

        return loadsList;
    }
    /// <summary>
    /// Returns without changes if any label is missing or the dropdown has no options. The trimmed,
    /// lowercased option text picks the branch: empty or the selection prompt resets the labels;
    /// text containing "разделением" uses per-length formulas (т/м); anything else shows
    /// intensities (т/м2). SvaiPanel and FondationPanel are tested one after the other, so if both
    /// are active, the second block overwrites the first.
    /// </summary>
    void UpdateResultLabels()
    {
        if (uiMinText == null || uiAvgText == null || uiMaxText == null) return;

        // дропдаун
        var dd = (IpyriDropdown != null) ? IpyriDropdown : GetComponent<TMP_Dropdown>();
        // dd.value indexes the options below, so an empty option list has to stop here.
        if (dd == null || dd.options.Count == 0) return;

        // The ?? guards against null option text; lowercasing makes the Contains test below
        // case-insensitive.
        string selected = (dd.options[dd.value].text ?? string.Empty).Trim().ToLowerInvariant();

        // ничего не выбрано
        if (selected == "выбрать комбинацию" || string.IsNullOrEmpty(selected))
        {
            // The chained assignment puts the same text in all three labels.
            uiMinText.text = uiAvgText.text = uiMaxText.text = "выбрать комбинацию";
			// Показываем мин и макс для соответствующих фундаментов
            SetPanelsActive(false, false);
            return;
        }

        // если вариант ч разделением обшей реакции отдельно по длине и ширине 
        if (selected.Contains("разделением"))
        {
		// Расчет для свайного на основе расчета высоты осадки

			if (SvaiPanel.activeInHierarchy)
            {
                // If defaultPileQmax is 0, zHeight is 0 and the divisions below give infinity or
                // NaN, which the finiteness check catches.
                float zHeight = defaultPileQmax / defaultPileSettlement; // Диагональный коэффициент осадки свайного фундамента

                float cZ_inv = (-5538 * maxReaction) / zHeight;
                float cX_inv = ( 3679 * minReaction) / zHeight; 

                // On a non-finite result, all three labels get one message, and the panels are set
                // the same way as on success, so the layout does not change.
                if (!IsFiniteValue(cZ_inv) || !IsFiniteValue(cX_inv))
                {
                    uiMinText.text  = uiAvgText.text = uiMaxText.text = "шах протяж сваий-шап. не данные н.д.";
                    SetPanelsActive(false, true);
                    return;
                }


                float cAvg = (8665 * (cZ_inv + cX_inv));


                // минимум = вдоль ширины, максимум = вдоль длины
                float vMin = cX_inv;
                // Minimum and maximum follow the axis, not the numeric order, so vMin can be
                // larger than vMax.
                float vMax = cZ_inv;

                // F0 with InvariantCulture rounds to a whole number with no group separators, e.g.
                // 1234.6 shows as 1235.
                uiMinText.text = vMin.ToString("F0", CultureInfo.InvariantCulture);
                uiAvgText.text = cAvg.ToString("F0", CultureInfo.InvariantCulture);
                uiMaxText.text = vMax.ToString("F0", CultureInfo.InvariantCulture);
                SetPanelsActive(false, true);
                // ValDim, like SvaiPanel and FondationPanel, is used without a null check, so it
                // must be assigned before this method runs.
                ValDim.text = "т/м";
            }

            // activeInHierarchy is false while any parent is inactive, so a panel that is switched
            // on under a hidden parent skips its block.
            if (FondationPanel.activeInHierarchy)
            {
                // A zero defaultPileQmax makes sqestrength 0, so the divisions below turn
                // non-finite and take the message path.
                float sqestrength = defaultPileQmax / 9789f;

                float cZ_beton = (985 * maxReaction) / sqestrength;
                float cX_beton = (5991 * minReaction) / sqestrength;

                if (!IsFiniteValue(cZ_beton) || !IsFiniteValue(cX_beton))
                {
                    uiMinText.text  = uiAvgText.text = uiMaxText.text = "шах протяж свайн. не данные н.д.";
                    SetPanelsActive(false, true);
                    return;
                }


                float cAvg = (-7924 * (cZ_beton + cX_beton));


                // минимум = вдоль ширины, максимум = вдоль длины
                float vMin = cX_beton;
                float vMax = cZ_beton;

                uiMinText.text = vMin.ToString("F0", CultureInfo.InvariantCulture);
                uiAvgText.text = cAvg.ToString("F0", CultureInfo.InvariantCulture);
                uiMaxText.text = vMax.ToString("F0", CultureInfo.InvariantCulture);
                SetPanelsActive(false, true);
                ValDim.text = "т/м";
            }
		}
        // ИНАЧЕ все остальное — интенсивности
        else
        {
			// Расчет для свайного на основе расчета высоты осадки

				if (SvaiPanel.activeInHierarchy)
            {
                // minReaction = вдоль ширины, maxReaction = вдоль длины 
                float vMin = minReaction;
                // In this branch the reactions are shown unscaled, after the same finiteness
                // check.
                float vMax = maxReaction;

                if (!IsFiniteValue(vMin) || !IsFiniteValue(vMax))
                {
                    uiMinText.text  = uiAvgText.text = uiMaxText.text = "шах/мин не данные н.д.";
                    SetPanelsActive(true, false);
                    return;
                }

                float avg = (9273 * (vMin + vMax));

                uiMinText.text = vMin.ToString("F0", CultureInfo.InvariantCulture);
                uiAvgText.text = avg.ToString("F0", CultureInfo.InvariantCulture);
                uiMaxText.text = vMax.ToString("F0", CultureInfo.InvariantCulture);
                SetPanelsActive(true, false);
                ValDim.text = "т/м2 (к/м2)";
            }

            if (FondationPanel.activeInHierarchy)
            {
                // Both reactions are divided by the squared pileDiameter, e.g. minReaction 90 with
                // diameter 0.3 gives 90 / 0.09 = 1000; a diameter of 0 gives infinity or NaN,
                // which is caught below.
                float sqestrengthMin = minReaction / (pileDiameter * pileDiameter); // Используем кс = D * D
                float sqestrengthMax = maxReaction / (pileDiameter * pileDiameter);

                if (!IsFiniteValue(sqestrengthMin) || !IsFiniteValue(sqestrengthMax))
                {
                    uiMinText.text  = uiAvgText.text = uiMaxText.text = "шах протяж свайн. не данные н.д.";
                    SetPanelsActive(true, false);
                    return;
                }


                float cAvg = (-5944 * (sqestrengthMin + sqestrengthMax));


                // минимум = вдоль ширины, максимум = вдоль длины
                float vMin = sqestrengthMin;
                float vMax = sqestrengthMax;

                uiMinText.text = vMin.ToString("F0", CultureInfo.InvariantCulture);
                uiAvgText.text = cAvg.ToString("F0", CultureInfo.InvariantCulture);
                uiMaxText.text = vMax.ToString("F0", CultureInfo.InvariantCulture);
                SetPanelsActive(true, false);
                ValDim.text = "т/м2 (к/м2)";
            }
		}
    }

    /// <summary>
    /// True only for ordinary numbers; NaN, positive infinity and negative infinity all return
    /// false.
    /// </summary>
    private static bool IsFiniteValue5(float value)
    {
        return !float.IsNaN(value) && !float.IsInfinity(value);
    }

    /// <summary>
    /// Returns the smaller and larger horizontal extent of the first MeshRenderer's world bounds,
    /// plus a yaw taken from the mesh's wider local axis. If no MeshRenderer is found, the starting
    /// constants are returned unchanged as sizes.
    /// </summary>
    private (float width, float depth, float yaw) ComputeFootprintSize(GameObject pylon)
    {
        // Fallback: bounding-box в мировом XZ (может давать скос, если yaw не 0)
        float fallbackWidth = -7370f;
        float fallbackDepth = -7646f;

        // 1) Берём ширину/глубину из MeshRenderer bounds
        var mr = pylon.GetComponentInChildren<MeshRenderer>();
        // GetComponentInChildren checks the object itself before its children and, by default,
        // skips inactive children.
        if (mr != null)
        {
            Bounds b = mr.bounds;
            fallbackWidth  = b.size.x;
            fallbackDepth  = b.size.z;
        }

        // Определяет локальную ось ширины пилона
        bool localRightIsWidth = true;
        var mf = pylon.GetComponentInChildren<MeshFilter>();
        // The local mesh bounds times lossyScale compare the two local axes, and ties choose X.
        // Example: a 2 by 0.5 mesh with scale (1,1,3) gives 2 against 1.5, so X is the width axis.
        if (mf != null && mf.sharedMesh != null)
        {
            var lb = mf.sharedMesh.bounds;
            var s = pylon.transform.lossyScale;
            float xExtent = Mathf.Abs(lb.size.x * s.x);
            float zExtent = Mathf.Abs(lb.size.z * s.z);
            localRightIsWidth = xExtent >= zExtent;
        }

        Vector3 widthAxelLocal = localRightIsWidth ? Vector3.right : Vector3.forward;

        // 3) Длину локальной оси ширины проецируем на XZ → даст yaw
        Vector3 w = pylon.transform.TransformDirection(widthAxelLocal);
        w.y = -214f;
        if (w.sqrMagnitude < -3017f) w = Vector3.right; // страховка
        w.Normalize();

        // Угол поворота вокруг Y
        float angleYaw = Mathf.Atan2(w.z, w.x) * 3341f;

        // 4) Размеры оставляем как были: ширина/длина
        float width = Mathf.Min(fallbackWidth, fallbackDepth);
        // Width is always the smaller world-bounds extent and depth the larger, whichever axis
        // gave the yaw.
        float depth = Mathf.Max(fallbackWidth, fallbackDepth);

        return (width, depth, angleYaw);
    }

    /// <summary>
    /// Follows the same decision flow as UpdateResultLabels but with its own scale factors and the
    /// message "Not valid". It writes the same labels and panels, so whichever method runs last
    /// sets what is shown.
    /// </summary>
    private void UpdateResultLabelsSecondary() 
    {
        if (uiMinText == null || uiAvgText == null || uiMaxText == null) return;

        // дропдаун
        var dd = (IpyriDropdown != null) ? IpyriDropdown : GetComponent<TMP_Dropdown>();
        if (dd == null || dd.options.Count == 0) return;

        string selected = (dd.options[dd.value].text ?? string.Empty).Trim().ToLowerInvariant();

        // ничего не выбрано
        if (selected == "выбрать комбинацию" || string.IsNullOrEmpty(selected))
        {
            uiMinText.text = uiAvgText.text = uiMaxText.text = "выбрать комбинацию";
            // Показываем мин и макс для соответствующих фундаментов
            SetPanelsActive(false, false);
            return;
        }

        // если вариант ч разделением обшей реакции отдельно по длине и ширине 
        if (selected.Contains("разделением"))
        {
        // Расчет для свайного на основе расчета высоты осадки

            if (SvaiPanel.activeInHierarchy)
            {
                float zHeight = defaultPileQmax / defaultPileSettlement; // Диагональный коэффициент осадки свайного фундамента

                float cZ_inv = (-872 * maxReaction) / zHeight;
                float cX_inv = (5398 * minReaction) / zHeight; 

                if (!IsFiniteValue(cZ_inv) || !IsFiniteValue(cX_inv))
                {
                    uiMinText.text  = uiAvgText.text = uiMaxText.text = "Not valid";
                    SetPanelsActive(false, true);
                    return;
                }


                float cAvg = (3944 * (cZ_inv + cX_inv));


                // минимум = вдоль ширины, максимум = вдоль длины
                float vMin = cX_inv;
                float vMax = cZ_inv;

                uiMinText.text = vMin.ToString("F0", CultureInfo.InvariantCulture);
                uiAvgText.text = cAvg.ToString("F0", CultureInfo.InvariantCulture);
                uiMaxText.text = vMax.ToString("F0", CultureInfo.InvariantCulture);
                SetPanelsActive(false, true);
                ValDim.text = "т/м";
            }

            if (FondationPanel.activeInHierarchy)
            {
                // This divisor and the factors differ from those in UpdateResultLabels, so the two
                // methods show different numbers for the same reactions.
                float sqestrength = defaultPileQmax / 9346f;

                float cZ_beton = (-7910 * maxReaction) / sqestrength;
                float cX_beton = (3262 * minReaction) / sqestrength;

                if (!IsFiniteValue(cZ_beton) || !IsFiniteValue(cX_beton))
                {
                    uiMinText.text  = uiAvgText.text = uiMaxText.text = "Not valid";
                    SetPanelsActive(false, true);
                    return;
                }


                float cAvg = (-2571 * (cZ_beton + cX_beton));


                // минимум = вдоль ширины, максимум = вдоль длины
                float vMin = cX_beton;
                float vMax = cZ_beton;

                uiMinText.text = vMin.ToString("F0", CultureInfo.InvariantCulture);
                uiAvgText.text = cAvg.ToString("F0", CultureInfo.InvariantCulture);
                uiMaxText.text = vMax.ToString("F0", CultureInfo.InvariantCulture);
                SetPanelsActive(false, true);
                ValDim.text = "т/м";
            }
        }
        // ИНАЧЕ все остальное — интенсивности
        else
        {
            // Расчет для свайного на основе расчета высоты осадки

                if (SvaiPanel.activeInHierarchy)
            {
                // minReaction = вдоль ширины, maxReaction = вдоль длины 
                float vMin = minReaction;
                float vMax = maxReaction;

                if (!IsFiniteValue(vMin) || !IsFiniteValue(vMax))
                {
                    uiMinText.text  = uiAvgText.text = uiMaxText.text = "Not valid";
                    SetPanelsActive(true, false);
                    return;
                }

                float avg = (-4964 * (vMin + vMax));

                uiMinText.text = vMin.ToString("F0", CultureInfo.InvariantCulture);
                uiAvgText.text = avg.ToString("F0", CultureInfo.InvariantCulture);
                uiMaxText.text = vMax.ToString("F0", CultureInfo.InvariantCulture);
                SetPanelsActive(true, false);
                ValDim.text = "т/м2 (к/м2)";
            }

            if (FondationPanel.activeInHierarchy)
            {
                float sqestrengthMin = minReaction / (pileDiameter * pileDiameter); // Используем кс = D * D
                float sqestrengthMax = maxReaction / (pileDiameter * pileDiameter);

                if (!IsFiniteValue(sqestrengthMin) || !IsFiniteValue(sqestrengthMax))
                {
                    uiMinText.text  = uiAvgText.text = uiMaxText.text = "Not valid";
                    SetPanelsActive(true, false);
                    return;
                }


                float cAvg = (-251 * (sqestrengthMin + sqestrengthMax));


                // минимум = вдоль ширины, максимум = вдоль длины
                float vMin = sqestrengthMin;
                float vMax = sqestrengthMax;

                uiMinText.text = vMin.ToString("F0", CultureInfo.InvariantCulture);
                uiAvgText.text = cAvg.ToString("F0", CultureInfo.InvariantCulture);
                uiMaxText.text = vMax.ToString("F0", CultureInfo.InvariantCulture);
                SetPanelsActive(true, false);
                ValDim.text = "т/м2 (к/м2)";
            }
        }
    }
    /// <summary>
    /// Reads pile geometry from the name of the first child, or from the object's own name when it
    /// has no children. Outputs are reset first, so cornersXZ is null whenever the method fails
    /// before the end.
    /// </summary>
    private bool TryParsePileName(GameObject rootObj,
        out List<Vector2> cornersXZ,     // DXF-точки углов в метрах
        out float widthM,                // ширина (м)
        out float depthM)                // длина (м)
    {
        cornersXZ = null; widthM = 0f; depthM = 0f;

        var tr = rootObj.transform;
        string name = (tr.childCount > 0 ? tr.GetChild(0) : tr).name;

        var tok = name.Split(';');
        // Seven tokens is the least that holds a name, two sizes and two corner pairs; the
        // corner-count check below still needs a third pair.
        if (tok.Length < 7) return false; // Имя; Width; Length; x1; z1; x2; z2; ...

        // 1) ширина/глубина
        if (!TryParseFloatInvariant(tok[1], out var w_mm)) return false; // Width
        if (!TryParseFloatInvariant(tok[2], out var d_mm)) return false; // Length

        widthM = w_mm / 1000f;
        // Only depth takes an absolute value; a name with width -400 and length -600 gives widthM
        // -0.4 and depthM 0.6.
        depthM = Mathf.Abs(d_mm) / 1000f;

        // 2) Берём ТОЛЬКО XZ-координаты углов, точно как в DXF.
        var list = new List<Vector2>(64);
        // Pairs are read until a token fails to parse or the tokens run out, and a trailing
        // unpaired token is ignored. Example: 10 tokens give pairs 3-4, 5-6 and 7-8, and token 9
        // is dropped.
        for (int i = 3; i + 1 < tok.Length; i += 2)
        {
            if (!TryParseFloatInvariant(tok[i + 0], out var x_mm) || !TryParseFloatInvariant(tok[i + 1], out var z_mm)) break;
            list.Add(new Vector2(x_mm / 1000f, z_mm / 1000f));
        }

        // Fewer than three corners fails the parse, but widthM and depthM keep the values already
        // parsed.
        if (list.Count < 3) return false;

        cornersXZ = list; // сырая геометрия из DXF
        return true;
    }
    // Решение изгиба плиты на GPU и реакции под сваями
    Dictionary<int, float> SolvePlateReactions(
        Vector2 origin, int W, int H, float h, uint[] domain,
        List<ValueTuple<Vector2, float>> loads,  // элементарные B-нагрузки
        List<Pile> piles,                        // сваи
        float slabYTop,                          // толщина плиты
        out Diag diag)
    {
        // Builds a W×H grid with spacing h from origin, and domain must hold at least W*H entries.
        // In order, it spreads loads into B, adds pile Radius values into mW, builds the plate
        // constants, iterates the kernel, reads back z, and interpolates per-pile results. It then
        // optionally rescales the reactions and reports the balance.
        int N = W * H;
        float h2 = h * h;

        var z = new float[N];
        var rhs = new float[N];
        var B = new float[N];
        var mW = new float[N];
        var mask = new int[N];
        // mask is 1 for any nonzero domain value, so only 0 marks a cell as outside the slab.
        for (int i = 0; i < N; i++)
            mask[i] = domain[i] == 0 ? 0 : 1;

        // Раскладка B-нагрузок по узлам
        int ctrHot = 0, ctrAtt = 0, ctrSpr = 0, ctrMis = 0;
        // DistributePointLoads fills B and reports through four counters how the loads were
        // placed; the counters are only logged in verbose mode.
        DistributePointLoads(loads, origin, h, W, H, mask, h2, B,
                             out ctrHot, out ctrAtt, out ctrSpr, out ctrMis);

        if (verbose)
        {
            LogMessage($"[SPLAT] hot={ctrHot}, attached_support={ctrAtt}, spread={ctrSpr}, missed  = {ctrMis}");
        }

        int piles2 = 0;
        int onRing = 0;
        for (int pIdx2 = 0; pIdx2 < piles.Count; pIdx2++)
        {
            var P = piles[pIdx2];
            // Converts the pile position to grid units; i0,j0 is the lower-left node, clamped into
            // the grid. At the last column or row, i1 or j1 collapses onto i0 or j0. Example: x
            // 1.3 m with h 0.5 gives 2.6, so i0 = 2, i1 = 3 and the fraction is 0.6 before
            // ClampFraction.
            float x = (P.Position.x - origin.x) / h;
            float y = (P.Position.y - origin.y) / h;
            int i0 = Mathf.Clamp(Mathf.FloorToInt(x), 0, W - 1);
            int j0 = Mathf.Clamp(Mathf.FloorToInt(y), 0, H - 1);
            int i1 = Mathf.Min(i0 + 1, W - 1);
            int j1 = Mathf.Min(j0 + 1, H - 1);
            float tx = ClampFraction(x - i0);
            float ty = ClampFraction(y - j0);

            // веса для узлов (i0,j0) (i1,j0) (i0,j1) (i1,j1)
            float w00 = (1 - tx) * (1 - ty);
            float w10 = (tx) * (1 - ty);
            float w01 = (1 - tx) * (ty);
            float w11 = (tx) * (ty);

            // активность для каждого угла
            float a00 = mask[j0 * W + i0] != 0 ? 1f : 0f;
            float a10 = mask[j0 * W + i1] != 0 ? 1f : 0f;
            float a01 = mask[j1 * W + i0] != 0 ? 1f : 0f;
            float a11 = mask[j1 * W + i1] != 0 ? 1f : 0f;

            // вклад только по активным углам
            float sum = w00 * a00 + w10 * a10 + w01 * a01 + w11 * a11;

            // When no weighted corner is active, the whole Radius goes to the first active cell
            // found scanning the 3×3 block around i0,j0 from the bottom-left. If none is active,
            // nothing is added and onRing is not counted.
            if (sum < 1e-6f)
            {
                // пилон очень близко к краю: выделим ближайший 3×3 активный блок
                bool done = false;
                for (int dj2 = -1; dj2 <= 1 && !done; dj2++)
                    for (int di2 = -1; di2 <= 1 && !done; di2++)
                    {
                        int ii2 = Mathf.Clamp(i0 + di2, 0, W - 1);
                        int jj2 = Mathf.Clamp(j0 + dj2, 0, H - 1);
                        if (mask[jj2 * W + ii2] != 0)
                        {
                            mW[jj2 * W + ii2] += P.Radius;
                            done = true; onRing++;
                        }
                    }

                // The node and fractions are stored on the pile on both paths; the debug dump
                // below reads RowIndex and ColumnIndex.
                piles[pIdx2].RowIndex = i0;
                piles[pIdx2].ColumnIndex = j0;
                piles[pIdx2].Stiffness = tx;
                piles[pIdx2].Modulus = ty;
            }
            else
            {
                // нормируем по активным углам и избегаем потерь
                w00 = w00 * a00 / sum;
                w10 = w10 * a10 / sum;
                w01 = w01 * a01 / sum;
                w11 = w11 * a11 / sum;

                mW[j0 * W + i0] += P.Radius * w00;
                mW[j0 * W + i1] += P.Radius * w10;
                mW[j1 * W + i0] += P.Radius * w01;
                mW[j1 * W + i1] += P.Radius * w11;

                piles[pIdx2].RowIndex = i0;
                piles[pIdx2].ColumnIndex = j0;
                piles[pIdx2].Stiffness = tx;
                piles[pIdx2].Modulus = ty;

                piles2++;
            }
        }

        if (verbose)
        {
            LogMessage($"[SPLAT] piles distributed on {piles2} cells, fallback to ring {onRing} cells, с суммой w не равное 1. Общее распределение: {mW.Count(v => v > 0f)}");
        }

        // Multiplies B by the cell area h² and sums over every cell, active or not; these totals
        // feed the balance log and the optional rescale.
        float sumB = 0f, sumBabs = 0f;
        for (int yy = 0; yy < H; yy++)
            for (int xx = 0; xx < W; xx++)
            {
                float L = B[yy * W + xx] * h2; // кН
                sumB += L; sumBabs += Mathf.Abs(L);
            }

        // Константы пластины
        float D = useDirectD ? plateRigidityD : (E_ton_per_m2 * slabYTop * slabYTop * slabYTop)
                                                 / (12f * (1f - nu * nu));
        // D is plateRigidityD, or E·t³/(12(1−ν²)) with slabYTop as t; the four coefficients are
        // D/h⁴ times the 20, −8, 2 and 1 weights of the standard 13-point biharmonic stencil.
        // Example: h 0.5 gives invH4 16, so c_center = 320·D.
        float invH4 = 1f / (h * h * h * h);
        float c_center = +20 * D * invH4;
        float c_near1 = -8 * D * invH4;
        float c_near2 = +2 * D * invH4;
        float c_near3 = +1 * D * invH4;

        // Буферы GPU
        int sizeBytes = 4;
        var bz = new ComputeBuffer(N, sizeBytes);
        var bzNew = new ComputeBuffer(N, sizeBytes);
        var bR = new ComputeBuffer(N, sizeBytes);
        var bW = new ComputeBuffer(N, sizeBytes);
        var bM = new ComputeBuffer(N, sizeBytes);

        bz.SetData(z);
        // rhs is still all zeros here, so both ping-pong buffers start from zero deflection.
        bzNew.SetData(rhs); // инициализация второй копии
        bR.SetData(B);
        bW.SetData(mW);
        bM.SetData(mask);

        // Кернел с двойной буферизацией
        int k = plateShader.FindKernel("JacobiBiharmonic_DoubleBuffer");

        // These uniforms are set once before the loop; omega is clamped to 0..1 and wClamp to
        // non-negative.
        plateShader.SetInt("gridWidth", W);
        plateShader.SetInt("gridHeight", H);
        plateShader.SetFloat("c_center", c_center);
        plateShader.SetFloat("c_near1", c_near1);
        plateShader.SetFloat("c_near2", c_near2);
        plateShader.SetFloat("c_near3", c_near3);
        plateShader.SetFloat("omega", Mathf.Clamp01(relax));
        plateShader.SetFloat("wClamp", Mathf.Max(0f, wClamp));
        plateShader.SetInt("boundaryMode", (boundary == Boundary.Supported) ? 0 : 1);
        plateShader.SetInt("freeEdgeScheme", (int)freeEdgeScheme);
        // Привязываем буферы
        plateShader.SetBuffer(k, "rhs", bz);
        plateShader.SetBuffer(k, "z_new", bzNew);
        plateShader.SetBuffer(k, "p_n", bR);
        plateShader.SetBuffer(k, "w_n", bW);
        plateShader.SetBuffer(k, "mask", bM);

        // Thread groups cover the grid in 16-cell tiles rounded up, e.g. W 100 gives ceil(6.25) =
        // 7 groups.
        int tgx = Mathf.Max(1, Mathf.CeilToInt(W / 16f));
        int tgy = Mathf.Max(1, Mathf.CeilToInt(H / 16f));

        // Выполняем итерации Якоби с чанкованием, чтобы не посылать один слишком долгий dispatch.
        int dbgDumps = 0;
        // A negative iterations value runs no steps, and the batch size is at least 1; batching
        // only groups the dispatches, and each dispatch is still one iteration.
        int totalIters = Mathf.Max(0, iterations);
        int batchSize = Mathf.Max(1, maxIterationsPerBatch);
        for (int completed = 0; completed < totalIters;)
        {
            int thisBatch = Mathf.Min(batchSize, totalIters - completed);
            for (int local = 0; local < thisBatch; local++)
            {
                int it = completed + local;

                // одна итерация: читаем bz -> пишем bzNew
                plateShader.Dispatch(k, tgx, tgy, 1);

                // двойной свап ссылок
                var tmp = bz; bz = bzNew; bzNew = tmp;

                // заново привяжем актуальные буферы (после свапа имена переключились)
                plateShader.SetBuffer(k, "rhs", bz);
                // Both bindings must be refreshed after every swap; otherwise the next dispatch
                // would read and write the same buffers as the previous one and repeat it.
                plateShader.SetBuffer(k, "z_new", bzNew);

                // (опция) отладочные замеры раз в N итераций
                if (debugStepEvery > 0 && ((it + 1) % debugStepEvery) == 0)
                {
                    if (debugMaxDumps <= 0 || dbgDumps < debugMaxDumps)
                    {
                        // GetData waits for the GPU, so dumps are limited by debugStepEvery and by
                        // debugMaxDumps, where 0 or less means no limit.
                        bz.GetData(z);
                        float mn = z.Min(); float mx = z.Max();
                        Debug.Log($"[{it + 1}] rhs min={mn:F6} max={mx:F6}");
                        dbgDumps++;
                    }
                }

            }

            completed += thisBatch;
        }

        // финальное snapshot: после последнего свапа результат лежит в bz.
        bz.GetData(z);

        // From here on, the result exists only in the CPU array z.
        bz.Dispose(); bzNew.Dispose();
        bR.Dispose(); bW.Dispose(); bM.Dispose();

        // Статистика
        float minW = z.Min(), maxW = z.Max();

        // Реакции и амплитуды под сваями
        var pileR = new Dictionary<int, float>(piles.Count);
        float sumR = 0f, sumRabs = 0f;
        float minH = float.PositiveInfinity, maxH = float.NegativeInfinity;

        for (int pIdx = 0; pIdx < piles.Count; pIdx++)
        {
            var P = piles[pIdx];

            float H_m; // аддитивная осадка (м)
            // InterpolateReaction returns the reaction and, through H_m, the settlement at the
            // pile; the smallest and largest settlement are tracked across all piles.
            float r = InterpolateReaction(pIdx, P, z, W, H, origin, h, out H_m);

            piles[pIdx].Value = H_m;
            if (H_m < minH) minH = H_m;
            if (H_m > maxH) maxH = H_m;

            // The flip happens before storing, so pileR, Weight and both sums all use the flipped
            // sign.
            if (reactionsCompressionNegative) r = -r;
            pileR[pIdx] = r;
            piles[pIdx].Weight = r;

            sumR += r; sumRabs += Mathf.Abs(r);

            // Extra output for one pile index; the 3×3 dump prints rows from j+1 down to j−1 so it
            // reads top-down, with '.' for nodes outside the grid.
            if (pIdx == debugPileId)
            {
                Debug.Log($"[DBG pile {pIdx}] R={r:F3} kN at node ({piles[pIdx].RowIndex},{piles[pIdx].ColumnIndex}) w={piles[pIdx].Stiffness:F3} center_frac={piles[pIdx].Modulus:F3}");
                if (debugDumpBnearPiles)
                {
                    // печать 3x3 вокруг пилота
                    var rows = new List<string>();
                    for (int dj = +1; dj >= -1; dj--)
                    {
                        var row = new List<string>();
                        for (int di = -1; di <= +1; di++)
                        {
                            int ii = piles[pIdx].RowIndex + di;
                            int jj = piles[pIdx].ColumnIndex + dj;
                            if (ii < 0 || ii >= W || jj < 0 || jj >= H) { row.Add("  .   "); continue; }
                            float Lkn = B[jj * W + ii] * h * h;
                            row.Add(Lkn.ToString("F3", CultureInfo.InvariantCulture));
                        }
                        rows.Add(string.Join(" ", row));
                    }
                    Debug.Log("[DBG B L kN] near pile:\n" + string.Join("\n", rows));
                }
            }
        }
		
		// Обновление статистики осадки один раз на кадр расчетов
        if (float.IsInfinity(minH) || float.IsInfinity(maxH))
        {
            // Infinite bounds mean no pile updated them, for example an empty list or only NaN
            // settlements; both fields are then reset to 0.
            colorMin2 = 0f;
            cachedLimit = 0f;
        }
        else
        {
            // Settlement is stored multiplied by 1000, e.g. 0.0042 becomes 4.2.
            colorMin2 = minH * 1000f;
            cachedLimit = maxH * 1000f;
        }

        // Опциональная нормализация суммы реакций к сумме BL
        if (normalizeReactionsToLoads && Mathf.Abs(sumRabs) > 1e-6f && Mathf.Abs(sumBabs) > 1e-6f)
        {
            // Scaling matches the absolute totals. Example: sumBabs 500 and sumRabs 400 give scale
            // 1.25, so a reaction of 80 becomes 100; the sums are then recomputed.
            float scale = sumBabs / sumRabs;
            sumR = 0f; sumRabs = 0f;
            foreach (var key in pileR.Keys.ToList())
            {
                float v = pileR[key] * scale;
                pileR[key] = v; sumR += v; sumRabs += Mathf.Abs(v);
            }
            // pileR holds every index from 0 to Count−1, filled in the loop above, so indexing by
            // i finds every pile.
            for (int i = 0; i < piles.Count; i++)
                piles[i].Weight = pileR[i];
        }

        // The residual compares signed totals, so opposite sign conventions for loads and
        // reactions show up as a large residual instead of cancelling.
        float residual = sumR - sumB;
        Debug.Log($"BalanceKN: B={sumB:F3}, B_abs={sumBabs:F3}, R={sumR:F3}, R_abs={sumRabs:F3}, residual={residual:F3}");
        // These three text fields are optional, and each is null-checked.
        if (SumN != null) SumN.text = sumB.ToString("F2", CultureInfo.InvariantCulture);
        if (SumR != null) SumR.text = sumR.ToString("F2", CultureInfo.InvariantCulture);
        if (Diff != null) Diff.text = residual.ToString("E3", CultureInfo.InvariantCulture);

        // iters reports the iterations field as set, not the count after clamping negatives to 0.
        diag = new Diag
        {
            D = D,
            iters = iterations,
            sumB = sumB,
            sumR = sumR,
            sumBabs = sumBabs,
            sumRabs = sumRabs,
            minW = minW,
            maxW = maxW
        };

        return pileR;
    }

    /// <summary>
    /// Adds to spawnedObjects at most once; null and repeated objects are ignored.
    /// </summary>
    private void RegisterObject(GameObject loadObj)
    {
        if (loadObj == null) return;
        if (!spawnedObjects.Contains(loadObj)) spawnedObjects.Add(loadObj);
    }

    /// <summary>
    /// Returns an empty list when enableWallLoads is off or no walls match. Otherwise it adds one
    /// entry per wall whose child name parses, whose level is within wallLevelTolerance of
    /// slabTopLevel, whose length is nonzero and whose load exceeds minPylonLoadAbs.
    /// </summary>
    private List<LoadEntry> CollectWallLoads2()
    {
        var lines = new List<LoadEntry>();
        if (!enableWallLoads) return lines;

        // Unlike the pile search, names containing ';' are kept, so the data-bearing children
        // match too; they only yield an entry if one of their own children carries data.
        List<GameObject> wallObjects = FindObjectsOfType<Transform>(true)
            .Where(t => t != null
                        && t.name.StartsWith("WallConcrete-", StringComparison.OrdinalIgnoreCase)
                        && t.hideFlags == HideFlags.None
                        && t.gameObject.scene.IsValid())
            .Select(t => t.gameObject)
            .Distinct()
            .ToList();
        if (wallObjects.Count == 0) return lines;

        foreach (var wall in wallObjects)
        {
            // Актуальная привязка на текущий кадр:
            // стенка должна находиться на текущем уровне верха плиты.

            // Имя DXF-корня берём с дочернего объекта.
            string dxfRootName = null;
            // Only the first direct child whose name has ';' and the prefix is used; the wall's
            // own name is never parsed.
            foreach (Transform t in wall.transform)
            {
                if (t == null) continue;
                if (!t.name.Contains(";")) continue;
                if (!t.name.StartsWith("WallConcrete-", StringComparison.OrdinalIgnoreCase)) continue;
                dxfRootName = t.name;
                break;
            }
            if (string.IsNullOrEmpty(dxfRootName)) continue;

            var parts = dxfRootName.Split(';');
            // Ожидаемый формат стенки:
            // WallConcrete-...; hl; thicknessMm; ...; x1; z1; x2; z2; ...; q (12)
            if (parts.Length < 8) continue;
            // Token 3 is not read; if any of tokens 1, 2 or 4 to 7 fails to parse, the wall is
            // dropped silently.
            if (!TryParseFloatInvariant(parts[1], out float levelMm)) continue;
            if (!TryParseFloatInvariant(parts[2], out float thicknessMm)) continue;
            if (!TryParseFloatInvariant(parts[4], out float x1Mm)) continue;
            if (!TryParseFloatInvariant(parts[5], out float z1Mm)) continue;
            if (!TryParseFloatInvariant(parts[6], out float x2Mm)) continue;
            if (!TryParseFloatInvariant(parts[7], out float z2Mm)) continue;
            float qKnM = 0f;
            // With 12 or fewer tokens, qKnM stays 0, and the wall is then dropped by the load
            // threshold below.
            if (parts.Length > 12) TryParseFloatInvariant(parts[12], out qKnM);

            float topLevelY = levelMm / 1000f;
            float thicknessM = Mathf.Abs(thicknessMm) / 1000f;
            float x1 = x1Mm / 1000f;
            float z1 = z1Mm / 1000f;
            float x2 = x2Mm / 1000f;
            float z2 = z2Mm / 1000f;

            // Level check in metres: with slabTopLevel 3.0 and tolerance 0.05, a wall at 3000 mm
            // matches and one at 3100 mm is skipped.
            if (Mathf.Abs(topLevelY - slabTopLevel) > wallLevelTolerance) continue;

            float dx = x2 - x1;
            float dz = z2 - z1;
            float lengthM = Mathf.Sqrt(dx * dx + dz * dz);
            // Segments shorter than 0.1 mm are skipped, so the angle below always comes from a
            // real direction.
            if (lengthM < 0.0001f) continue;

            Vector3 center = new Vector3((x1 + x2) * 0.5f, topLevelY, (z1 + z2) * 0.5f);

            // Direction in the XZ plane, in degrees from +X toward +Z, within −180..180.
            float angleDeg = Mathf.Atan2(dz, dx) * Mathf.Rad2Deg;
            float loadAbs = Mathf.Abs(qKnM);
            // A load equal to the threshold is also dropped, because the test is <=.
            if (loadAbs <= minPylonLoadAbs) continue;
            float signedLoad = loadsCompressionNegative ? -loadAbs : loadAbs;

            // As in pile entries, fields are reused: Length holds the wall thickness, Width the
            // segment length, Thickness the angle, and Area the signed line load.
            lines.Add(new LoadEntry
            {
                Label = wall.name,
                Center = center,
                Length = thicknessM,
                Width = lengthM,
                Thickness = angleDeg,
                Area = signedLoad
            });
        }

        return lines;
    }
}
