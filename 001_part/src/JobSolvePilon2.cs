using System.Collections.Generic;

/// <summary>
/// The section check and design of JobSolvePilon with its switches: Podborcheck off checks only the
/// entered section (the first entry of each list), MinShag is the least clear spacing of the bars
/// (m), EnableDebug logs the outcome.
/// </summary>
public class JobSolvePilon2 : JobSolvePilon
{
    public bool EnableDebug;
    public bool Podborcheck;
    public float MinShag;

    public List<float> Solve(int numcalc, float minArm, float maxArm, float minUse, float maxUse, float minLength, float maxLength, float minWidth, float maxWidth, int mode)
    {
        return Run(numcalc, minArm, maxArm, minUse, maxUse, minLength, maxLength, minWidth, maxWidth, mode, Podborcheck, MinShag, EnableDebug);
    }

    public List<float> ckx(int numcalc, float minArm, float maxArm, float minUse, float maxUse, float minLength, float maxLength, float minWidth, float maxWidth, int mode)
    {
        return Solve(numcalc, minArm, maxArm, minUse, maxUse, minLength, maxLength, minWidth, maxWidth, mode);
    }
}
