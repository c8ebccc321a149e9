/*
 * Restricts interactive picking in Revit to floor elements; any reference on an element that
 * passes is accepted, so picking is filtered by element only.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI.Selection;

namespace SmartRebar.Infrastructure
{
    public class FloorSelectionFilter : ISelectionFilter
    {
        public bool AllowElement(Element elem)
        {
            return elem is Floor;
        }

        public bool AllowReference(Reference reference, XYZ position)
        {
            return true;
        }
    }
}
