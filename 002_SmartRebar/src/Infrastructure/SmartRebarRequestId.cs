/*
 * Lists the named request kinds, from checking the active view through diagnosing generated area
 * reinforcement.
 */
namespace SmartRebar.Infrastructure
{
    public enum SmartRebarRequestId
    {
        /// <summary>
        /// None is zero, so it is the value of any unassigned field of this type.
        /// </summary>
        None,
        ValidateActiveView,
        PickSlab,
        CreatePreviewContour,
        ApplyPreviewTransform,
        DeletePreviewContour,
        CreateZonesPreview,
        DeleteZonesPreview,
        LoadGenerationTypes,
        GenerateAreaReinforcement,
        DeleteGeneratedAreaReinforcement,
        DiagnoseGeneratedAreaReinforcement
    }
}
