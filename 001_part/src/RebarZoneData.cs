using UnityEngine;

/// <summary>
/// The four reinforcement layers of a LIRA slab: bars along X or Y at the top or bottom face.
/// </summary>
public enum LiraZoneLayer
{
    TopX,
    TopY,
    BottomX,
    BottomY
}

/// <summary>
/// Ok: a bar layout covers the zone. Error: no diameter and step of the lists covers it.
/// CutLengthError: covered, but no allowed cut length holds the anchored bar.
/// </summary>
public enum LiraZoneStatus
{
    Ok,
    Error,
    CutLengthError
}

/// <summary>
/// The background mesh of one layer: bar diameter and step in mm, its As in cm² per metre and a
/// short label such as "Ø10/200".
/// </summary>
public struct LayerBackgroundInfo
{
    public int DiameterMm;
    public int StepMm;
    public double AsCm2;
    public string ShortLabel;
}

/// <summary>
/// The bar layout chosen for one grid cell (or taken back from a zone): As in cm² per metre.
/// </summary>
public struct ZoneCellPlan
{
    public bool Exists;
    public bool IsResolved;
    public int DiameterMm;
    public int StepMm;
    public double AsRequired;
    public double AsProvided;
    public double Reserve;
    public string ErrorShort;
}

/// <summary>
/// One zone of added reinforcement over the background of a layer. Plan values are in metres
/// (X, Z and the rotated main/perpendicular frame, main = along the bars), values named Mm are
/// whole millimetres, As values are cm² per metre.
/// </summary>
public class RebarZoneData
{
    public string Id;
    public LiraZoneLayer Layer;
    public string Direction;
    public string Source;
    public LiraZoneStatus Status;
    public string ErrorMessageShort;
    public string ErrorMessageFull;
    public string LabelShort;

    public Vector3 Center;
    public float XMin, XMax, ZMin, ZMax;
    public float AngleDeg;
    public Vector2 MainAxis, PerpAxis;
    public float MainMin, MainMax, PerpMin, PerpMax;
    public float WidthMeters, LengthMeters, VisualLengthMeters, VisualWidthMeters, AreaMeters2;
    public int CellCount;

    public double BackgroundAsCm2;
    public string BackgroundLabel;
    public double AsTheoreticalMax, AsTheoreticalAvg, AsTheoreticalSum;
    public double AsRequiredMax, AsRequiredAvg, AsRequiredSum;
    public int SelectedDiameterMm;
    public int SelectedStepMm;
    public double AsProvided;
    public double ReserveRatio;

    public int BaseZoneLengthMm, BaseZoneWidthMm;
    public int AnchorageLengthOneSideMm, AnchorageLengthTotalMm;
    public int FullBarLengthBeforeCutMm, FullBarLengthAfterCutMm;
    public int VisualZoneLengthMm, VisualZoneWidthMm;
    public bool CutLengthRuleApplied;
    public int AllowedCutLengthUsedMm;
}
