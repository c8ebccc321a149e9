using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Check and design of a pylon's reinforced-concrete section: a rectangle of width w (along the bar
/// rows) and length h, with the same bars on both faces across h (n bars of diameter d a face,
/// corners included, their centres a + d/2 from the faces), under a compressive force N (t) and a
/// moment M (t·m) bending across h. Strengths are in t/m², sizes in metres.
/// The capacity at N comes from strain compatibility (concrete crushing at 0.0035, a two-line
/// concrete diagram, elastic-plastic bars); the design moment takes the larger of M/N and the
/// accidental eccentricity e0, magnified for the pylon's height HP by 1 / (1 - N/Ncr). The strains
/// under the design forces, the punching of the slab under the pylon and the clear spacing of the
/// bars are checked too. The search takes the sections from the candidate lists (hlist for the
/// width, blist for the length; equal bounds fix a size) by concrete area, and for each the bar
/// layouts (Darm × Narm) by steel area, and returns the first that passes: the result list below,
/// or an empty list.
/// Result: [0] reinforcement %, [1] N-M utilisation, [2] bar strain / 0.025, [3] concrete strain /
/// 0.0035, [4] design moment, [5] width, [6] length, [7] bars a face, [8] bar diameter,
/// [9] punching utilisation, [10] N / Ncr, [11] N, [12] moment capacity at N, [13] squash load,
/// [14] first-order eccentricity, [15] rotation over the height, [16] magnifier, [17] Ncr,
/// [18] steel area, [19] neutral axis depth at capacity, [20] relative compression zone,
/// [21] curvature, [22] concrete strain, [23] bar strain, [24] clear bar spacing, [25] tie step /
/// its limit, [26] bar diameter / 4 over the tie diameter, [27] punching force, [28] punching
/// capacity, [29] Rb, [30] Rs, [31] concrete modulus, [32] effective length, [33] slenderness,
/// [34] concrete area, [35] sections examined, [36] governing utilisation.
/// </summary>
public class JobSolvePilon
{
    public float HP, a, ARP, DRXT1, STR1, e0, Fibcr, N, M, Rs, Rb, NumLevel, Hplite, RbtPliti;
    public int NumIter, Karkasi;
    public List<float> hlist, blist, Darm;
    public List<int> Narm;

    const double EpsB1 = 0.0015, EpsB2 = 0.0035, EpsSu = 0.025, Es = 2.0e7;
    const int Strips = 50;

    /// <summary>
    /// The search: numcalc sections at most; reinforcement between minArm and maxArm percent; the
    /// governing utilisation between minUse and maxUse; the width between minWidth and maxWidth and
    /// the length between minLength and maxLength. Mode 0 keeps the section at minWidth × minLength
    /// and chooses the bars only.
    /// </summary>
    public List<float> ckn(int numcalc, float minArm, float maxArm, float minUse, float maxUse, float minLength, float maxLength, float minWidth, float maxWidth, int mode)
    {
        return Run(numcalc, minArm, maxArm, minUse, maxUse, minLength, maxLength, minWidth, maxWidth, mode, true, 0f, false);
    }

    /// <summary>
    /// With search off only the first entry of each candidate list is checked.
    /// </summary>
    protected List<float> Run(int numcalc, float minArm, float maxArm, float minUse, float maxUse, float minLength, float maxLength, float minWidth, float maxWidth, int mode, bool search, float minGap, bool debug)
    {
        List<float> widths = mode == 0 ? new List<float> { minWidth } : Candidates(hlist, minWidth, maxWidth, search);
        List<float> lengths = mode == 0 ? new List<float> { minLength } : Candidates(blist, minLength, maxLength, search);
        var sections = new List<float[]>();
        foreach (float h in lengths)
            foreach (float w in widths)
                sections.Add(new[] { w, h });
        sections.Sort((p, q) => (p[0] * p[1]).CompareTo(q[0] * q[1]));

        var layouts = new List<float[]>();
        foreach (float d in search ? Darm : Darm.GetRange(0, Math.Min(1, Darm.Count)))
            foreach (int n in search ? Narm : Narm.GetRange(0, Math.Min(1, Narm.Count)))
                if (d > 0f && n > 0)
                    layouts.Add(new[] { d, Math.Max(n, 2) });
        layouts.Sort((p, q) => (p[1] * p[0] * p[0]).CompareTo(q[1] * q[0] * q[0]));

        int examined = 0;
        foreach (float[] section in sections)
        {
            if (examined >= Math.Max(numcalc, 1)) break;
            examined++;
            foreach (float[] layout in layouts)
            {
                List<float> result = Check(section[0], section[1], layout[0], (int)layout[1], minArm, maxArm, minUse, maxUse, minGap, examined);
                if (result != null)
                {
                    if (debug) Debug.Log("JobSolvePilon: " + section[0] + " x " + section[1] + " m, " + (int)layout[1] + " bars of " + layout[0] + " m a face, utilisation " + Math.Round(result[36], 3));
                    return result;
                }
            }
        }
        if (debug) Debug.Log("JobSolvePilon: no section of " + examined + " passes N = " + N + ", M = " + M);
        return new List<float>();
    }

    /// <summary>
    /// The list's entries within the bounds; equal bounds fix the size.
    /// </summary>
    static List<float> Candidates(List<float> list, float min, float max, bool search)
    {
        var result = new List<float>();
        if (Math.Abs(max - min) < 1e-6f) return new List<float> { min };
        foreach (float v in search ? list : list.GetRange(0, Math.Min(1, list.Count)))
            if (v > 0f && v >= min - 1e-6f && v <= max + 1e-6f && !result.Contains(v))
                result.Add(v);
        return result;
    }

    /// <summary>
    /// Checks one section with one bar layout; returns the result list when every check passes and
    /// the limits hold, else null.
    /// </summary>
    List<float> Check(float w, float h, float d, int n, float minArm, float maxArm, float minUse, float maxUse, float minGap, int examined)
    {
        double ac = a + d / 2.0;
        if (2 * ac >= w || 2 * ac >= h) return null;
        double asFace = n * Math.PI * d * d / 4.0;
        double arm = 2 * asFace / (w * h) * 100.0;
        double gap = (w - 2 * ac) / (n - 1) - d;
        if (arm < minArm || arm > maxArm || gap < Math.Max(minGap, 0f)) return null;

        // Second order: stiffness with the concrete reduced for creep, effective length HP.
        double eb = 2.2e6 * Math.Pow((1.5 * Rb / 100.0 + 8.0) / 10.0, 0.3);
        double inertiaSteel = 2 * asFace * Math.Pow(h / 2.0 - ac, 2);
        double stiffness = 0.3 / (1 + 0.5 * Fibcr) * eb * w * Math.Pow(h, 3) / 12.0 + Es * inertiaSteel;
        double ncr = HP > 0 ? Math.PI * Math.PI * stiffness / (HP * HP) : double.PositiveInfinity;
        double stability = N > 0 ? N / ncr : 0;
        double eta = N > 0 ? (stability < 0.999 ? 1 / (1 - stability) : 1000) : 1;
        double eFirst = N > 0 ? Math.Max(Math.Abs(M) / N, e0) : 0;
        double mFirst = N > 0 ? N * eFirst : Math.Abs(M);
        double mEd = mFirst * eta;

        // Capacity at N: top fibre at 0.0035, neutral axis found by bisection.
        int iter = Math.Max(NumIter, 1);
        double nMax = Forces(w, h, ac, asFace, EpsB2, 1e4, out _);
        double nMin = Forces(w, h, ac, asFace, EpsB2, 1e-4, out _);
        double mRd = 0, v = 1e4, useNM;
        if (N >= nMax) useNM = N / nMax;
        else if (N <= nMin) useNM = N / nMin;
        else
        {
            v = Axis(w, h, ac, asFace, EpsB2, N, iter);
            Forces(w, h, ac, asFace, EpsB2, v, out mRd);
            useNM = Math.Max(mRd > 0 ? mEd / mRd : double.PositiveInfinity, N > 0 ? N / nMax : 0);
        }
        if (double.IsInfinity(useNM) || double.IsNaN(useNM)) useNM = 1000;

        // Strains under the design forces (under compression; not checked under tension); past the
        // capacity the crushing state.
        double epsTop = useNM <= 1 && N <= 0 ? 0 : EpsB2, vState = v;
        if (useNM <= 1 && N > 0)
        {
            double lo = 0, hi = EpsB2;
            for (int i = 0; i < iter; i++)
            {
                double mid = (lo + hi) / 2, mMid = double.NegativeInfinity;
                if (Forces(w, h, ac, asFace, mid, 1e4, out _) >= N)
                    Forces(w, h, ac, asFace, mid, Axis(w, h, ac, asFace, mid, N, iter), out mMid);
                if (mMid < mEd) lo = mid; else hi = mid;
            }
            epsTop = hi;
            vState = Axis(w, h, ac, asFace, hi, N, iter);
        }
        double curvature = epsTop / (vState * h);
        double epsBars = Math.Max(Math.Abs(epsTop * (1 - ac / (vState * h))), Math.Abs(epsTop * (1 - (h - ac) / (vState * h))));
        double useSteel = epsBars / EpsSu, useConcrete = epsTop / EpsB2;

        // Punching of the slab under the pylon by the force a floor brings, with cages up to twice.
        double h0p = Hplite - a, force = N / Math.Max(NumLevel, 1f), punchCapacity = 0, usePunch = 0;
        if (h0p > 0 && RbtPliti > 0)
        {
            punchCapacity = RbtPliti * (2 * (w + h0p) + 2 * (h + h0p)) * h0p * (Karkasi > 0 ? 2 : 1);
            usePunch = Math.Max(force, 0) / punchCapacity;
        }

        double governing = Math.Max(Math.Max(useNM, Math.Max(useSteel, useConcrete)), Math.Max(usePunch, stability));
        if (useNM > 1 || useSteel > 1 || useConcrete > 1 || usePunch > 1 || stability >= 1 || governing < minUse || governing > maxUse)
            return null;

        double[] r =
        {
            arm, useNM, useSteel, useConcrete, mEd, w, h, n, d,
            usePunch, stability, N, mRd, nMax, eFirst, curvature * HP / 2, eta, ncr, 2 * asFace, v * h, 0.8 * v * h / (h - ac),
            curvature, epsTop, epsBars, gap, STR1 / Math.Min(15 * d, 0.5), DRXT1 > 0 ? d / 4.0 / DRXT1 : 0, force, punchCapacity,
            Rb, Rs, eb, HP, HP / (h / Math.Sqrt(12)), w * h, examined, governing
        };
        var list = new List<float>();
        foreach (double value in r) list.Add(double.IsInfinity(value) ? float.MaxValue : (float)value);
        return list;
    }

    /// <summary>
    /// The neutral axis depth (as a share of h) at which the section with top strain epsTop carries
    /// the force n; the force grows with the depth, so the share is bisected on a log scale.
    /// </summary>
    double Axis(float w, float h, double ac, double asFace, double epsTop, double n, int iter)
    {
        double lo = Math.Log(1e-4), hi = Math.Log(1e4);
        for (int i = 0; i < iter; i++)
        {
            double mid = (lo + hi) / 2;
            if (Forces(w, h, ac, asFace, epsTop, Math.Exp(mid), out _) < n) lo = mid; else hi = mid;
        }
        return Math.Exp((lo + hi) / 2);
    }

    /// <summary>
    /// Force and moment (about mid-depth, compression at the top) of the strain plane with the top
    /// strain epsTop and the neutral axis at share v of the length.
    /// </summary>
    double Forces(float w, float h, double ac, double asFace, double epsTop, double v, out double moment)
    {
        double force = 0;
        moment = 0;
        double xn = v * h, dz = h / (double)Strips;
        for (int i = 0; i < Strips; i++)
        {
            double z = (i + 0.5) * dz, strain = epsTop * (1 - z / xn);
            if (strain <= 0) continue;
            double f = Math.Min(strain / EpsB1, 1) * Rb * w * dz;
            force += f;
            moment += f * (h / 2.0 - z);
        }
        foreach (double z in new[] { ac, h - ac })
        {
            double f = Math.Max(-Rs, Math.Min(Rs, Es * epsTop * (1 - z / xn))) * asFace;
            force += f;
            moment += f * (h / 2.0 - z);
        }
        return force;
    }
}
