using Autodesk.Revit.DB;

namespace SmartRebar.Helpers
{
    /// <summary>
    /// Short text for a reference in the dimension log: the kind of element, its id and, when the
    /// reference points at a curve, that curve's end points in feet.
    /// </summary>
    public static class ReferenceDescriber
    {
        public static string Describe(Document doc, Reference reference)
        {
            if (reference == null)
                return "null";

            ElementId id = reference.ElementId;
            Element element = doc?.GetElement(id);
            string text = (element?.GetType().Name ?? "<missing>") + "#" + (id?.IntegerValue.ToString() ?? "?");

            Line line = (element as CurveElement)?.GeometryCurve as Line ?? (element as Grid)?.Curve as Line;
            if (line != null)
            {
                XYZ a = line.GetEndPoint(0);
                XYZ b = line.GetEndPoint(1);
                text += $"[({a.X:F3}; {a.Y:F3})->({b.X:F3}; {b.Y:F3})]";
            }

            return text;
        }
    }
}
