/*
 * Plain data classes that mirror a rebar-zone JSON export, filled by Newtonsoft deserialization
 * through JsonLoader, which matches properties by name. The top record carries header values, slab
 * totals and steel totals, a slab geometry block and an array of layers. Each layer holds its
 * background bar settings and its zones, and each zone holds two rectangular contours given as
 * ranges and corner points. Points come in a 2D form over X and Z and a 3D form over X, Y and Z.
 * Every property has a public setter so the deserializer can fill it, and SummaryBuilder reads a
 * subset of them for its text report.
 */
namespace SmartRebar.Models
{
    /// <summary>
    /// Any property that is absent from the JSON keeps its default, so reference-typed members such
    /// as Slab or Layers can be null.
    /// </summary>
    public class RebarZonesDocument
    {
        public int SchemaVersion { get; set; }
        public string ExportedAtUtc { get; set; }
        public string ApplicationName { get; set; }
        public string LengthUnit { get; set; }

        public float StepMeters { get; set; }
        public float BaseElevationMeters { get; set; }
        public float ModelLocalRotationDeg { get; set; }
        public bool HasLocalRotation { get; set; }

        public RebarPoint3 ModelOriginXYZ { get; set; }
        public RebarBounds2 GridBoundsXZ { get; set; }

        public int GeneratedCellsCount { get; set; }
        public float SlabAreaM2 { get; set; }

        public int ZoneCount { get; set; }
        public int ProblemZoneCount { get; set; }

        public bool CutLengthRuleEnabled { get; set; }
        /// <summary>
        /// Stays null when the export has no such array, even if CutLengthRuleEnabled is true.
        /// </summary>
        public int[] AllowedCutLengthsMm { get; set; }

        public float TotalZonesSteelKg { get; set; }
        public float TotalBackgroundSteelKg { get; set; }
        public float TotalSteelKg { get; set; }
        public float SteelKgPerM2 { get; set; }

        public RebarSlabGeometry Slab { get; set; }
        /// <summary>
        /// SummaryBuilder lists these sorted by ModelLayerIndex, not in array order.
        /// </summary>
        public RebarLayer[] Layers { get; set; }
    }

    public class RebarLayer
    {
        public string Layer { get; set; }
        public int ModelLayerIndex { get; set; }
        public string ModelLayerName { get; set; }
        public string Direction { get; set; }
        public float AngleDeg { get; set; }

        /// <summary>
        /// The report prints these two values as "Bg=diameter/step".
        /// </summary>
        public int BackgroundDiameterMm { get; set; }
        public int BackgroundStepMm { get; set; }
        public float BackgroundAsCm2 { get; set; }
        public string BackgroundLabel { get; set; }

        /// <summary>
        /// Stored separately from Zones and not checked against Zones.Length.
        /// </summary>
        public int ZoneCount { get; set; }
        public RebarZone[] Zones { get; set; }
    }

    /// <summary>
    /// One reinforcement zone with its status, the bar chosen for it and two contours, one named
    /// for the Revit boundary and one named visual.
    /// </summary>
    public class RebarZone
    {
        public string Id { get; set; }
        public string Layer { get; set; }
        public string Direction { get; set; }

        public string Status { get; set; }

        public string ProblemType { get; set; }

        public bool IsProblem { get; set; }

        public string ErrorMessageShort { get; set; }

        public string ErrorMessageFull { get; set; }

        public string LabelShort { get; set; }
        public int CellCount { get; set; }
        public float AngleDeg { get; set; }

        public RebarPoint2 CenterXZ { get; set; }
        public RebarPoint3 CenterXYZ { get; set; }

        public int SelectedDiameterMm { get; set; }
        public int SelectedStepMm { get; set; }
        public float AsProvided { get; set; }

        public RebarZoneContour RevitBoundaryContour { get; set; }
        public RebarZoneContour VisualContour { get; set; }
    }

    /// <summary>
    /// Describes a rectangle by its ranges along the main and perpendicular axes together with its
    /// corner points in 2D and 3D.
    /// </summary>
    public class RebarZoneContour
    {
        public float MainMin { get; set; }
        public float MainMax { get; set; }
        public float PerpMin { get; set; }
        public float PerpMax { get; set; }
        public float LengthMeters { get; set; }
        public float WidthMeters { get; set; }
        public RebarPoint2[] CornersXZ { get; set; }
        public RebarPoint3[] CornersXYZ { get; set; }
    }

    public class RebarSlabGeometry
    {
        public int OccupiedCellCount { get; set; }
        public RebarBounds2 BoundsXZ { get; set; }
        public RebarPoint2 CentroidXZ { get; set; }
        public RebarPoint3 CentroidXYZ { get; set; }
        /// <summary>
        /// The report counts this contour's PointsXZ entries, and shows zero when the contour or
        /// its points are absent.
        /// </summary>
        public RebarSlabContourLoop OuterContour { get; set; }
        public RebarSlabContourLoop[] Holes { get; set; }
        public RebarSlabContourLoop[] Contours { get; set; }
    }

    public class RebarSlabContourLoop
    {
        public bool IsOuter { get; set; }
        public float SignedAreaMeters2 { get; set; }
        public float AreaMeters2 { get; set; }
        public float PerimeterMeters { get; set; }
        public RebarPoint2[] PointsXZ { get; set; }
        public RebarPoint3[] PointsXYZ { get; set; }
    }

    /// <summary>
    /// A 2D point over X and Z, with no Y member.
    /// </summary>
    public class RebarPoint2
    {
        public float X { get; set; }
        public float Z { get; set; }
    }

    public class RebarPoint3
    {
        public float X { get; set; }
        public float Y { get; set; }
        public float Z { get; set; }
    }

    /// <summary>
    /// Bounds over X and Z together with stored width and length values, which nothing here checks
    /// against the min and max values.
    /// </summary>
    public class RebarBounds2
    {
        public float MinX { get; set; }
        public float MaxX { get; set; }
        public float MinZ { get; set; }
        public float MaxZ { get; set; }
        public float WidthMeters { get; set; }
        public float LengthMeters { get; set; }
    }
}
