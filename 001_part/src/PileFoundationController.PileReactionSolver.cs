/*
 * Computes pile reactions for a slab on piles by treating the slab as a plate on a node grid.
 * TryPrepareSlab finds the slab footprint and rasterizes it into an active-node mask. It also
 * coarsens the spacing until the node count fits the GPU limit, and it gathers point loads and
 * pile positions. SolvePileReactions takes those outputs and spreads loads and pile spring
 * stiffness onto nodes with bilinear weights. It then runs Jacobi iterations of the plate equation
 * in a compute shader and turns the read-back deflections into per-pile reactions and residual
 * diagnostics. Instance fields such as the footprint data, the colour range limits and the summary
 * text fields are written along the way.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using TMPro;
using System.Linq;
using System.Globalization;
using Vector2 = UnityEngine.Vector2;

public partial class PileFoundationController : MonoBehaviour
{
    /// <summary>
    /// Returns a map from pile index to reaction and fills diag. All inputs share one grid: node
    /// (i,k) sits at origin + (i,k)·h and is stored at index k·nx + i, so cellXy must hold nx·ny
    /// entries. Each pile's Radius is used as its spring stiffness. Piles are changed in place:
    /// grid indices, fractions, Value and Weight.
    /// </summary>
    private Dictionary<int, float> SolvePileReactions(
    Vector2 origin,
    int nx, int ny,
    float h,
    uint[] cellXy,              // 0/1 на сетке (size=nx*ny)
    List<(Vector2 pos, float Fz_t)> loads,
    List<Pile> piles,
    float thickness, out Diag diag
)
    {
        int N = nx * ny;
        float h2 = h * h;
        // w starts at zero, so the iteration begins from an undeformed plate; wNext only seeds the
        // second buffer of the ping-pong pair.
        float[] w = new float[N];
        float[] wNext = new float[N];
        float[] rhs = new float[N];
        float[] springK = new float[N];
        int[] mask = new int[N];

        // активная маска
        for (int i = 0; i < N; i++) mask[i] = (cellXy[i] == 0) ? 0 : 1;

        // ---- 1) EQUIVALENT CONCRETE LOADS: total exactly conserved (bilinear weights)
        int loadsOk = 0, loadsOut = 0, loadsBad = 0, loadsInactive = 0;
        // rhs receives load per unit cell area (force divided by h²); the counters only feed the
        // log line below.
        DistributePointLoads(
            loads, origin, h, nx, ny, mask, h2, rhs,
            out loadsOk, out loadsOut, out loadsBad, out loadsInactive);

        if (verbose) LogMessage($"[LoadDiag] ok={loadsOk}, out={loadsOut}, inactive={loadsInactive}, bad={loadsBad}");


        // ---- 2) Spread pile stiffness: bilinear weights over active cells (conserves total) ----
        int shiftOk = 0, shiftFallback = 0;

        // Each pile's stiffness is split over the four nodes around it, renormalized over the
        // active ones. The full stiffness therefore lands on the grid whenever any of the four
        // nodes is active.
        for (int pi = 0; pi < piles.Count; pi++)
        {
            Pile p = piles[pi];

            float gx = (p.Position.x - origin.x) / h;
            float gz = (p.Position.y - origin.y) / h;

            int i0 = Mathf.Clamp(Mathf.FloorToInt(gx), 0, nx - 1);
            int k0 = Mathf.Clamp(Mathf.FloorToInt(gz), 0, ny - 1);
            // At the last column or row, i1 equals i0 (or k1 equals k0), so two weights hit the
            // same node and the stiffness is still fully added.
            int i1 = Mathf.Min(i0 + 1, nx - 1);
            int k1 = Mathf.Min(k0 + 1, ny - 1);

            float fx = ClampFraction(gx - i0);
            float fz = ClampFraction(gz - k0);

            // Example: a pile at origin + (1.3h, 2.6h) gives i0=1, k0=2, fx=0.3, fz=0.6 and
            // weights 0.28, 0.12, 0.42, 0.18, which sum to 1.
            float a00 = (1 - fx) * (1 - fz);
            float a10 = fx * (1 - fz);
            float a01 = (1 - fx) * fz;
            float a11 = fx * fz;

            float m00 = (mask[k0 * nx + i0] != 0) ? 1f : 0f;
            float m10 = (mask[k0 * nx + i1] != 0) ? 1f : 0f;
            float m01 = (mask[k1 * nx + i0] != 0) ? 1f : 0f;
            float m11 = (mask[k1 * nx + i1] != 0) ? 1f : 0f;

            // sum is the share of weight on active nodes, and dividing by it below rescales the
            // remaining weights to total 1. Example: if node (i1,k0) is inactive in the case
            // above, sum=0.88 and the weights become about 0.318, 0, 0.477, 0.205.
            float sum = a00 * m00 + a10 * m10 + a01 * m01 + a11 * m11;

            if (sum < 1e-12f)
            {
                // весь шаблон 2x2 неактивен: кладём всё в первую активную ячейку окрестности 3x3
                bool found = false;
                // Scans rows dk=-1..1 and then columns di=-1..1, clamped to the grid, and gives
                // the whole stiffness to the first active node found. If none is active, the pile
                // adds no stiffness and is not counted as a fallback.
                for (int dk = -1; dk <= 1 && !found; dk++)
                {
                    for (int di = -1; di <= 1 && !found; di++)
                    {
                        int i = Mathf.Clamp(i0 + di, 0, nx - 1);
                        int k = Mathf.Clamp(k0 + dk, 0, ny - 1);
                        if (mask[k * nx + i] != 0)
                        {
                            springK[k * nx + i] += p.Radius;
                            found = true;
                            shiftFallback++;
                        }
                    }
                }
                // Grid indices and fractions are stored on the pile in both branches, in the
                // fields Stiffness and Modulus; the debug output below reads them back.
                p.RowIndex = i0;
                p.ColumnIndex = k0;
                p.Stiffness = fx;
                p.Modulus = fz;
            }
            else
            {
                // распределяем по активным ячейкам
                a00 = a00 * m00 / sum;
                a10 = a10 * m10 / sum;
                a01 = a01 * m01 / sum;
                a11 = a11 * m11 / sum;

                springK[k0 * nx + i0] += p.Radius * a00;
                springK[k0 * nx + i1] += p.Radius * a10;
                springK[k1 * nx + i0] += p.Radius * a01;
                springK[k1 * nx + i1] += p.Radius * a11;

                p.RowIndex = i0;
                p.ColumnIndex = k0;
                p.Stiffness = fx;
                p.Modulus = fz;
                shiftOk++;
            }
        }

        // cells counts nodes that received positive stiffness, which can be fewer than the piles
        // when piles share nodes.
        if (verbose) LogMessage($"[PileShift] ok={shiftOk}, fallback={shiftFallback}, cells={springK.Count(v => v > 0f)}");

        // sum of nodal equivalent concrete loads (B-term)
        float sumB = 0f, sumBabs = 0f;
        for (int k = 0; k < ny; k++)
        {
            for (int i = 0; i < nx; i++)
            {
                // rhs holds load per unit area, so multiplying by h² restores the nodal force. For
                // example, a 10 t load with h=0.5 was stored as 40 and returns to 10. sumB
                // therefore totals only the loads that were placed, not the bad or outside ones.
                float b = rhs[k * nx + i] * h2;
                sumB += b;
                sumBabs += Mathf.Abs(b);
            }
        }

        // ---- 3) Jacobi iterations on the GPU ----
        float D = useDirectD
            ? plateRigidityD
            : (E_ton_per_m2 * thickness * thickness * thickness) / (12f * (1f - nu * nu));

        // D is either given directly or computed as the plate flexural rigidity E·t³/(12(1−ν²)).
        // For example, E=3e6, t=0.3 and ν=0.2 give 81000/11.52 ≈ 7031. The stencil is scaled by
        // 1/h⁴, so h=0.5 gives invh4=16.
        float invh4 = 1f / (h * h * h * h);

        // The four values match the 13-point finite-difference biharmonic stencil with its sign
        // flipped: centre −20, axial neighbours 8, diagonal neighbours −2 and neighbours two steps
        // away −1, all multiplied by D/h⁴.
        float cC = -20f * D * invh4;
        float cX = 8f * D * invh4;
        float cX2 = -1f * D * invh4;
        float cXZ = -2f * D * invh4;

        // Each buffer holds N four-byte elements, which fits both the float arrays and the int
        // mask; all five are disposed after read-back.
        var bufW = new ComputeBuffer(N, 4);
        var bufWNext = new ComputeBuffer(N, 4);
        var bufRhs = new ComputeBuffer(N, 4);
        var bufK = new ComputeBuffer(N, 4);
        var bufMask = new ComputeBuffer(N, 4);

        bufW.SetData(w);
        bufWNext.SetData(wNext);
        bufRhs.SetData(rhs);
        bufK.SetData(springK);
        bufMask.SetData(mask);

        int kernel = plateShader.FindKernel(AppText.LabelStrings.bxl());
        plateShader.SetInt(AppText.LabelStrings.bxm(), nx);
        plateShader.SetInt(AppText.LabelStrings.bxn(), ny);
        plateShader.SetFloat(AppText.LabelStrings.bxo(), cC);
        plateShader.SetFloat(AppText.LabelStrings.bxp(), cX);
        plateShader.SetFloat(AppText.LabelStrings.bxq(), cX2);
        plateShader.SetFloat(AppText.LabelStrings.bxr(), cXZ);
        // relax is limited to [0,1] and wClamp to at least 1 before upload.
        plateShader.SetFloat(AppText.LabelStrings.bxs(), Mathf.Clamp01(relax));
        plateShader.SetFloat(AppText.LabelStrings.bxt(), Mathf.Max(1f, wClamp));
        // Any boundary setting other than Zero is passed as 1.
        plateShader.SetInt(AppText.LabelStrings.bxu(), boundary == Boundary.Zero ? 0 : 1);
        plateShader.SetInt(AppText.LabelStrings.bxv(), (int)freeEdgeScheme);
        plateShader.SetBuffer(kernel, AppText.LabelStrings.bxw(), bufW);
        plateShader.SetBuffer(kernel, AppText.LabelStrings.bxx(), bufWNext);
        plateShader.SetBuffer(kernel, AppText.LabelStrings.bxy(), bufRhs);
        plateShader.SetBuffer(kernel, AppText.LabelStrings.bxz(), bufK);
        plateShader.SetBuffer(kernel, AppText.LabelStrings.bya(), bufMask);

        // One thread group per 8 nodes in each direction, rounded up and at least one; for
        // example, nx=50 gives 7 groups.
        int groupsX = Mathf.Max(1, Mathf.CeilToInt(nx / 8f));
        int groupsY = Mathf.Max(1, Mathf.CeilToInt(ny / 8f));

        int dumps = 0;
        // The total dispatch count is max(0, iterations), split into batches of at most
        // maxIterationsPerBatch. For example, 2500 with a batch size of 1000 runs 1000, 1000, then
        // 500. A non-positive count skips the loop, so the deflection stays zero.
        int totalIterations = Mathf.Max(0, iterations);
        int batchSize = Mathf.Max(1, maxIterationsPerBatch);
        int done = 0;

        while (done < totalIterations)
        {
            int batch = Mathf.Min(batchSize, totalIterations - done);
            for (int b = 0; b < batch; b++)
            {
                int it = done + b;
                plateShader.Dispatch(kernel, groupsX, groupsY, 1);

                // ping-pong
                ComputeBuffer tmp = bufW;
                // After each dispatch, the freshly written buffer becomes the next step's input
                // and the old input becomes its output. Each step therefore reads the previous
                // result without copying data.
                bufW = bufWNext;
                bufWNext = tmp;
                plateShader.SetBuffer(kernel, AppText.LabelStrings.byb(), bufW);
                plateShader.SetBuffer(kernel, AppText.LabelStrings.byc(), bufWNext);

                // A CPU read-back inside the loop happens only every debugStepEvery iterations,
                // and at most debugMaxDumps times unless that limit is zero or negative.
                if (debugStepEvery > 0 && (it + 1) % debugStepEvery == 0)
                {
                    if (debugMaxDumps <= 0 || dumps < debugMaxDumps)
                    {
                        bufW.GetData(w);
                        float stepMin = w.Min();
                        float stepMax = w.Max();
                        Debug.Log(string.Format(AppText.LabelStrings.byd(), it + 1, stepMin, stepMax));
                        dumps++;
                    }
                }
            }
            done += batch;
        }

        // After the loop, bufW holds the newest result because the last swap moved the latest
        // output into it; bufWNext holds the step before.
        bufW.GetData(w);
        bufW.Dispose();
        bufWNext.Dispose();
        bufRhs.Dispose();
        bufK.Dispose();
        bufMask.Dispose();

        // ---- 4) Reactions / diagnostics ----
        float minW = w.Min();
        float maxW = w.Max();

        // reactions
        var R = new Dictionary<int, float>(piles.Count);
        float sumR = 0f, sumRabs = 0f;
        float minLoadIdx = float.PositiveInfinity;
        float maxLoadIdx = float.NegativeInfinity;

        for (int pi = 0; pi < piles.Count; pi++)
        {
            float pidx;
            // Rp is the reaction and pidx the load index that InterpolateReaction returns for this
            // pile. pidx is stored as the pile's Value and tracked for the colour range.
            float Rp = InterpolateReaction(pi, piles[pi], w, nx, ny, origin, h, out pidx);
            piles[pi].Value = pidx;

            if (pidx < minLoadIdx) minLoadIdx = pidx;
            if (pidx > maxLoadIdx) maxLoadIdx = pidx;

            // The sign is flipped before summing, so sumR and the residual use the same convention
            // as R and the piles' Weight.
            if (reactionsCompressionNegative)
                Rp = -Rp;

            R[pi] = Rp;
            piles[pi].Weight = Rp;
            sumR += Rp;
            sumRabs += Mathf.Abs(Rp);

            // Only the pile whose index equals debugPileId logs details.
            if (pi == debugPileId)
            {
                Pile p = piles[pi];
                Debug.Log($"[Debug] pi={pi} R={Rp} io={p.RowIndex} ko={p.ColumnIndex} fx={p.Stiffness} fz={p.Modulus}");

                if (debugDumpBnearPiles)
                {
                    // нагрузки B в окрестности 3x3 вокруг ячейки сваи
                    var rows = new List<string>();
                    // Prints rows from ColumnIndex+1 down to ColumnIndex−1, so higher k appears on
                    // top, with columns running left to right. Nodes outside the grid show a
                    // placeholder.
                    for (int kk = p.ColumnIndex + 1; kk >= p.ColumnIndex - 1; kk--)
                    {
                        var cols = new List<string>();
                        for (int ii = p.RowIndex - 1; ii <= p.RowIndex + 1; ii++)
                        {
                            if (ii < 0 || ii >= nx || kk < 0 || kk >= ny) { cols.Add("x.xxxxxxxxx"); continue; }
                            float bCell = rhs[kk * nx + ii] * h2;
                            cols.Add(bCell.ToString("F6", CultureInfo.InvariantCulture));
                        }
                        rows.Add(string.Join(" ", cols));
                    }

                    Debug.Log("[Debug] B near pile cell:\n" + string.Join("\n", rows));
                }
            }
        }

        // With no piles both extremes stay infinite and the range falls back to zero; otherwise
        // both ends are stored multiplied by 1000.
        if (float.IsInfinity(minLoadIdx) || float.IsInfinity(maxLoadIdx))
        {
            colorMin2 = 0f;
            cachedLimit = 0f;
        }
        else
        {
            colorMin2 = minLoadIdx * 1000f;
            cachedLimit = maxLoadIdx * 1000f;
        }

        // Scale reactions so that their absolute sum matches the absolute load sum when requested
        if (normalizeReactionsToLoads && sumRabs > 1e-20f && sumBabs > 0f)
        {
            // Every reaction is multiplied by the same factor, so signs and ratios are kept and
            // only the overall magnitude changes. For example, sumBabs=120 and sumRabs=100 give
            // k=1.2. This is skipped when reactions are all near zero or there is no load.
            float k = sumBabs / sumRabs;

            sumR = 0f;
            sumRabs = 0f;

            // Iterates over a copy of the keys so that R's values can be written inside the loop.
            foreach (int key in R.Keys.ToList())
            {
                float v = R[key] * k;
                R[key] = v;
                sumR += v;
                sumRabs += Mathf.Abs(v);
            }

            // write back to piles
            for (int i = 0; i < piles.Count; i++)
            {
                // The keys are exactly 0..piles.Count−1 because R was filled by pile index above.
                piles[i].Weight = R[i];
            }
        }

        // The residual is summed reactions minus summed nodal loads. It is logged and shown in
        // whichever of the three text fields are assigned.
        float resid = sumR - sumB;
        Debug.Log(
            $"[Resid] sum(B)={sumB}, sum(R)={sumR}, ΣB_abs={sumBabs}, ΣR_abs={sumRabs}, resid={resid}"
        );

        if (SumN != null)
            SumN.text = sumB.ToString("0.00", CultureInfo.InvariantCulture);

        if (SumR != null)
            SumR.text = sumR.ToString("0.00", CultureInfo.InvariantCulture);

        if (Diff != null)
            Diff.text = resid.ToString("0.00", CultureInfo.InvariantCulture);

        // iters records the iterations setting as given, before the non-negative limit applied
        // above.
        diag = new Diag
        {
            D = D,
            iters = iterations,

            sumB = sumB,
            sumR = sumR,
            sumBabs = sumBabs,
            sumRabs = sumRabs,

            minW = minW,
            maxW = maxW,
        };

        return R;
    }


    bool IsSlabObject(GameObject go)
    {
        // Case-insensitive substring match of slabNameMustContain against the object's name.
        return go.name.IndexOf(slabNameMustContain, StringComparison.OrdinalIgnoreCase) >= 0;
    }

    /// <summary>
    /// Samples deflection w at the pile by bilinear interpolation and returns stiffness (Radius)
    /// times deflection; for example, Radius 6000 and Wp=0.002 give 12. The masks here test only
    /// index bounds, not the active mask. With nx and ny at least 1, the clamped indices are all in
    /// range, so the weights stay plain bilinear.
    /// </summary>
    float SamplePileDisplacement(int refIndex, Pile p, float[] w, int nx, int ny, Vector2 origin, float h, out float Wp)
    {
        float gx = (p.Position.x - origin.x) / h;
        float gz = (p.Position.y - origin.y) / h;

        int i0 = Mathf.Clamp(Mathf.FloorToInt(gx), 0, nx - 1);
        int k0 = Mathf.Clamp(Mathf.FloorToInt(gz), 0, ny - 1);
        int i1 = Mathf.Min(i0 + 1, nx - 1);
        int k1 = Mathf.Min(k0 + 1, ny - 1);

        float fx = ClampFraction(gx - i0);
        float fz = ClampFraction(gz - k0);

        float a00 = (1 - fx) * (1 - fz);
        float a10 = fx * (1 - fz);
        float a01 = (1 - fx) * fz;
        float a11 = fx * fz;

        float m00 = (i0 >= 0 && i0 < nx && k0 >= 0 && k0 < ny) ? 1f : 0f;
        float m10 = (i1 >= 0 && i1 < nx && k0 >= 0 && k0 < ny) ? 1f : 0f;
        float m01 = (i0 >= 0 && i0 < nx && k1 >= 0 && k1 < ny) ? 1f : 0f;
        float m11 = (i1 >= 0 && i1 < nx && k1 >= 0 && k1 < ny) ? 1f : 0f;

        float sum = a00 * m00 + a10 * m10 + a01 * m01 + a11 * m11;
        if (sum < 1e-12f)
        {
            Wp = 0f;
            return 0f;
        }

        a00 = a00 * m00 / sum;
        a10 = a10 * m10 / sum;
        a01 = a01 * m01 / sum;
        a11 = a11 * m11 / sum;

        float w00 = w[k0 * nx + i0];
        float w10 = w[k0 * nx + i1];
        float w01 = w[k1 * nx + i0];
        float w11 = w[k1 * nx + i1];

        Wp = a00 * w00 + a10 * w10 + a01 * w01 + a11 * w11;

        return p.Radius * Wp;
    }

    // Разбрасываем узловые нагрузки по активным ячейкам bilinear-весами (сумма сохраняется).
    // Если шаблон 2x2 целиком неактивен — нагрузка уходит в ближайшую активную ячейку.
    void DistributePointLoads(
        List<(Vector2 pos, float Fz_t)> loads,
        UnityEngine.Vector2 origin, float h, int nx, int ny,
        int[] maskActive01,
        float h2,
        float[] rhs,
        out int ok, out int outside, out int bad, out int snapped)
    {
        // ok counts every placed load, including snapped ones, so snapped is a subset of ok. A
        // null or empty list leaves rhs unchanged.
        ok = outside = bad = snapped = 0;
        if (loads == null || loads.Count == 0) return;

        // Contributions are summed per node first and then added to rhs at the end; rhs is added
        // to, not overwritten.
        var acc = new Dictionary<int, float>(loads.Count * 4);

        foreach (var ld in loads)
        {
            // A load with any non-finite coordinate or force is counted as bad and skipped.
            if (!float.IsFinite(ld.pos.x) || !float.IsFinite(ld.pos.y) || !float.IsFinite(ld.Fz_t))
            {
                bad++;
                continue;
            }

            float x = (ld.pos.x - origin.x) / h;
            float y = (ld.pos.y - origin.y) / h;

            // Loads up to one cell beyond the grid on any side are accepted and clamped onto edge
            // nodes. For example, x=−0.5 gives i0=0 and fx=0, so the load goes to column 0. Loads
            // farther out are counted as outside.
            if (x < -1f || y < -1f || x > nx || y > ny)
            {
                outside++;
                continue;
            }

            int i0 = Mathf.Clamp(Mathf.FloorToInt(x), 0, nx - 1);
            int k0 = Mathf.Clamp(Mathf.FloorToInt(y), 0, ny - 1);
            int i1 = Mathf.Min(i0 + 1, nx - 1);
            int k1 = Mathf.Min(k0 + 1, ny - 1);

            float fx = Mathf.Clamp01(x - i0);
            float fz = Mathf.Clamp01(y - k0);

            float w00 = (1f - fx) * (1f - fz);
            float w10 = fx * (1f - fz);
            float w01 = (1f - fx) * fz;
            float w11 = fx * fz;

            float i00 = maskActive01[k0 * nx + i0] != 0 ? 1f : 0f;
            float i10 = maskActive01[k0 * nx + i1] != 0 ? 1f : 0f;
            float i01 = maskActive01[k1 * nx + i0] != 0 ? 1f : 0f;
            float i11 = maskActive01[k1 * nx + i1] != 0 ? 1f : 0f;

            float sum = w00 * i00 + w10 * i10 + w01 * i01 + w11 * i11;

            // This threshold (1e-6) is coarser than the one used for pile stiffness.
            if (sum < 1e-6f)
            {
                // ближайшая активная ячейка в радиусе 3 ячеек
                int bestI = -1, bestK = -1;
                float bestD2 = float.PositiveInfinity;
                // px and py recover the load's world position from grid coordinates. Active nodes
                // within three indices in each direction are compared by squared distance. Ties
                // keep the first node found (lower k, then lower i) because the comparison is
                // strict.
                float px = origin.x + x * h;
                float py = origin.y + y * h;

                for (int k = Mathf.Max(0, k0 - 3); k <= Mathf.Min(ny - 1, k0 + 3); k++)
                {
                    for (int i = Mathf.Max(0, i0 - 3); i <= Mathf.Min(nx - 1, i0 + 3); i++)
                    {
                        if (maskActive01[k * nx + i] == 0) continue;

                        float cx = origin.x + i * h;
                        float cy = origin.y + k * h;
                        float d2 = (cx - px) * (cx - px) + (cy - py) * (cy - py);
                        if (d2 < bestD2)
                        {
                            bestD2 = d2;
                            bestI = i;
                            bestK = k;
                        }
                    }
                }

                if (bestI >= 0)
                {
                    int idx = bestK * nx + bestI;
                    // The whole force, divided by cell area, goes to that one node. If no active
                    // node is within reach, the load counts as outside and is dropped.
                    float q = ld.Fz_t / h2;
                    if (!acc.TryAdd(idx, q)) acc[idx] += q;
                    ok++;
                    snapped++;
                }
                else
                {
                    outside++;
                }
                continue;
            }

            w00 = w00 * i00 / sum;
            w10 = w10 * i10 / sum;
            w01 = w01 * i01 / sum;
            w11 = w11 * i11 / sum;

            // нагрузка на единицу площади ячейки
            float qn = ld.Fz_t / h2;
            int idx00 = k0 * nx + i0;
            int idx10 = k0 * nx + i1;
            int idx01 = k1 * nx + i0;
            int idx11 = k1 * nx + i1;

            // TryAdd inserts a new entry for the node, or else the share is added to the existing
            // one. The renormalized weights sum to 1, so the load's full force is kept.
            if (!acc.TryAdd(idx00, qn * w00)) acc[idx00] += qn * w00;
            if (!acc.TryAdd(idx10, qn * w10)) acc[idx10] += qn * w10;
            if (!acc.TryAdd(idx01, qn * w01)) acc[idx01] += qn * w01;
            if (!acc.TryAdd(idx11, qn * w11)) acc[idx11] += qn * w11;
            ok++;
        }

        foreach (var kv in acc)
            rhs[kv.Key] += kv.Value;
    }

    /// <summary>
    /// Every output and baseHeight is reset first, so a false return leaves empty values. As side
    /// effects it sets footprintPoints, slabTopLevel, slabBottom, footprintBounds and
    /// activeCellCount.
    /// </summary>
    bool TryPrepareSlab(
        out Vector2 origin, out int nx, out int ny, out float h, out uint[] cellXy, out float thickness,
        out List<(Vector2 pos, float Fz_t)> pointLoads, out List<Pile> piles, out int pileStepCells)
    {
        origin = default(Vector2);
        nx = ny = 0;
        h = 0f;
        cellXy = null;
        thickness = 0f;
        pointLoads = null;
        piles = null;
        pileStepCells = 0;
        baseHeight = 0f;

        // Fails early without a compute shader, which the solver dispatches.
        if (plateShader == null)
        {
            LogError(AppText.LabelStrings.byo());
            return false;
        }

        float sourceThickness;
        if (!TryFindSlabPick(out footprintPoints, out slabTopLevel, out sourceThickness))
        {
            LogError(AppText.LabelStrings.byp());
            return false;
        }

        // A non-positive thickness from the pick falls back to slabThickness.
        thickness = sourceThickness > 0f ? sourceThickness : slabThickness;
        slabBottom = slabTopLevel - thickness;
        footprintBounds = ComputeFootprintBounds(footprintPoints, slabTopLevel);
        LogMessage(string.Format(AppText.LabelStrings.byq(),
            footprintPoints.Count, footprintBounds.size.x, footprintBounds.size.z, slabTopLevel, thickness));

        // Spacing is at least 0.05, whatever cellSize holds.
        h = Mathf.Max(0.05f, cellSize);
        Vector2 fullOrigin = new Vector2(footprintBounds.min.x, footprintBounds.min.z);

        int fullNx, fullNy, minI, maxI, minK, maxK;
        uint[] fullMask;
        int attempt = 0;
        bool fits = false;

        // при превышении лимита узлов огрубляем сетку
        do
        {
            // At most nine attempts run: the loop stops when the grid fits or after attempt 9.
            attempt++;
            // The full grid spans the footprint bounds with at least 8 nodes per side; for
            // example, a width of 10.2 with h=0.5 gives ceil(20.4)+1 = 22 nodes.
            fullNx = Mathf.Max(8, Mathf.CeilToInt(footprintBounds.size.x / h) + 1);
            fullNy = Mathf.Max(8, Mathf.CeilToInt(footprintBounds.size.z / h) + 1);
            fullMask = BuildOccupancyMask(footprintPoints, fullOrigin, fullNx, fullNy, h, out minI, out maxI, out minK, out maxK);

            int active = fullMask.Count(v => v == 1u);
            activeCellCount = active;
            LogMessage(string.Format(AppText.LabelStrings.byr(),
                attempt, fullNx, fullNy, h, active, fullNx * fullNy, minI, maxI, minK, maxK));

            if (active == 0)
            {
                LogError(AppText.LabelStrings.bys());
                return false;
            }

            // Only the bounding box of active nodes counts against maxGpuNodes, so empty margins
            // around the footprint cost nothing.
            nx = Math.Max(1, maxI - minI + 1);
            ny = Math.Max(1, maxK - minK + 1);
            long nodes = (long)nx * (long)ny;
            if (nodes <= maxGpuNodes)
            {
                fits = true;
                break;
            }

            // Spacing grows by the integer factor ceil(sqrt(nodes/maxGpuNodes)), which cuts the
            // node count by about that factor squared. For example, 250000 nodes against a limit
            // of 100000 gives a factor of 2.
            float coarser = h * Mathf.Max(1f, Mathf.Ceil(Mathf.Sqrt((float)nodes / (float)maxGpuNodes)));
            LogGridWarning(string.Format(AppText.LabelStrings.byt(), nodes, maxGpuNodes, h, coarser));
            h = coarser;
        } while (attempt <= 8);

        if (!fits)
        {
            LogError(AppText.LabelStrings.byu());
            return false;
        }

        // обрезаем маску до прямоугольника активных ячеек
        cellXy = new uint[nx * ny];
        for (int row = 0; row < ny; row++)
        {
            // Each row copies nx entries starting at the box's left column, so cellXy holds only
            // the cropped rectangle.
            int srcIndex = (minK + row) * fullNx + minI;
            int dstIndex = row * nx;
            Array.Copy(fullMask, srcIndex, cellXy, dstIndex, nx);
        }

        // The origin moves to the box corner so that node (0,0) of the cropped grid is the same
        // point as node (minI,minK) of the full grid.
        origin = new Vector2(fullOrigin.x + minI * h, fullOrigin.y + minK * h);

        List<LoadEntry> slabLoads = CollectPileLoads2();
        // Wall loads are included only when enableWallLoads is set.
        List<LoadEntry> wallLoads = enableWallLoads ? CollectWallLoads() : new List<LoadEntry>();
        var allLoads = new List<LoadEntry>(slabLoads.Count + wallLoads.Count);
        allLoads.AddRange(slabLoads);
        allLoads.AddRange(wallLoads);

        pointLoads = ExpandPylonLoads(allLoads);
        if (mergeCoincidentLoads)
        {
            var beforeMerge = pointLoads;
            pointLoads = MergeCoincidentPointLoads(pointLoads, mergeEps);
            LogMessage(string.Format(AppText.LabelStrings.byv(),
                beforeMerge.Count, pointLoads.Count, pointLoads.Sum(l => Mathf.Abs(l.Fz_t))));
        }

        LogMessage(string.Format(AppText.LabelStrings.byw(),
            slabLoads.Count, wallLoads.Count, pointLoads.Count, pointLoads.Sum(l => Mathf.Abs(l.Fz_t))));

        int pileCount;
        bool densified;
        // pileStepCells is the pile spacing in nodes; the log converts it to length by multiplying
        // by h.
        piles = BuildPileGrid(cellXy, origin, nx, ny, h, out pileStepCells, out pileCount, out densified);
        LogMessage(string.Format(AppText.LabelStrings.byx(),
            piles.Count, pileStepCells, pileStepCells * h, pileCount,
            densified ? AppText.LabelStrings.byz() : AppText.LabelStrings.byy()));

        return true;
    }

    /// <summary>
    /// True for any value that is neither NaN nor infinite.
    /// </summary>
    static bool IsFiniteValue2(float a) => !float.IsNaN(a) && !float.IsInfinity(a);
    /// <summary>
    /// Signed shoelace area, positive when the points run counterclockwise in the x-y plane. The
    /// last point wraps to the first, and fewer than three points give 0. The sum is accumulated in
    /// double.
    /// </summary>
    static float PolygonArea(List<Vector2> poly)
    {
        double s = 0;
        int n = poly.Count;
        for (int i = 0; i < n; i++)
        {
            var p = poly[i];
            var q = poly[(i + 1) % n];
            s += p.x * q.y - q.x * p.y;
        }
        return (float)(0.5 * s);
    }

    static float SanitizeValue(float v)
    {
        // если вдруг прилетит NaN/Inf — возвращаем нейтральное значение
        if (!IsFiniteValue(v)) return 0f;
        // NaN or infinity becomes 0; other values are limited to ±1e30.
        if (v < -1e30f) return -1e30f;
        if (v > 1e30f) return 1e30f;
        return v;
    }

    Material GetOrCreateMaterial()
    {
        // Returns the assigned material if there is one. Otherwise it builds a fallback once and
        // caches it in fallbackMaterial, so later calls reuse that instance. It returns null when
        // neither shader is found.
        if (combinedMeshMaterial != null) return combinedMeshMaterial;
        if (fallbackMaterial != null) return fallbackMaterial;

        // Prefer the URP unlit shader; fall back to the legacy one
        var shader = Shader.Find("Universal Render Pipeline/Unlit");
        if (shader == null) shader = Shader.Find("Unlit/Color"); // legacy fallback
        if (shader != null) fallbackMaterial = new Material(shader);
        else Debug.LogWarning("Combined mesh material wasn't found; meshes may render with default grey.");

        return fallbackMaterial;
    }

    /// <summary>
    /// Checks direct children first, since enumerating a Transform yields only immediate children,
    /// and takes the first whose name contains the label prefix. It then checks the object itself;
    /// wallName stays null on false.
    /// </summary>
    bool TryFindNamedTransform(GameObject go, out string wallName) {
    wallName = null;
    if (go == null) return false;

    // ищем дочерний объект-запись пилона "ui()...;x;z;y;..." (т.е. имя содержит префикс пилона ui())
    foreach (Transform child in go.transform) {
        if (child == null) continue;
        string n = child.name;
        if (!string.IsNullOrEmpty(n) && n.Contains(AppText.LabelStrings.ui())) {
        wallName = n;
        return true;
    }
}

    // на всякий случай проверим саму группу
    if (!string.IsNullOrEmpty(go.name) && go.name.Contains(AppText.LabelStrings.ui())) {
        wallName = go.name;
        return true;
    }

    return false;
}

    /// <summary>
    /// Places a pile on every stepCells-th node in both directions where the mask is active. Each
    /// pile gets stiffness Qmax / settlement, stored in Radius; for example, 60 / 0.01 = 6000. A
    /// settlement of zero or less gives zero stiffness.
    /// </summary>
    List<Pile> GeneratePileLocations(uint[] cellXy, Vector2 origin, int nx, int ny, float h, out int stepCells, out int pileCount, out bool densified)
    {
        densified = false;
        pileCount = 0;

        // жёсткость сваи: Qmax / осадка
        float stiffness = defaultPileSettlement > 0f ? defaultPileQmax / defaultPileSettlement : 0f;
        var piles = new List<Pile>(nx * ny / 4);

        // For example, pileGridStep 1.5 with h 0.5 gives 3 cells; with nx=40 and ny=20 the cap is
        // 10, so the step stays 3.
        int desiredStep = Mathf.Max(1, Mathf.RoundToInt(pileGridStep / h));
        int maxStep = Mathf.Max(1, Mathf.Min(nx, ny) / 2);
        stepCells = Mathf.Clamp(desiredStep, 1, maxStep);

        for (int k = 0; k < ny; k += stepCells)
        {
            for (int i = 0; i < nx; i += stepCells)
            {
                if (cellXy[k * nx + i] != 0)
                {
                    Vector2 pos = new Vector2(origin.x + i * h, origin.y + k * h);
                    piles.Add(new Pile { Position = pos, Radius = stiffness });
                }
            }
        }

        pileCount = piles.Count;

        // сваи не попали в плиту — уменьшаем шаг
        if (piles.Count == 0 && stepCells > 1)
        {
            // Retries with the step halved each time until piles appear or step 1 has been tried;
            // for example, step 6 tries 3, then 1. pileCount keeps the first-pass count, which is
            // 0 in this branch.
            for (int step = Mathf.Max(1, stepCells / 2); step >= 1; step = step > 1 ? Mathf.Max(1, step / 2) : 0)
            {
                for (int k = 0; k < ny; k += step)
                {
                    for (int i = 0; i < nx; i += step)
                    {
                        if (cellXy[k * nx + i] != 0)
                        {
                            Vector2 pos = new Vector2(origin.x + i * h, origin.y + k * h);
                            piles.Add(new Pile { Position = pos, Radius = stiffness });
                        }
                    }
                }

                if (piles.Count > 0)
                {
                    stepCells = step;
                    densified = true;
                    break;
                }

                if (step == 1) break;
            }
        }

        return piles;
    }

    /// <summary>
    /// Refills one root object with a box per grid cell. The root is found by name or created, then
    /// registered through TrackObject.
    /// </summary>
    void RebuildCellVisuals(uint[] cellXy, Vector2 origin, int nx, int ny, float h, float level)
    {
        GameObject root = GameObject.Find(AppText.LabelStrings.bzc());
        if (root == null)
            root = new GameObject(AppText.LabelStrings.bzd());

        TrackObject(root);

        Transform parent = root.transform;
        // Children are destroyed from the last index down because DestroyImmediate removes each
        // one at once, which would shift the lower indices.
        for (int i = parent.childCount - 1; i >= 0; i--)
            DestroyImmediate(parent.GetChild(i).gameObject);

        int count = 0;
        for (int k = 0; k < ny - 1; k++)
        {
            // Cells lie between nodes, so an nx×ny node grid yields at most (nx−1)×(ny−1) boxes.
            // Each box is centred half a spacing from its lower-left node.
            for (int i = 0; i < nx - 1; i++)
            {
                // ячейка рисуется, только если все четыре узла активны
                if (cellXy[k * nx + i] != 0 && cellXy[k * nx + i + 1] != 0 &&
                    cellXy[(k + 1) * nx + i] != 0 && cellXy[(k + 1) * nx + i + 1] != 0)
                {
                    float x = origin.x + (i + 0.5f) * h;
                    float z = origin.y + (k + 0.5f) * h;

                    GameObject cell = cellPrefab != null
                        ? Instantiate(cellPrefab, parent)
                        : GameObject.CreatePrimitive(PrimitiveType.Cube);

                    cell.transform.position = new Vector3(x, level, z);
                    cell.transform.SetParent(parent, false);
                    // Each box is h by h in plan and cellBoxHeight tall.
                    cell.transform.localScale = new Vector3(h, cellBoxHeight, h);
                    cell.name = string.Format(AppText.LabelStrings.bze(), count);
                    count++;
                }
            }
        }

        LogMessage(string.Format(AppText.LabelStrings.bzf(), count));
    }

    /// <summary>
    /// Marks each node whose position lies inside the polygon and tracks the index box of inside
    /// nodes; sampling is at node positions, not cell centres. With no inside node the box is reset
    /// to min 0, max −1, so max−min+1 gives zero width.
    /// </summary>
    uint[] RasterizeSlabMask(List<Vector2> poly, Vector2 origin, int nx, int ny, float cell, out int minI, out int maxI, out int minK, out int maxK)
{
var mask = new uint[nx * ny];
    minI = nx;
    maxI = -1;
    minK = ny;
    maxK = -1;

    for (int k = 0; k < ny; k++)
    {
        float z = origin.y + k * cell;
        for (int i = 0; i < nx; i++)
        {
            float x = origin.x + i * cell;
            bool inside = IsPointInPolygon(new Vector2(x, z), poly);
            int id = k * nx + i;
            mask[id] = inside ? 1u : 0u;

            if (inside)
            {
                if (i < minI) minI = i;
                if (i > maxI) maxI = i;
                if (k < minK) minK = k;
                if (k > maxK) maxK = k;
            }
        }
    }

    if (maxI < minI || maxK < minK)
    {
        minI = minK = 0;
        maxI = maxK = -1;
    }

    return mask;
}
}
