/*
 * Stores one closed planar loop as UV points with its signed area; AreaAbs gives the area's
 * magnitude whichever way the loop winds.
 */
using Autodesk.Revit.DB;
using System.Collections.Generic;

namespace SmartRebar.Models
{
    public sealed class PlanarPolygonLoop
    {
        public List<UV> Points { get; } = new List<UV>();
        public bool IsOuter { get; set; }
        public double SignedArea { get; set; }
        public double AreaAbs => SignedArea < 0 ? -SignedArea : SignedArea;
    }
}
