using UnityEngine;

/// <summary>
/// The slab's finite-element model, which the automatic support placement (LineOfSightScanner)
/// hands on to once the supports stand. The slab analysis on the same object (CsmController) builds
/// and solves it: bye() rebuilds its grid, supports and zones, byd() runs the analysis, each
/// through that component's own button.
/// </summary>
public class FemModel : MonoBehaviour
{
    public void bye()
    {
        SendMessage("RebuildFemModel");
    }

    public void byd()
    {
        SendMessage("FEMnetData1");
    }
}
