using UnityEngine;

/// <summary>
/// The slab's finite-element model, which the automatic support placement (LineOfSightScanner)
/// hands on to once the supports stand. The slab analysis on the same object (CsmController) builds
/// and solves it: bye() rebuilds its grid, supports and zones (once an analysis has found the
/// slab), byd() runs the analysis, each through that component's own methods.
/// </summary>
public class FemModel : MonoBehaviour
{
    public void bye()
    {
        SendMessage("RebuildFemModelOnSlab");
    }

    public void byd()
    {
        SendMessage("FEMnetData1");
    }
}
