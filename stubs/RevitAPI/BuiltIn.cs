// Stand-in for the CAD host's API (Revit), not the host itself: the built-in parameter and category
// names SmartRebar uses, as the add-in spells them.
namespace Autodesk.Revit.DB
{
    public enum BuiltInParameter
    {
        INVALID = -1,
        ALL_MODEL_MARK,
        ALL_MODEL_INSTANCE_COMMENTS,
        REBAR_ARRAY_USE_TOP_MAJOR_RE,
        REBAR_ARRAY_TOP_MAJOR_REBAR_BAR_TYPE,
        REBAR_ARRAY_TOP_MAJOR_SPACING,
        REBAR_ARRAY_TOP_MAJOR_HOOK_TYPE,
        REBAR_ARRAY_USE_TOP_MINOR_RE,
        REBAR_ARRAY_TOP_MINOR_REBAR_BAR_TYPE,
        REBAR_ARRAY_TOP_MINOR_SPACING,
        REBAR_ARRAY_TOP_MINOR_HOOK_TYPE,
        REBAR_ARRAY_USE_BOTTOM_MAJOR_RE,
        REBAR_ARRAY_BOTTOM_MAJOR_REBAR_BAR_TYPE,
        REBAR_ARRAY_BOTTOM_MAJOR_SPACING,
        REBAR_ARRAY_BOTTOM_MAJOR_HOOK_TYPE,
        REBAR_ARRAY_USE_BOTTOM_MINOR_RE,
        REBAR_ARRAY_BOTTOM_MINOR_REBAR_BAR_TYPE,
        REBAR_ARRAY_BOTTOM_MINOR_SPACING,
        REBAR_ARRAY_BOTTOM_MINOR_HOOK_TYPE,
        PATH_REIN_SPACING,
        PATH_REIN_FACE_SLAB,
        PATH_REIN_LENGTH_1,
        REBAR_ELEM_LAYOUT_RULE,
        REBAR_ELEM_BAR_SPACING,
        REBAR_ELEM_HOOK_START_TYPE,
        REBAR_ELEM_HOOK_END_TYPE
    }

    public enum BuiltInCategory
    {
        INVALID = -1,
        OST_Lines,
        OST_Floors,
        OST_Walls,
        OST_AreaRein,
        OST_PathRein,
        OST_AreaReinTags,
        OST_PathReinTags,
        OST_AreaReinSpanSymbol,
        OST_PathReinSpanSymbol
    }
}
