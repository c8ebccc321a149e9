/*
 * Holds the slab's top-face elevation and its loops, split into outer loops and kept opening
 * loops.
 */
using System.Collections.Generic;

namespace SmartRebar.Models
{
    public sealed class SlabPlanarGeometry
    {
        public double Elevation { get; set; }
        public List<PlanarPolygonLoop> OuterLoops { get; } = new List<PlanarPolygonLoop>();
        public List<PlanarPolygonLoop> HoleLoops { get; } = new List<PlanarPolygonLoop>();
    }
}
