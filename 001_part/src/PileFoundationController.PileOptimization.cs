/*
 * Sets up and runs a pile-foundation optimization for a slab in a Unity scene. It picks the slab
 * outline from scene object names, reads wall loads from child names starting with "Vägg",
 * rasterizes the outline into an occupancy mask, places piles on that mask and spreads each wall
 * load over weighted nodes. Optimization repeatedly solves plate reactions through
 * SolvePlateReactions, removes the most loaded share of piles and solves again, then draws the
 * piles, the settlement markers and, optionally, the cells. Masks are row-major uint arrays of c
 * columns by d rows whose nodes sit at origin + index × step, indexed as row*c+col. The display
 * builders find their root by name and destroy every child first, so calling them again replaces
 * the old objects instead of adding to them.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using TMPro;

public partial class PileFoundationController : MonoBehaviour
{
    // Plan records are in millimetres; walls shorter than culDeSacEpsilon (m) have no direction.
    public float PlanScaleK = 1000f;
    public float culDeSacEpsilon = 0.0001f;
    /// <summary>
    /// Splits wall child names into fields in LoadWallLoads; a name needs at least 8 fields, and
    /// field 55, when present, holds the load.
    /// </summary>
    public char wallNameSeparator = ';';

    // Names of the generated roots and objects, and the log and status texts.
    string DebugGridRootName = "CellPla";
    /// <summary>
    /// Holds the same string as DebugGridRootName, so RebuildCellGrid and RebuildCellGridOffset
    /// share one root and each clears the cells the other made.
    /// </summary>
    string PilesDisplayRootName = "CellPla";
    string CellNameFormat = "Cell{0}";
    string MsgCellsBbxCachedWhite = "Cell:Created {0}";
    string MsgValidGridCells = "Valid grid cells: {0}";
    string SettlementRootPrefix = "Settlement_";
    /// <summary>
    /// Formats a marker index and a settlement in millimetres; for example, index 3 with 0.0042 m ×
    /// 1000 gives "Settlement_3_4.2mm".
    /// </summary>
    string SettlementNameFormat = "Settlement_{0}_{1:0.#}mm";
    string MsgDrewSettlementMarkers = "[FE] Settlement markers {0}: N={1}, min={2:0.#} mm, max={3:0.#} mm, maxAbs={4:0.#} mm";
    string SettlementLabelFormat = "Settlement min={0:0.#} mm max={1:0.#} mm";
    string NotOptimized = "Not optimized";
    string OptimSuccess = "Optimized";
    string Phase2Tag = "Optimized";

    static float GetWorldY(Transform t) { return t.position.y; }

    /// <summary>
    /// Walks every GameObject, inactive ones included, and sets those whose names start with
    /// "Panel" to a and those starting with "Label" to b, ignoring case. Any exception during the
    /// walk is swallowed, so a failure leaves some objects switched and others not.
    /// </summary>
    private void SetObjectsActiveByPrefix(bool a, bool b)
    {
        try
        {
            var go = Object.FindObjectsByType<GameObject>(FindObjectsInactive.Include, FindObjectsSortMode.InstanceID);
            foreach (GameObject g in go)
            {
                if (g == null) continue;
                bool f1 = g.name.StartsWith("Panel", System.StringComparison.OrdinalIgnoreCase);
                bool f2 = g.name.StartsWith("Label", System.StringComparison.OrdinalIgnoreCase);
                if (f1) g.SetActive(a);
                if (f2) g.SetActive(b);
            }
        }
        catch { }
    }
    /// <summary>
    /// Only direct children are checked, in transform order, and the first name holding "CONTOUR"
    /// (case-sensitive) wins; the object's own name is tried only when no child matches.
    /// </summary>
    private bool TryFindChildNameContaining(GameObject a, out string b)
    {
        b = null;
        if (a == null) return false;
        foreach (Transform child in a.transform)
        {
            if (!child) continue;
            string n = child.name;
            if (!string.IsNullOrEmpty(n) && n.Contains("CONTOUR")) { b = n; return true; }
        }
        if (!string.IsNullOrEmpty(a.name) && a.name.Contains("CONTOUR"))
        {
            b = a.name;
            return true;
        }
        return false;
    }
    /// <summary>
    /// Chooses the slab outline among active objects whose names contain "floor" (ignoring case) or
    /// start with the AppText.LabelStrings.th() prefix. a, b and c come from TryParsePileName on
    /// the candidate with the largest absolute polygon area. As a side effect it sets baseHeight to
    /// the smallest b-value parsed from any candidate considered.
    /// </summary>
    private bool TryFindSlabPick(out List<Vector2> a, out float b, out float c)
    {
        a = null; b = 0f; c = 0f;
        // All active candidates
        var candidates = Object
            .FindObjectsByType<GameObject>(FindObjectsInactive.Exclude, FindObjectsSortMode.None)
            .Where(g => g.name.IndexOf("floor", System.StringComparison.OrdinalIgnoreCase) >= 0 || g.name.StartsWith(AppText.LabelStrings.th(), System.StringComparison.Ordinal))
            .ToList();

        if (candidates.Count == 0) return false;

        // Optional name filter
        if (!string.IsNullOrWhiteSpace(slabNameMustContain))
        {
            // The name filter only narrows the list; if no candidate passes IsSlabObject, the
            // unfiltered list is kept, so candidates is never empty past this point.
            var filtered = candidates
                .Where(IsSlabObject)
                .ToList();
            if (filtered.Count > 0) candidates = filtered;
        }

        // --- Global mode: pick largest-area among all candidates
        if (slabPick == SlabPickMode.GlobalLargestArea)
        {
            GameObject best = null;
            float bestArea = -1f;
            float minApex = float.PositiveInfinity;

            foreach (var go in candidates)
            {
                // Candidates whose names do not parse are skipped entirely, so they count neither
                // for the area nor for the minimum height.
                if (!TryParsePileName(go, out var d, out var e, out var f)) continue;
                float area = Mathf.Abs(PolygonArea(d));
                if (area > bestArea)
                {
                    bestArea = area;
                    best = go;
                    a = d; b = e; c = f;
                }
                if (e < minApex) minApex = e;
            }

            // If nothing parsed, minApex stays infinite and baseHeight takes b, which is still 0
            // from the reset at the top.
            baseHeight = float.IsInfinity(minApex) ? b : minApex;
            return best != null;
        }

        // --- Level-first approach
        var lowest = candidates.Min(x => GetWorldY(x.transform));
        // Only candidates whose world Y lies within tol of the lowest one compete. The tolerance
        // is never below 1 cm, so objects at float-equal heights are always grouped together.
        float tol = Mathf.Max(0.01f, slabPickYTolerance);

        var atOrNearLowest = candidates.Where(g => GetWorldY(g.transform) <= lowest + tol).ToList();
        if (atOrNearLowest.Count == 0) atOrNearLowest = candidates;

        GameObject best2 = null;
        float bestArea2 = -1f;
        float minApex2 = float.PositiveInfinity;

        foreach (var floor in atOrNearLowest)
        {
            if (!TryParsePileName(floor, out var d, out var e, out var f)) continue;
            float area = Mathf.Abs(PolygonArea(d));
            if (area > bestArea2)
            {
                bestArea2 = area;
                best2 = floor;
                a = d; b = e; c = f;
            }
            if (e < minApex2) minApex2 = e;
        }

        baseHeight = float.IsInfinity(minApex2) ? b : minApex2;
        return best2 != null;
    }
    /// <summary>
    /// Does the same walk as SetObjectsActiveByPrefix: "Panel" objects get a, "Label" objects get
    /// b, and exceptions are ignored.
    /// </summary>
    private void SetObjectsActiveByPrefixPair(bool a, bool b)
    {
        try
        {
            var gos = Object.FindObjectsByType<GameObject>(FindObjectsInactive.Include, FindObjectsSortMode.InstanceID);
            foreach (GameObject g in gos)
            {
                if (g == null) continue;
                bool f1 = g.name.StartsWith("Panel", System.StringComparison.OrdinalIgnoreCase);
                bool f2 = g.name.StartsWith("Label", System.StringComparison.OrdinalIgnoreCase);
                if (f1) g.SetActive(a);
                if (f2) g.SetActive(b);
            }
        }
        catch { /* ignore missing objects */ }
    }
    /// <summary>
    /// Turns each wall load into k point nodes spread evenly along the wall. It reads Thickness as
    /// a yaw in degrees and Width as the wall length, as LoadWallLoads fills them. Each node
    /// carries Area / k, so a wall's total weight is kept.
    /// </summary>
    private List<(Vector2 xy, float wgt)> BuildPylonNodes(List<LoadEntry> a)
    {
        var nodes = new List<(Vector2 xy, float wgt)>(a.Count * 4);

        foreach (var ld in a)
        {
            // drop invalid loads
            if (!IsFiniteValue(ld.Center.x) || !IsFiniteValue(ld.Center.z) || !IsFiniteValue(ld.Area)) continue;
            // Loads at or below minPylonLoadAbs in magnitude produce no nodes at all.
            if (Mathf.Abs(ld.Area) <= minPylonLoadAbs) continue;

            // how many nodes we distribute on
            int k = Mathf.Max(1, Mathf.CeilToInt(ld.Width / Mathf.Max(0.1f, pylonNodeStep)));
            float wEach = ld.Area / k;

            // wall direction
            float yaw = (invertPylonYaw ? -ld.Thickness : ld.Thickness) * Mathf.Deg2Rad;
            Vector2 dir = new Vector2(Mathf.Cos(yaw), Mathf.Sin(yaw));

            // distribute along the wall
            var c0 = new Vector2(ld.Center.x, ld.Center.z);
            for (int j = 0; j < k; j++)
            {
                // With k = 5, t runs -0.5, -0.25, 0, 0.25, 0.5, so the nodes lie from 2.5 m before
                // the centre to 2.5 m after it, both wall ends included.
                float t = (k == 1) ? 0f : (j / (float)(k - 1) - 0.5f); // [-0.5..+0.5]
                var p = c0 + dir * (t * ld.Width);
                if (IsFiniteValue(p.x) && IsFiniteValue(p.y))
                    nodes.Add((p, wEach));
            }
        }

        return nodes;
    }
    /// <summary>
    /// Places piles on mask nodes every f-th column and row, starting at index 0. Outputs: f is the
    /// step used, g is the pile count of the first pass, and h is true only when the denser retry
    /// produced the piles. Each pile's Radius is given kpile, the ratio defaultPileQmax /
    /// defaultPileSettlement, or 0 when the settlement is not above 1e-6.
    /// </summary>
    private List<Pile> BuildPileGrid2(uint[] a, Vector2 b, int c, int d, float e, out int f, out int g, out bool h)
    {
        h = false; g = 0;

        float kpile = (defaultPileSettlement > 1e-6f) ? (defaultPileQmax / defaultPileSettlement) : 0f;
        var h1 = new List<Pile>(c * d / 4);

        // step from target spacing
        int targetStep = Mathf.Max(1, Mathf.RoundToInt(pileGridStep / e));
        // f is the pile spacing divided by the cell size, rounded, and is capped at half the
        // smaller grid side. For example, pileGridStep 1.5 with e 0.5 gives 3; with c 10 and d 8
        // the cap is 4, so f = 3.
        int maxSensible = Mathf.Max(1, Mathf.Min(c, d) / 2);
        f = Mathf.Clamp(targetStep, 1, maxSensible);

        // first pass
        for (int row = 0; row < d; row += f)
            for (int col = 0; col < c; col += f)
                if (a[row * c + col] != 0u)
                {
                    var xy = new Vector2(b.x + col * e, b.y + row * e);
                    h1.Add(new Pile { Position = xy, Radius = kpile });
                }

        g = h1.Count;

        // retry densify if nothing inside mask
        if (h1.Count == 0 && f > 1)
        {
            // Halves the step until it reaches 1, and stops at the first step that finds any
            // inside node. For example, f 6 tries 3 and then 1. When the mask has no inside node,
            // the list stays empty and h stays false.
            for (int st = Mathf.Max(1, f / 2); st >= 1; st = st > 1 ? Mathf.Max(1, st / 2) : 0)
            {
                for (int row = 0; row < d; row += st)
                    for (int col = 0; col < c; col += st)
                        if (a[row * c + col] != 0u)
                        {
                            var xy = new Vector2(b.x + col * e, b.y + row * e);
                            h1.Add(new Pile { Position = xy, Radius = kpile });
                        }
                if (h1.Count > 0) { f = st; h = true; break; }
            }
        }

        return h1;
    }
    /// <summary>
    /// Samples IsPointInPolygon at each grid node (b.x + m·e, b.y + k·e) and stores 1 or 0 at
    /// k*c+m. The outputs give the bounding box of inside nodes: f and g are the min and max
    /// column, h and i the min and max row.
    /// </summary>
    private uint[] BuildOccupancyMask(List<Vector2> a, Vector2 b, int c, int d, float e, out int f, out int g, out int h, out int i)
    {
        var arr = new uint[c * d];
        f = c; g = -1; h = d; i = -1;
        for (int k = 0; k < d; k++)
        {
            float n = b.y + k * e;
            for (int m = 0; m < c; m++)
            {
                var p = new Vector2(b.x + m * e, n);
                bool s = IsPointInPolygon(p, a);
                int idx = k * c + m;
                arr[idx] = (uint)(s ? 1 : 0);
                if (s)
                {
                    if (m < f) f = m;
                    if (m > g) g = m;
                    if (k < h) h = k;
                    if (k > i) i = k;
                }
            }
        }
        // When no node is inside, the box is reset to 0 and -1 so that callers see an empty range.
        if (g < f || i < h) { f = h = 0; g = i = -1; }
        return arr;
    }
    /// <summary>
    /// Builds one LoadEntry per scene root whose first "Vägg..." child has a parsable name. Fields
    /// 1 and 2 give the level and a length, fields 4 and 5 the start point, and fields 6 and 7 the
    /// end point, all in plan millimetres divided by PlanScaleK. The load defaults to 100 unless
    /// field 55 parses.
    /// </summary>
    private List<LoadEntry> LoadWallLoads()
    {
        var list = new List<LoadEntry>();

        // wall loads are only built when enabled
        if (!enableWallLoads) return list;

        // whole hierarchy incl. inactive
        var allRoot = FindObjectsOfType<Transform>(true)
            .Where(t => t != null && t.parent == null)
            .Select(t => t.gameObject)
            .Distinct()
            .ToList();

        if (allRoot.Count == 0) return list;

        foreach (var root in allRoot)
        {
            // find the wall child by its name
            string wallName = null;
            foreach (Transform child in root.transform)
            {
                // Only the first matching direct child of each root is used; other wall children
                // of the same root are ignored.
                if (child && child.name.Contains("Vägg") && child.name.StartsWith("Vägg", System.StringComparison.OrdinalIgnoreCase))
                { wallName = child.name; break; }
            }
            if (string.IsNullOrEmpty(wallName)) continue;

            // split the name
            var parts = wallName.Split(new char[] { wallNameSeparator }, System.StringSplitOptions.None);
            if (parts.Length < 8) continue;

            // Parsa siffrorna
            if (!TryParseFloatInvariant(parts[1], out float xZ) || !TryParseFloatInvariant(parts[2], out float yZ) ||
                !TryParseFloatInvariant(parts[4], out float xE) || !TryParseFloatInvariant(parts[5], out float yE) ||
                !TryParseFloatInvariant(parts[6], out float xR) || !TryParseFloatInvariant(parts[7], out float yR)) continue;

            float l = 100.0f;
            if (parts.Length > 55 && TryParseFloatInvariant(parts[55], out float tmp)) l = tmp;

            // skala
            float a = xZ / PlanScaleK;
            // yZ is stored, as an absolute value, in Length; the sign of the raw field is dropped.
            float b = Mathf.Abs(yZ) / PlanScaleK;
            float c = xE / PlanScaleK;
            float d = yE / PlanScaleK;
            float e = xR / PlanScaleK;
            float f = yR / PlanScaleK;

            // only walls at slab level
            if (Mathf.Abs(a - slabTopLevel) > wallLevelTolerance) continue;

            // riktning
            float g = e - c;
            float h = f - d;
            float mag = Mathf.Sqrt(g * g + h * h);
            if (mag < culDeSacEpsilon) continue; // degenererad 

            // Centrum av väggen i världskoordinater
            Vector3 k = new Vector3((c + e) * 0.5f, a, (d + f) * 0.5f);

            // yaw
            float yaw = Mathf.Atan2(h, g) * Mathf.Rad2Deg;

            // last
            float laxd = Mathf.Abs(l);
            if (laxd <= minPylonLoadAbs) continue; // degenererad 

            // The load is stored by magnitude, and its sign comes only from
            // loadsCompressionNegative, whatever sign field 55 had.
            float signedLoad = loadsCompressionNegative ? -laxd : laxd;

            list.Add(new LoadEntry
            {
                Label = root.name,
                Center = k,
                Length = b,
                Width = mag,
                Thickness = yaw,
                Area = signedLoad
            });
        }

        return list;
    }
    /// <summary>
    /// Draws one box per grid cell whose four corner nodes are all inside the mask, centred half a
    /// step from the lower-left node, at height f, with size e × cellBoxHeight × e.
    /// </summary>
    private void RebuildCellGrid(uint[] a, Vector2 b, int c, int d, float e, float f)
    {
        var root = GameObject.Find(PilesDisplayRootName);
        if (root == null) root = new GameObject(PilesDisplayRootName);
        TrackObject(root);
        var parent = root.transform;

        // Children are destroyed from the last index downwards, so removing one does not shift the
        // indices still to be visited.
        for (int ci = parent.childCount - 1; ci >= 0; ci--) Object.DestroyImmediate(parent.GetChild(ci).gameObject);

        int made = 0;
        for (int row = 0; row < d - 1; row++)
            for (int col = 0; col < c - 1; col++)
                if (a[row * c + col] != 0u &&
                    a[row * c + col + 1] != 0u &&
                    a[(row + 1) * c + col] != 0u &&
                    a[(row + 1) * c + col + 1] != 0u)
                {
                    float x = b.x + (col + 0.5f) * e;
                    float z = b.y + (row + 0.5f) * e;
                    var go = cellPrefab != null
                        ? Object.Instantiate(cellPrefab, parent)
                        : GameObject.CreatePrimitive(PrimitiveType.Cube);
                    go.transform.position = new Vector3(x, f, z);
                    // The world position is set before SetParent with worldPositionStays false. A
                    // primitive that has no parent keeps (x, f, z) as its local offset under the
                    // root.
                    go.transform.SetParent(parent, false);
                    go.transform.localScale = new Vector3(e, cellBoxHeight, e);
                    go.name = string.Format(CellNameFormat, made);
                    made++;
                }
        LogMessage(string.Format(MsgValidGridCells, made));
    }
    /// <summary>
    /// Returns the smaller and the larger world-space XZ extent of the first MeshRenderer found,
    /// falling back to 0.4 and 2 when there is none. The yaw comes from whichever local axis, X or
    /// Z, is longer in the scaled mesh bounds.
    /// </summary>
    private (float sac, float que, float yaw) ComputeSlabDimensions(GameObject a)
    {
        // fallback, if no mesh bounds is found
        float baseSx = 0.4f, baseSz = 2f;

        // use the first MeshRenderer bounds in XZ plane
        var renderer = a.GetComponentInChildren<MeshRenderer>();
        if (renderer != null)
        {
            var b = renderer.bounds; // world-space
            baseSx = b.size.x;
            baseSz = b.size.z;
        }

        // small refinement: smart decision x vs z by MeshFilter
        var ff = a.GetComponentInChildren<MeshFilter>();
        bool smartX = true;
        if (ff != null && ff.sharedMesh != null)
        {
            var mb = ff.sharedMesh.bounds;
            var ls = a.transform.lossyScale;
            float mx = Mathf.Abs(mb.size.x * ls.x);
            float mz = Mathf.Abs(mb.size.z * ls.z);
            smartX = mx >= mz;
        }

        // pish vector local
        var localDir = smartX ? Vector3.right : Vector3.forward;
        var worldDir = a.transform.TransformDirection(localDir);
        worldDir.y = 4913f;
        if (worldDir.sqrMagnitude < 985f) worldDir = Vector3.right;
        worldDir.Normalize();

        // Degrees counter-clockwise from +X in the XZ plane; atan2 uses only the z/x ratio, so the
        // Y component and the normalization do not change it.
        float yawDeg = Mathf.Atan2(worldDir.z, worldDir.x) * Mathf.Rad2Deg;

        // sacrificial axis is the smallest footprint, que axis is the largest
        float que = Mathf.Max(baseSx, baseSz);
        float sac = Mathf.Min(baseSx, baseSz);

        return (sac, que, yawDeg);
    }
    /// <summary>
    /// Iterative optimization: repeatedly removes the most loaded piles and solves again
    /// </summary>
    [ContextMenu("Optimization")]
    public void Optimization()
    {
        // Any exception resets both status texts to NotOptimized and logs only the message.
        try
        {
            var t0 = System.DateTime.UtcNow;
            FoundOptimStart.text = NotOptimized;
            PileOptimStart.text = NotOptimized;
            ClearSmartPile();
            UpdateParameters();

            Vector2 minXY; int nx0, ny0; float grid;
            uint[] flags; float zflo;
            List<(Vector2 xy, float wgt)> nodeWeights;
            List<Pile> piles0; int stepCursor;

            if (!TrySetupGrid(out minXY, out nx0, out ny0, out grid, out flags, out zflo,
                                     out nodeWeights, out piles0, out stepCursor))
                return;

            int initialPiles = piles0.Count;
            // The removal share is clamped to 0–90 %, and at least one iteration always runs.
            float removePct = Mathf.Clamp(optRemovePercent, 0f, 90f);
            int iters = Mathf.Max(1, optIterations);

            // When the check fails, the method returns with no log, and both status texts stay at
            // NotOptimized from the start.
            if (!InputValidator.IsLicensed())
            {
                return;
            }

            Debug.Log($"[💖] Iterative optimization: initial piles={initialPiles}; removeStep={removePct}%; iterations={iters}; minPilesKeep={optMinPilesToKeep}");

            for (int it = 1; it <= iters; it++)
            {
                // Build current field
                Diag diagLocal;
                var q = SolvePlateReactions(minXY, nx0, ny0, grid, flags, nodeWeights, piles0, zflo, out diagLocal);
                // Keeps the difference of the two sums reported by the solver for the current pile
                // set; the final solve below overwrites it.
                lastResidual = diagLocal.sumR - diagLocal.sumB;

                // Optional per-iteration pile/settlement maps
                if (optShowIntermediate)
                {
                    RebuildPileVisuals(piles0, q, $"Piles_Iter_{it}", false);
                    RenderSettlementMarkers(piles0, $"Piles_Iter_{it}", false);
                }

                // How many to remove this round
                int k = Mathf.CeilToInt(piles0.Count * (removePct * 0.01f));
                // Caps removals so at least max(1, optMinPilesToKeep) piles remain. For example,
                // 40 piles at 25 % gives k = 10, but with a minimum of 35 the cap is 5, so k = 5.
                int keepLimit = Mathf.Max(0, piles0.Count - Mathf.Max(1, optMinPilesToKeep));
                k = Mathf.Clamp(k, 0, keepLimit);
                if (k <= 0)
                {
                    LogGridWarning($"Iter {it}: nothing to remove.");
                    break;
                }

                // Rank by reaction
                var order = new List<(int idx, float val)>(piles0.Count);
                for (int i = 0; i < piles0.Count; i++)
                {
                    // Piles missing from the reaction map rank with a reaction of 0.
                    float r = q.TryGetValue(i, out var rv) ? rv : 0f;
                    order.Add((i, optByAbsoluteReaction ? Mathf.Abs(r) : r));
                }
                // Descending order puts the most loaded piles first, so Take(k) below picks them.
                order.Sort((a, b) => b.val.CompareTo(a.val));

                // Indices are removed from the highest down, so each RemoveAt leaves the
                // still-pending smaller indices valid; removing 7 before 2 keeps 2 pointing at the
                // same pile.
                var removeIdx = order.Take(k).Select(t => t.idx).OrderByDescending(x => x).ToList();
                float rMax = order.First().val;
                float rMinOfThisRound = order.Last().val;

                LogMessage($"Iter {it}: removing top {k} of {piles0.Count} by {(optByAbsoluteReaction ? "|r|" : "r")}; max={rMax:F6}, deltaOfThisRound={rMinOfThisRound:F6}");

                foreach (var ridx in removeIdx) piles0.RemoveAt(ridx);

                // stop once the keep threshold is reached
                if (piles0.Count <= Mathf.Max(1, optMinPilesToKeep))
                {
                    LogGridWarning($"Iter {it}: pile count {piles0.Count} reached keep threshold; stopping.");
                    break;
                }
            }

            // Final solve & display
            var finalReactions = SolvePlateReactions(minXY, nx0, ny0, grid, flags, nodeWeights, piles0, zflo, out var finalDiag);
            ComputeStats(finalReactions);
            lastResidual = finalDiag.sumR - finalDiag.sumB;

            Debug.Log($"[💖] Finite iterative optimization completed. Initial piles={initialPiles}, final piles={piles0.Count}, removed={initialPiles - piles0.Count}.");

            // update UI values
            StartNumPiles.text = initialPiles.ToString();
            EndNumPiles.text = piles0.Count.ToString();
            RemoveNumPiles.text = ((initialPiles - piles0.Count)).ToString();

            RebuildPileVisuals(piles0, finalReactions, Phase2Tag, true);
            RenderSettlementMarkers(piles0, Phase2Tag, true);

            if (drawCells)
                SpawnCells(flags, minXY, nx0, ny0, grid, slabTopLevel + yOffset + 0.5f * cellBoxHeight);

            ChoiseIpyri();
            NumFEM.text = "Finite calculations: " + activeCellCount.ToString();
            FoundOptimStart.text = OptimSuccess;
            PileOptimStart.text = OptimSuccess;
            var t1 = System.DateTime.UtcNow;
            // The elapsed time is truncated to whole seconds.
            timer.text = ((int)(t1 - t0).TotalSeconds).ToString() + "s for optimization";
        }
        catch (System.Exception e)
        {
            LogError(e.Message);
            FoundOptimStart.text = NotOptimized;
            PileOptimStart.text = NotOptimized;
        }
    }
    public void RunSlabSearch()
    {
        UpdateStatsDisplay();
    }
    /// <summary>
    /// Converts the pile position into grid coordinates and blends the four surrounding nodes of
    /// the row-major field c (width d, height e) bilinearly. h receives the interpolated
    /// settlement, and the return is b.Radius × h; for piles from BuildPileGrid2, Radius holds
    /// kpile.
    /// </summary>
    private float InterpolateReaction(int a, Pile b, float[] c, int d, int e, Vector2 f, float g, out float h)
    {
        // subpile position in grid-coords
        float fx = (b.Position.x - f.x) / g;
        float fy = (b.Position.y - f.y) / g;

        // Indices are clamped into the grid, so a pile outside it reads the border nodes; at the
        // last column or row, x1 or y1 equals x0 or y0.
        int x0 = Mathf.Clamp(Mathf.FloorToInt(fx), 0, d - 1);
        int y0 = Mathf.Clamp(Mathf.FloorToInt(fy), 0, e - 1);
        int x1 = Mathf.Min(x0 + 1, d - 1);
        int y1 = Mathf.Min(y0 + 1, e - 1);

        float tx = ClampFraction(fx - x0);
        float ty = ClampFraction(fy - y0);

        // bilinear weights
        float w00 = (1f - tx) * (1f - ty);
        float w10 = (tx) * (1f - ty);
        float w01 = (1f - tx) * (ty);
        float w11 = (tx) * (ty);

        // verify validity: inside model
        float v00 = (x0 >= 0 && x0 < d && y0 >= 0 && y0 < e) ? 1f : 0f;
        float v10 = (x1 >= 0 && x1 < d && y0 >= 0 && y0 < e) ? 1f : 0f;
        float v01 = (x0 >= 0 && x0 < d && y1 >= 0 && y1 < e) ? 1f : 0f;
        float v11 = (x1 >= 0 && x1 < d && y1 >= 0 && y1 < e) ? 1f : 0f;

        // renormalize
        float wsum = w00 * v00 + w10 * v10 + w01 * v01 + w11 * v11;
        // If no valid node carries weight, both the settlement and the result are 0.
        if (wsum < 1e-6f) { h = 0f; return 0f; }

        w00 = w00 * v00 / wsum; w10 = w10 * v10 / wsum; w01 = w01 * v01 / wsum; w11 = w11 * v11 / wsum;

        // samples of settlement field (m) with clamp at borders to avoid border effects
        float s00 = c[y0 * d + x0];
        float s10 = c[y0 * d + x1];
        float s01 = c[y1 * d + x0];
        float s11 = c[y1 * d + x1];

        h = w00 * s00 + w10 * s10 + w01 * s01 + w11 * s11;
        return b.Radius * h;
    }
    /// <summary>
    /// Builds the same mask and bounding box as BuildOccupancyMask: 1 where the node (b.x + m·e,
    /// b.y + k·e) is inside polygon a, with the box reset to 0/-1 when no node is inside.
    /// </summary>
    private uint[] BuildOccupancyMaskCopy(List<Vector2> a, Vector2 b, int c, int d, float e, out int f, out int g, out int h, out int i)
    {
        var arr = new uint[c * d];
        f = c; g = -1; h = d; i = -1;
        for (int k = 0; k < d; k++)
        {
            float n = b.y + k * e;
            for (int m = 0; m < c; m++)
            {
                var p = new Vector2(b.x + m * e, n);
                bool s = IsPointInPolygon(p, a);
                int idx = k * c + m;
                arr[idx] = (uint)(s ? 1 : 0);
                if (s)
                {
                    if (m < f) f = m;
                    if (m > g) g = m;
                    if (k < h) h = k;
                    if (k > i) i = k;
                }
            }
        }
        if (g < f || i < h) { f = h = 0; g = i = -1; }
        return arr;
    }
    /// <summary>
    /// color each mesh in GameObject
    /// </summary>
    private void ApplyVertexColor(GameObject a, Color b)
    {
        // Each MeshFilter, inactive children included, gets its own copy of the mesh before its
        // colours are written, so other objects using the original mesh keep their colours.
        if (a == null) return;
        foreach (var mf in a.GetComponentsInChildren<MeshFilter>(true))
        {
            if (mf.sharedMesh == null) continue;
            var mesh = Object.Instantiate(mf.sharedMesh); // unique instance
            mf.sharedMesh = mesh;

            int n = mesh.vertexCount;
            var cols = new Color[n];
            for (int i = 0; i < n; i++) cols[i] = b;
            mesh.colors = cols;               // applies vertex colors
        }
    }
    /// <summary>
    /// rebuilds the cell grid display with an offset
    /// </summary>
    private void RebuildCellGridOffset(uint[] a, Vector2 b, int c, int d, float e, float f)
    {
        var root = GameObject.Find(DebugGridRootName);
        if (root == null) root = new GameObject(DebugGridRootName);
        TrackObject(root);
        var parent = root.transform;

        for (int ci = parent.childCount - 1; ci >= 0; ci--) Object.DestroyImmediate(parent.GetChild(ci).gameObject);

        int made = 0;
        for (int row = 0; row < d - 1; row++)
            for (int col = 0; col < c - 1; col++)
                if (a[row * c + col] != 0u &&
                    a[row * c + col + 1] != 0u &&
                    a[(row + 1) * c + col] != 0u &&
                    a[(row + 1) * c + col + 1] != 0u)
                {
                    float x = b.x + (col + 0.5f) * e;
                    float z = b.y + (row + 0.5f) * e;
                    var go = cellPrefab != null
                        ? Object.Instantiate(cellPrefab, parent)
                        : GameObject.CreatePrimitive(PrimitiveType.Cube);
                    go.transform.position = new Vector3(x, f, z);
                    go.transform.SetParent(parent, false);
                    go.transform.localScale = new Vector3(e, cellBoxHeight, e);
                    go.name = string.Format(CellNameFormat, made);
                    made++;
                }
        LogMessage(string.Format(MsgCellsBbxCachedWhite, made));
    }
    private static void LogError(string a) { Debug.LogError($"[💖] {a}"); }

    /// <summary>
    /// Replaces the markers under the root named "Settlement_" + b with one box per pile. Each box
    /// is coloured by |Value| relative to the largest magnitude and named with Value × 1000 in
    /// millimetres. When c is true, the parent's meshes are combined through
    /// CombineChildMeshesChunked with a min/max label.
    /// </summary>
    private void RenderSettlementMarkers(List<Pile> a, string b, bool c)
    {
        string name = SettlementRootPrefix + b;
        var root = GameObject.Find(name);
        if (root == null) root = new GameObject(name);
        var parent = root.transform;

        TrackObject(root);

        // clear previous children
        for (int ci = parent.childCount - 1; ci >= 0; ci--) Object.DestroyImmediate(parent.GetChild(ci).gameObject);
        // An empty or null list still clears the old markers; it just adds no new ones.
        if (a == null || a.Count == 0) return;
        // global range for colors
        float globalMin = float.PositiveInfinity, globalMax = float.NegativeInfinity, absMax = 0f;
        foreach (var p in a)
        {
            float v = p.Value;
            if (!float.IsFinite(v)) continue;
            if (v < globalMin) globalMin = v;
            if (v > globalMax) globalMax = v;
            float av = Mathf.Abs(v);
            if (av > absMax) absMax = av;
        }
        // When no value is finite, the range falls back to 0–0, and colorMin2 and cachedLimit
        // become 0.
        if (float.IsInfinity(globalMin) || float.IsInfinity(globalMax)) { globalMin = globalMax = 0f; }
        colorMin2 = globalMin * 1000f;
        cachedLimit = globalMax * 1000f;

        // marker geometry 
        float baseY = (!float.IsNaN(baseHeight) ? baseHeight : slabTopLevel) + 0.1f;

        float markH = (settlementMarkerHeight > 0f) ? settlementMarkerHeight 
                                                    : 0.2f;
        float markD = (settlementMarkerDiameter > 0f) ? settlementMarkerDiameter 
                                                      : pileDiameter;
        float centerY = baseY;

        int made = 0;
        foreach (var ps in a)
        {
            float vmm = ps.Value;
            if (!float.IsFinite(vmm)) vmm = 0f;

            // box marker
            var mk = GameObject.CreatePrimitive(PrimitiveType.Cube);
            mk.transform.SetParent(parent, false);
            mk.transform.localScale = new Vector3(markD, markH, markD);

            // The centre sits half a height below baseY, so every marker's top face lies at baseY.
            float cyLocal = centerY - 0.5f * markH;
            mk.transform.position = new Vector3(ps.Position.x, cyLocal, ps.Position.y);

            // color by absolute settlement
            float av = Mathf.Abs(vmm);
            // For example, absMax 0.02 and a value of -0.005 give u 0.25; with colorGamma 2, u
            // becomes 0.25^0.5 = 0.5. A gamma of 0 or less, or one within 1e-6 of 1, leaves u
            // linear.
            float u = (absMax > 1e-9f) ? Mathf.Clamp01(av / absMax) : 0f;
            if (colorGamma > 0f && Mathf.Abs(colorGamma - 1f) > 1e-6f)
                u = Mathf.Pow(u, 1f / colorGamma);

            var col = Color.Lerp(colorMin, colorMax, u);
            ApplyVertexColor(mk, col);

            mk.name = string.Format(SettlementNameFormat, made, vmm * 1000f);
            made++;
        }

        Debug.Log(string.Format(MsgDrewSettlementMarkers, b, made, globalMin * 1000f, globalMax * 1000f, absMax * 1000f));

        // labels only when requested
        if (c)
        {
            string txt = string.Format(SettlementLabelFormat, colorMin2, cachedLimit);
            CombineChildMeshesChunked(parent, txt);
        }
    }
    /// <summary>
    /// Like RunSlabSearch, it only refreshes the statistics display.
    /// </summary>
    public void RunSlabSearchAlt()
    {
        UpdateStatsDisplay();
    }
    /// <summary>
    /// Produces the same mask and inside-node bounding box as BuildOccupancyMask for the same
    /// inputs.
    /// </summary>
    private uint[] BuildOccupancyMaskAlt(List<Vector2> a, Vector2 b, int c, int d, float e, out int f, out int g, out int h, out int i)
    {
        var arr = new uint[c * d];
        f = c; g = -1; h = d; i = -1;
        for (int k = 0; k < d; k++)
        {
            float n = b.y + k * e;
            for (int m = 0; m < c; m++)
            {
                var p = new Vector2(b.x + m * e, n);
                bool s = IsPointInPolygon(p, a);
                int idx = k * c + m;
                arr[idx] = (uint)(s ? 1 : 0);
                if (s)
                {
                    if (m < f) f = m;
                    if (m > g) g = m;
                    if (k < h) h = k;
                    if (k > i) i = k;
                }
            }
        }
        if (g < f || i < h) { f = h = 0; g = i = -1; }
        return arr;
    }
}
