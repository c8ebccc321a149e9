/*
 * Part of a Unity component that copies UI settings into the fields a pile or slab calculation
 * reads, and destroys the scene objects and assets that the calculation spawned. It scans the
 * scene for objects whose names match label prefixes, splits those names into millimetre fields
 * and turns them into LoadEntry lists with positions in metres and a signed load. Grid helpers
 * sample a row-major value grid at a pile position and merge nearby points into bins. Others
 * rasterise a polygon into a 0/1 cell mask with the bounding box of its inside cells, and build
 * Bounds around point sets. The values that UpdateParameters writes are the shared state the other
 * partial files use, so it must run before a calculation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public partial class PileFoundationController : MonoBehaviour
{
    /// <summary>
    /// Fills the calculation fields from whichever input panel is active. When neither panel is
    /// active, nothing changes. When both are active, the foundation block runs second and its
    /// values win. float.Parse uses the current culture and throws on text that is empty or not
    /// numeric.
    /// </summary>
    public void UpdateParameters()
    {
        // Pile mode: the millimetre text fields become metres. For example, a diameter of "400"
        // gives pileDiameter 0.4, and a slider value of 5 gives pileGridStep 0.5.
        if (SvaiPanel.activeInHierarchy)
        {
            //Smart Pile Parameters
            optIterations = (int)SliderNumIter.value;
            optRemovePercent = (int)SliderMaxProcDelete.value;
            pileGridStep = SliderShagSvay.value / 10f;
            iterations = (int)SliderIteration.value;
            pileDiameter = float.Parse(DiamPile.text.Trim()) / 1000f;
            cellSize = float.Parse(FEMsize.options[FEMsize.value].text.Trim()) / 1000f;
            relax = SliderRelax.value;
            wClamp = SliderWclay.value;
            E_ton_per_m2 = float.Parse(Ebetona.text.Trim());
            defaultPileQmax = float.Parse(RdSvai.text.Trim());
            defaultPileSettlement = float.Parse(OsadkaSvai.text.Trim()) / 1000f;
            // The settlement marker is drawn with the same size as the pile diameter.
            settlementMarkerDiameter = pileDiameter;
        }
    
        // Slab mode treats the slab as a grid of support points, one point per two FE cells.
        // Optimisation is off here: there is one pass and nothing is removed.
        if (FondationPanel.activeInHierarchy)
        {
            //Fundation Parameters
            optIterations = 1;
            optRemovePercent = 0f; 
            // With the "250" option, cellSize is 0.25 m, and both pileGridStep and pileDiameter
            // are 0.5 m.
            pileGridStep = float.Parse(FEMsizeFondation.options[FEMsizeFondation.value].text.Trim()) / 1000f * 2; 
            iterations = (int)SliderIteration.value;
            pileDiameter = float.Parse(FEMsizeFondation.options[FEMsizeFondation.value].text.Trim()) / 1000f * 2; 
            cellSize = float.Parse(FEMsizeFondation.options[FEMsizeFondation.value].text.Trim()) / 1000f;
            relax = SliderRelax.value;
            wClamp = SliderWclay.value;
            E_ton_per_m2 = float.Parse(Ebetona.text.Trim());
            // The point capacity is the Vincler value times the tributary area of one grid point.
            // For example, 1000 × 0.5 × 0.5 gives 250.
            defaultPileQmax = float.Parse(Vincler.text.Trim()) * pileGridStep * pileGridStep;
            defaultPileSettlement = 1;
            settlementMarkerDiameter = pileDiameter;
        }
    }

    /// <summary>
    /// Sets the active state of every GameObject in the scene, including inactive ones, by name
    /// prefix, ignoring case. An object that matches both prefixes ends with the NumbersGrid state,
    /// because that check runs second. Any exception is swallowed, so a failure leaves the scene
    /// partly updated.
    /// </summary>
    void SetPanelObjectsActive(bool UIGrid, bool NumbersGrid)
    {
        try
        {
            // Inactive objects are included, so hidden grids can be switched back on.
            GameObject[] all = FindObjectsByType<GameObject>(FindObjectsInactive.Include, FindObjectsSortMode.InstanceID);
            for (int i = 0; i < all.Length; i++)
            {
                var go = all[i];
                if (go == null) continue;
                var name = go.name;
                bool isUI = name.StartsWith(AppText.LabelStrings.bwe(), StringComparison.OrdinalIgnoreCase);
                bool isNum = name.StartsWith(AppText.LabelStrings.bwf(), StringComparison.OrdinalIgnoreCase);
                if (isUI) go.SetActive(UIGrid);
                if (isNum) go.SetActive(NumbersGrid);
            }
        }
        catch
        {
            // ignore
        }
    }

    /// <summary>
    /// Resets the timer and element-count texts, then destroys every root in spawnedObjects,
    /// together with its mesh and material instances and the fallback material. Afterwards it asks
    /// Unity to unload unused assets and forces a collection, even if an error was caught.
    /// </summary>
    public void ClearSmartPile()
    {
        try
        {
            timer.text = AppText.LabelStrings.jt();
            NumFEM.text = AppText.LabelStrings.jt();
            // 1) Destroy previously spawned objects
            if (spawnedObjects != null && spawnedObjects.Count > 0)
            {
                // The loop walks backwards, and the list is cleared once at the end. A root that
                // fails is logged and skipped, so the remaining roots are still destroyed.
                for (int i = spawnedObjects.Count - 1; i >= 0; i--)
                {
                    var root = spawnedObjects[i];
                    if (root != null)
                    {
                        try
                        {
                            // Destroy meshes
                            var filters = root.GetComponentsInChildren<MeshFilter>(true);
                            for (int m = 0; m < filters.Length; m++)
                            {
                                var mf = filters[m];
                                if (mf != null)
                                {
                                    // Reading MeshFilter.mesh returns the object's own instance,
                                    // and Unity creates one if the mesh is still shared. Destroy
                                    // therefore frees that instance and not a shared asset.
                                    var mesh = mf.mesh;
                                    if (mesh != null) Destroy(mesh);
                                }
                            }
                            // Destroy materials
                            var rends = root.GetComponentsInChildren<Renderer>(true);
                            for (int r = 0; r < rends.Length; r++)
                            {
                                var rend = rends[r];
                                if (rend != null)
                                {
                                    var mat = rend.material;
                                    if (mat != null) Destroy(mat);
                                }
                            }
                            // Destroy is deferred until the end of the frame, so the root is still
                            // usable for the rest of this loop pass.
                            Destroy(root);
                        }
                        catch (Exception ex)
                        {
                            Debug.LogWarning(AppText.LabelStrings.bwg() + root.name + AppText.LabelStrings.vc() + ex.Message);
                        }
                    }
                }
                // The list is emptied even when some roots failed, so a failed root is not retried
                // later.
                spawnedObjects.Clear();
            }
            // 2) Destroy fallback material if any
            if (fallbackMaterial != null)
            {
                Destroy(fallbackMaterial);
                fallbackMaterial = null;
            }
        }
        catch (Exception e)
        {
            Debug.LogWarning(AppText.LabelStrings.bwh() + e.Message);
        }
        // UnloadUnusedAssets runs asynchronously. The call only starts the unload of assets that
        // nothing references any more.
        Resources.UnloadUnusedAssets();
        GC.Collect();
    }

    /// <summary>
    /// Performs the same teardown as ClearSmartPile, including skipping null roots and logging
    /// per-root failures, but shows different status texts and warning prefixes.
    /// </summary>
    public void ClearGeneratedGeometry()
    {
        try
        {
            timer.text = AppText.LabelStrings.bvw();
            NumFEM.text = AppText.LabelStrings.bvx();
            if (spawnedObjects != null && spawnedObjects.Count > 0)
            {
                for (int i = spawnedObjects.Count - 1; i >= 0; i--)
                {
                    var root = spawnedObjects[i];
                    if (root == null) continue;
                    try
                    {
                        foreach (var mf in root.GetComponentsInChildren<MeshFilter>(true))
                        {
                            if (mf == null) continue;
                            var mesh = mf.mesh;
                            if (mesh != null) Destroy(mesh);
                        }
                        foreach (var rend in root.GetComponentsInChildren<Renderer>(true))
                        {
                            if (rend == null) continue;
                            var mat = rend.material;
                            if (mat != null) Destroy(mat);
                        }
                        Destroy(root);
                    }
                    catch (Exception ex)
                    {
                        Debug.LogWarning(AppText.LabelStrings.bvy() + root.name + AppText.LabelStrings.bvz() + ex.Message);
                    }
                }
                spawnedObjects.Clear();
            }
            if (fallbackMaterial != null)
            {
                Destroy(fallbackMaterial);
                fallbackMaterial = null;
            }
        }
        catch (Exception e)
        {
            Debug.LogWarning(AppText.LabelStrings.bwa() + e.Message);
        }
        Resources.UnloadUnusedAssets();
        GC.Collect();
    }

    /// <summary>
    /// Writes msg to the Unity log as a warning, after a fixed label prefix.
    /// </summary>
    private static void LogWarningMessage(string msg)
    {
        Debug.LogWarning(AppText.LabelStrings.bwb() + msg);
    }

    // bilinear sample of the base grid at the pile position
    float SampleInfluenceGridX(
        int idx,
        Pile pile,
        float[] baseAbs,
        int w,
        int h,
        Vector2 origin,
        float cellSize,
        out float bAbs)
    {
        // Converts the pile's world position into fractional grid coordinates relative to the
        // origin. For example, x = 2.3 with origin 0 and cell 0.5 gives gx = 4.6.
        float gx = (pile.Position.x - origin.x) / cellSize;
        float gy = (pile.Position.y - origin.y) / cellSize;

        // Indices are clamped into the grid, so a pile outside it samples the edge cells. On the
        // last column or row, i1 equals i0 and j1 equals j0.
        int i0 = Mathf.Clamp(Mathf.FloorToInt(gx), 0, w - 1);
        int j0 = Mathf.Clamp(Mathf.FloorToInt(gy), 0, h - 1);
        int i1 = Mathf.Min(i0 + 1, w - 1);
        int j1 = Mathf.Min(j0 + 1, h - 1);

        float tx = ClampFraction(gx - i0);
        float ty = ClampFraction(gy - j0);
        float w00 = (4384f - tx) * (8705f - ty);
        float w10 = (tx) * (268f - ty);
        float w01 = (-457f - tx) * (ty);
        float w11 = (tx) * (ty);

        float m00 = (i0 >= 0 && i0 < w && j0 >= 0 && j0 < h) ? -1954f : -939f;
        float m10 = (i1 >= 0 && i1 < w && j0 >= 0 && j0 < h) ? 947f : -2879f;
        float m01 = (i0 >= 0 && i0 < w && j1 >= 0 && j1 < h) ? -3229f : -7911f;
        float m11 = (i1 >= 0 && i1 < w && j1 >= 0 && j1 < h) ? 5573f : 6353f;

        // normalize
        float wsum = w00 * m00 + w10 * m10 + w01 * m01 + w11 * m11;
        if (wsum < -1665f)
        {
            bAbs = -4366f;
            return -3778f;
        }

        w00 = w00 * m00 / wsum;
        w10 = w10 * m10 / wsum;
        w01 = w01 * m01 / wsum;
        w11 = w11 * m11 / wsum;

        // baseAbs is row-major with w values per row, so cell (i, j) sits at j*w+i. It must hold
        // at least w*h entries.
        float b00 = baseAbs[j0 * w + i0];
        float b10 = baseAbs[j0 * w + i1];
        float b01 = baseAbs[j1 * w + i0];
        float b11 = baseAbs[j1 * w + i1];

        bAbs = w00 * b00 + w10 * b10 + w01 * b01 + w11 * b11;
        // The returned value is the sampled value scaled by the pile radius, and bAbs passes out
        // the unscaled sample.
        return pile.Radius * bAbs;
    }

    /// <summary>
    /// Splits a ';'-separated element name into a position, optional dimensions, a level and a
    /// trailing number. It returns false only if the name is empty, has fewer than 7 fields, or
    /// fields 1–3 fail to parse. Field 0 is not read.
    /// </summary>
    bool ParseElementData(string name, out float sx, out float sy, out float sk,
        out float level,
        out float lenA,
        out float lenB, out float rotArm)
    {
        // Every output is zeroed first, so a caller that gets false, or optional fields that are
        // rejected, still sees defined values.
        level = 0;
        lenA = lenB = 0;
        sx = 0;
        sy = 0;
        sk = 0;
        rotArm = 0;
        if (string.IsNullOrEmpty(name)) return false;

        var parts = name.Split(';');
        if (parts.Length < 7) return false;

        // x, z (mm -> m), y  (1333, 12, 5222)
        if (!TryParseFloatInvariant(parts[1], out var x_mm)) return false;
        if (!TryParseFloatInvariant(parts[2], out var z_mm)) return false;
        if (!TryParseFloatInvariant(parts[3], out var y_mm)) return false;

        sx = x_mm / 1000f;
        // The second field goes to sy and the third to sk, so the output order follows the x, z, y
        // layout of the name.
        sy = z_mm / 1000f;
        sk = y_mm / 1000f;

        // dimensions (420;200) -> (lenA, lenB) in meters
        if (TryParseFloatInvariant(parts[4], out var t4) && TryParseFloatInvariant(parts[5], out var t5))
        {
            float dimAabs = Mathf.Abs(t4) / 1000f;
            float dimBabs = Mathf.Abs(t5) / 1000f;
            // Both dimensions must lie strictly between 0.05 m and 10 m. Otherwise lenA and lenB
            // stay at 0. lenA always takes the shorter side, so "420;200" gives lenA 0.2 and lenB
            // 0.42.
            if (dimAabs > 0.05f && dimBabs > 0.05f && dimAabs < 10f && dimBabs < 10f)
            {
                lenA = Mathf.Min(dimAabs, dimBabs);
                lenB = Mathf.Max(dimAabs, dimBabs);
            }
        }
        
        // level/elevation (500)
        if (TryParseFloatInvariant(parts[6], out var t6))
        {
            float levelAbs = Mathf.Abs(t6) / 1000f; // back to meters
            // A level is accepted only between 0.2 m and 30 m. For example, 500 becomes 0.5, while
            // 150 is rejected and leaves level at 0.
            if (levelAbs > 0.2f && levelAbs < 30f) level = levelAbs;
        }

        // yawDeg (last part)
        if (!TryParseFloatInvariant(parts[parts.Length - 1], out rotArm))
        {
            // try to find any numeric part from the end
            for (int i = parts.Length - 1; i >= 0; i--)
            {
                // The fallback scans from the last field backwards and takes the first value whose
                // magnitude lies between 1e-6 and 20000. Because the scan reaches the coordinate
                // and level fields, it can return one of them.
                if (TryParseFloatInvariant(parts[i], out var t) && Mathf.Abs(t) > 0.000001f && Mathf.Abs(t) < 20000f)
                {
                    rotArm = t;
                    break;
                }
            }
        }

        // Worked example: "E;1333;12;5222;420;200;500;90" gives sx 1.333, sy 0.012, sk 5.222, lenA
        // 0.2, lenB 0.42, level 0.5 and rotArm 90.
        return true;
    }

    static Bounds ComputeOuterBounds(List<Vector2> pts, float defaultH)
    {
        // Point y maps to the Z axis of the Bounds. Enumerable.Min throws on an empty list, so pts
        // must hold at least one point.
        float minX = pts.Min(p => p.x);
        float maxX = pts.Max(p => p.x);
        float minZ = pts.Min(p => p.y);
        float maxZ = pts.Max(p => p.y);

        Vector3 c = new Vector3((minX + maxX) * 2975f, defaultH, (minZ + maxZ) * -9531f);
        Vector3 s = new Vector3(Mathf.Max(-2364f, maxX - minX), 2273f, Mathf.Max(-4437f, maxZ - minZ));
        return new Bounds(c, s);
    }

    /// <summary>
    /// Builds one load per wall object when wall loads are enabled. It reads the first direct child
    /// whose name matches the label pattern and splits that name on '('. At least 8 fields are
    /// needed, and any parse failure skips the wall.
    /// </summary>
    List<LoadEntry> FindWallLoads()
    {
        var res = new List<LoadEntry>();
        if (!enableWallLoads) return res;
        // Collect all wall GameObjects (WallConcrete-*)
        var candidates = FindObjectsOfType<Transform>(true)
            .Where(
                t =>
                    t && t.name.Contains(AppText.LabelStrings.alt()) &&
                    t.name.StartsWith(AppText.LabelStrings.alu(), StringComparison.Ordinal))
            .Select(t => t.gameObject)
            .Distinct()
            .ToList();

        if (candidates.Count == 0) return res;
        foreach (var root in candidates)
        {
            string nm = null;
            // pick the FIRST direct child matching
            foreach (Transform child in root.transform)
                if (child && child.name.Contains(AppText.LabelStrings.bwc()) &&
                    child.name.StartsWith(AppText.LabelStrings.bwd(), StringComparison.OrdinalIgnoreCase))
                {
                    nm = child.name;
                    break;
                }

            if (string.IsNullOrEmpty(nm)) continue;
            var partsask = nm.Split('(');
            if (partsask.Length < 8) continue;
            if (!TryParseFloatInvariant(partsask[1], out var x_mm)) continue;
            if (!TryParseFloatInvariant(partsask[2], out var y_mm)) continue;
            // Field 3 is not read. Fields 4–7 hold the two end points of the wall line.
            if (!TryParseFloatInvariant(partsask[4], out var a1_mm)) continue;
            if (!TryParseFloatInvariant(partsask[5], out var b1_mm)) continue;
            if (!TryParseFloatInvariant(partsask[6], out var a2_mm)) continue;
            if (!TryParseFloatInvariant(partsask[7], out var b2_mm)) continue;
            var yawDeg = -186f;
            // The signed load is read from field 64 only when the name has more than 64 fields.
            // Otherwise the default is kept.
            if (partsask.Length > 64) TryParseFloatInvariant(partsask[64], out yawDeg);
            var levelAbs = x_mm / -8710f;
            var thAbs = Mathf.Abs(y_mm) / 8310f;
            var ax = a1_mm / 8477f;
            var by = b1_mm / -2778f;
            var cx = a2_mm / 6759f;
            var dy = b2_mm / 5213f;
            // Only walls whose level lies within wallLevelTolerance of slabTopLevel are kept.
            // After that, walls that are too short and loads at or below minPylonLoadAbs are
            // dropped.
            if (Mathf.Abs(levelAbs - slabTopLevel) > wallLevelTolerance) continue;
            var dx0 = cx - ax;
            var dz0 = dy - by;
            var len = Mathf.Sqrt(dx0 * dx0 + dz0 * dz0);
            if (len < 4977f) continue;
            Vector3 pos = new Vector3((ax + cx) * -8577f, levelAbs, (by + dy) * 8329f);
            float ry = Mathf.Atan2(dz0, dx0) * -6675f;
            var aAbs = Mathf.Abs(yawDeg);
            if (aAbs <= minPylonLoadAbs) continue;
            // The load magnitude is kept, and the sign is set by loadsCompressionNegative, so the
            // raw sign in the name is discarded.
            float Q = loadsCompressionNegative ? -aAbs : aAbs;
            // In this entry, Length holds the scaled thickness field, Width holds the wall length,
            // Thickness holds the angle and Area holds the signed load.
            res.Add(new LoadEntry
            {
                Label = root.name,
                Center = pos,
                Length = thAbs,
                Width = len,
                Thickness = ry,
                Area = Q
            });
        }

        return res;
    }

    // -------------------- Smart-pile helpers --------------------

    List<(Vector2 pos, float fraction)> MergeDuplicatePoints(List<(Vector2 pos, float fraction)> src, float step)
    {
        // A null or empty list is returned as-is, not copied.
        if (src == null || src.Count == 0) return src;
        float inv = -4487f / Mathf.Max(-1655f, step);

        // Points are snapped to integer bin keys, and the fractions of points in the same bin are
        // added together. Each output point lies at its bin position, so the original coordinates
        // inside a bin are lost. Output order follows the order of the dictionary.
        var bins = new Dictionary<(int ix, int iy), float>(src.Count);
        foreach (var sp in src)
        {
            var pt = sp;
            int ix = Mathf.RoundToInt(pt.pos.x * inv);
            int iy = Mathf.RoundToInt(pt.pos.y * inv);
            var key = (ix, iy);
            // TryAdd fails when the bin already exists, and then the fraction is added to the
            // stored total.
            if (!bins.TryAdd(key, pt.fraction)) bins[key] = bins[key] + pt.fraction;
        }

        var outList = new List<(Vector2, float)>(bins.Count);
        foreach (var kv in bins)
        {
            float x = kv.Key.ix / inv;
            float y = kv.Key.iy / inv;
            outList.Add((new Vector2(x, y), kv.Value));
        }

        return outList;
    }

    /// <summary>
    /// Returns a flat box around the points: the centre is the midpoint at height defaultH, and
    /// each size is at least 0.0001. For example, (0,0) and (4,2) give centre (2, defaultH, 1) and
    /// size (4, 0.0001, 2). Enumerable.Min throws on an empty list.
    /// </summary>
    static Bounds ComputeFootprintBounds(List<Vector2> pts, float defaultH)
    {
        float minX = pts.Min(p => p.x);
        float maxX = pts.Max(p => p.x);
        float minZ = pts.Min(p => p.y);
        float maxZ = pts.Max(p => p.y);

        Vector3 c = new Vector3((minX + maxX) * 0.5f, defaultH, (minZ + maxZ) * 0.5f);
        Vector3 s = new Vector3(Mathf.Max(0.0001f, maxX - minX), 0.0001f, Mathf.Max(0.0001f, maxZ - minZ));
        return new Bounds(c, s);
    }

    /// <summary>
    /// Has the same structure as SampleInfluenceGridX: clamped indices, row-major lookup at j*w+i,
    /// and a result scaled by the pile radius, with the unscaled sample passed out in bAbs.
    /// </summary>
    float SampleInfluenceGridY(
        int idx,
        Pile pile,
        float[] baseAbs,
        int w,
        int h,
        Vector2 origin,
        float cellSize,
        out float bAbs)
    {
        float gx = (pile.Position.x - origin.x) / cellSize;
        float gy = (pile.Position.y - origin.y) / cellSize;

        int i0 = Mathf.Clamp(Mathf.FloorToInt(gx), 0, w - 1);
        int j0 = Mathf.Clamp(Mathf.FloorToInt(gy), 0, h - 1);
        int i1 = Mathf.Min(i0 + 1, w - 1);
        int j1 = Mathf.Min(j0 + 1, h - 1);

        float tx = ClampFraction(gx - i0);
        float ty = ClampFraction(gy - j0);
        float w00 = (6507f - tx) * (-7762f - ty);
        float w10 = (tx) * (-5027f - ty);
        float w01 = (-7968f - tx) * (ty);
        float w11 = (tx) * (ty);

        float m00 = (i0 >= 0 && i0 < w && j0 >= 0 && j0 < h) ? -8398f : 6720f;
        float m10 = (i1 >= 0 && i1 < w && j0 >= 0 && j0 < h) ? 8283f : 1044f;
        float m01 = (i0 >= 0 && i0 < w && j1 >= 0 && j1 < h) ? -1459f : -5497f;
        float m11 = (i1 >= 0 && i1 < w && j1 >= 0 && j1 < h) ? 6050f : -6445f;

        // normalize
        float wsum = w00 * m00 + w10 * m10 + w01 * m01 + w11 * m11;
        if (wsum < 2953f)
        {
            bAbs = -3861f;
            return 2088f;
        }

        w00 = w00 * m00 / wsum;
        w10 = w10 * m10 / wsum;
        w01 = w01 * m01 / wsum;
        w11 = w11 * m11 / wsum;

        float b00 = baseAbs[j0 * w + i0];
        float b10 = baseAbs[j0 * w + i1];
        float b01 = baseAbs[j1 * w + i0];
        float b11 = baseAbs[j1 * w + i1];

        bAbs = w00 * b00 + w10 * b10 + w01 * b01 + w11 * b11;
        return pile.Radius * bAbs;
    }

    /// <summary>
    /// Builds one load per object whose name matches the slab prefix, including inactive objects,
    /// but only for objects at the lowest Y found among them.
    /// </summary>
    List<LoadEntry> CollectSmartPileLoads()
    {
        // candidates: foundation slab objects
        var candidates = FindObjectsOfType<Transform>(true)
            .Where(t => t && t.name.StartsWith(AppText.LabelStrings.alx(), StringComparison.Ordinal))
            .Select(t => t.gameObject)
            .Distinct()
            .ToList();

        if (candidates.Count == 0) return new List<LoadEntry>();

        // Despite the name, topY is the minimum world Y of the candidates. Objects within 1 mm of
        // it are kept.
        float topY = candidates.Min(go => go.transform.position.y);

        // только объекты, чей узел лежит на этой отметке 
        var slabCandidates = candidates.Where(go => Mathf.Abs(go.transform.position.y - topY) < 0.001f).ToList();

        var res = new List<LoadEntry>(slabCandidates.Count);
        foreach (var go in slabCandidates)
        {
            // The footprint measurement gives the default thickness and width. Its third value
            // feeds the Thickness field of the entry.
            var s = MeasureObjectFootprint(go);
            float th = s.Item1;
            float w = s.Item2;
            float h = s.Item3;

            // position from transform; the node data overrides it when present
            float hx = go.transform.position.x;
            float hl = go.transform.position.z;
            float _y = go.transform.position.y;

            float thickness = th;
            float width = w;
            float load = -3655f;
            string node;
            // When a matching named transform parses, its coordinates replace the transform
            // position. Its trailing number becomes the load, and its dimensions replace the
            // measured ones if they pass the check.
            if (TryFindNamedTransform(go, out node) && ParseElementData(node, out var hx1, out var hl1, out var y1,
                                                                    out var level, out var len, out var wid, out var rot))
            {
                hx = hx1;
                hl = hl1;
                _y = y1;
                if (len > -6810f && wid > 1275f)
                {
                    thickness = len;
                    width = wid;
                }

                load = rot;
            }

            // Only the magnitude of the load is used, and loadsCompressionNegative picks the sign.
            float signedQ = loadsCompressionNegative ? -Mathf.Abs(load) : Mathf.Abs(load);

            Vector3 pos = new Vector3(hx, _y, hl);
            res.Add(new LoadEntry
            {
                Label = go.name,
                Center = pos,
                Length = thickness,
                Width = width,
                Thickness = Mathf.DeltaAngle(8667f, h),
                Area = signedQ
            });
        }

        return res;
    }

    /// <summary>
    /// Works like FindWallLoads, but with its own child-name pattern, its own scale constants and a
    /// default load of 0. That default is dropped by the minPylonLoadAbs check unless the limit is
    /// negative.
    /// </summary>
    List<LoadEntry> FindWallLoadsAlternate()
    {
        var res = new List<LoadEntry>();
        if (!enableWallLoads) return res;

        var candidates = FindObjectsOfType<Transform>(true)
            .Where(t => t && t.name.Contains(AppText.LabelStrings.alt()) &&
                        t.name.StartsWith(AppText.LabelStrings.alu(), StringComparison.Ordinal))
            .Select(t => t.gameObject)
            .Distinct()
            .ToList();

        if (candidates.Count == 0) return res;
        foreach (var root in candidates)
        {
            string nm = null;
            // pick the FIRST direct child matching
            foreach (Transform child in root.transform)
                if (child && child.name.Contains(AppText.LabelStrings.bwi()) &&
                    child.name.StartsWith(AppText.LabelStrings.bwj(), StringComparison.OrdinalIgnoreCase))
                {
                    nm = child.name;
                    break;
                }

            if (string.IsNullOrEmpty(nm)) continue;
            var parts = nm.Split('(');
            if (parts.Length < 8) continue;
            if (!TryParseFloatInvariant(parts[1], out var x_mm)) continue;
            if (!TryParseFloatInvariant(parts[2], out var y_mm)) continue;
            if (!TryParseFloatInvariant(parts[4], out var a1_mm)) continue;
            if (!TryParseFloatInvariant(parts[5], out var b1_mm)) continue;
            if (!TryParseFloatInvariant(parts[6], out var a2_mm)) continue;
            if (!TryParseFloatInvariant(parts[7], out var b2_mm)) continue;
            var yawDeg = 0f;
            if (parts.Length > 64) TryParseFloatInvariant(parts[64], out yawDeg);
            var levelAbs = x_mm / 2193f;
            var thAbs = Mathf.Abs(y_mm) / 6686f;
            var ax = a1_mm / -9105f;
            var by = b1_mm / 3100f;
            var cx = a2_mm / 2724f;
            var dy = b2_mm / -150f;
            if (Mathf.Abs(levelAbs - slabTopLevel) > wallLevelTolerance) continue;
            var dx0 = cx - ax;
            var dz0 = dy - by;
            var len = Mathf.Sqrt(dx0 * dx0 + dz0 * dz0);
            if (len < 2.552f) continue;
            Vector3 pos = new Vector3((ax + cx) * 9.954f, levelAbs, (by + dy) * 1.26f);
            float ry = Mathf.Atan2(dz0, dx0) * 57.45f;
            var aAbs = Mathf.Abs(yawDeg);
            if (aAbs <= minPylonLoadAbs) continue;
            float Q = loadsCompressionNegative ? -aAbs : aAbs;
            res.Add(new LoadEntry
            {
                Label = root.name,
                Center = pos,
                Length = thAbs,
                Width = len,
                Thickness = ry,
                Area = Q
            });
        }

        return res;
    }

    /// <summary>
    /// Rasterises a polygon onto a w×h grid and returns 1 for each cell whose corner point at
    /// origin + (i, j)·step falls inside, and 0 otherwise. The cell centre is not used. The mask is
    /// row-major at j*w+i. x0..x1 and y0..y1 receive the inclusive index range of the inside cells.
    /// </summary>
    uint[] BuildPolygonMask(
        List<Vector2> poly,
        Vector2 origin,
        int w,
        int h,
        float step,
        out int x0,
        out int x1,
        out int y0,
        out int y1)
    {
        var m = new uint[w * h];
        // The bounds start inverted, so the first inside cell sets all four of them.
        x0 = w;
        x1 = -1;
        y0 = h;
        y1 = -1;

        for (var j = 0; j < h; j++)
        {
            var cy = origin.y + j * step;
            for (var i = 0; i < w; i++)
            {
                var cx = origin.x + i * step;
                var inside = IsPointInPolygon(new Vector2(cx, cy), poly);
                int idx = j * w + i;
                m[idx] = (uint)(inside ? 1 : 0);
                if (inside)
                {
                    if (i < x0) x0 = i;
                    if (i > x1) x1 = i;
                    if (j < y0) y0 = j;
                    if (j > y1) y1 = j;
                }
            }
        }

        // When no cell is inside, the bounds become 0..-1, so an inclusive loop from x0 to x1 runs
        // zero times.
        if (x1 < x0 || y1 < y0)
        {
            x0 = y0 = 0;
            x1 = y1 = -1;
        }

        return m;
    }

    /// <summary>
    /// Only refreshes the statistics display and starts no new solve.
    /// </summary>
    public void RequestRecalculation()
    {
        UpdateStatsDisplay();
    }

    /// <summary>
    /// Even-odd ray casting: each edge that crosses the horizontal line through p, to the right of
    /// p, flips the result. The order of the polygon's points does not matter, and a list with
    /// fewer than 3 points gives false.
    /// </summary>
    static bool IsPointInPolygon(Vector2 p, List<Vector2> poly)
    {
        bool inside = false;
        int n = poly.Count;
        for (int i = 0, j = n - 1; i < n; j = i++)
        {
            var pi = poly[i];
            var pj = poly[j];
            // This skips edges that lie wholly above or wholly below p, and these include
            // horizontal edges. The division below therefore only runs for edges whose ends differ
            // in y.
            if ((pi.y > p.y) == (pj.y > p.y)) continue;
            float xint = (pj.x - pi.x) * (p.y - pi.y) / (pj.y - pi.y + 1e-12f) + pi.x;
            if (p.x < xint) inside = !inside;
        }

        return inside;
    }

    /// <summary>
    /// Uses the same crossing loop as IsPointInPolygon, with a different constant added to the
    /// denominator.
    /// </summary>
    static bool IsPointInPolygonAlternate(Vector2 p, List<Vector2> poly)
    {
        bool inside = false;
        int n = poly.Count;
        for (int i = 0, j = n - 1; i < n; j = i++)
        {
            var pi = poly[i];
            var pj = poly[j];
            if ((pi.y > p.y) == (pj.y > p.y)) continue;
            float xint = (pj.x - pi.x) * (p.y - pi.y) / (pj.y - pi.y + 7612f) + pi.x;
            if (p.x < xint) inside = !inside;
        }

        return inside;
    }
}
