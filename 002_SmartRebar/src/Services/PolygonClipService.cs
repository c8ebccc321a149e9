/*
 * Cuts a zone polygon to the slab. The zone is first intersected with all outer loops under the
 * NonZero rule, and the hole loops are then subtracted. Each resulting path is then filtered:
 * clockwise hole paths, slivers and parts whose probe point falls outside the slab are dropped.
 * Coordinates are the plan UV values in feet that SlabTopFaceService produces.
 */
using Autodesk.Revit.DB;
using Clipper2Lib;
using SmartRebar.Models;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SmartRebar.Services
{
    public static class PolygonClipService
    {
        /// <summary>
        /// Clipper rounds coordinates to this many decimals, and BuildEdgeProbePoint offsets its
        /// probe by the matching step of 1e-6.
        /// </summary>
        private const int DecimalPrecision = 6;
        /// <summary>
        /// Parts whose area is at or below this many square feet are discarded as slivers.
        /// </summary>
        private const double MinResultAreaSqFt = 1e-6;

        public static List<List<UV>> ClipZoneBySlab(
            List<UV> zonePolygon,
            SlabPlanarGeometry slab)
        {
            List<List<UV>> result = new List<List<UV>>();

            // A degenerate zone or a missing slab gives an empty list rather than an exception.
            if (zonePolygon == null || zonePolygon.Count < 3 || slab == null)
                return result;

            PathsD subject = new PathsD { ToPathD(zonePolygon) };
            PathsD clip = new PathsD();

            foreach (PlanarPolygonLoop outer in slab.OuterLoops)
            {
                if (outer?.Points == null || outer.Points.Count < 3)
                    continue;

                clip.Add(ToPathD(outer.Points));
            }

            // Under NonZero, overlapping outer loops act as their union, so a zone over two loops
            // is clipped to both together.
            PathsD intersection = Clipper.Intersect(subject, clip, FillRule.NonZero, DecimalPrecision);

            if (intersection == null || intersection.Count == 0)
                return result;

            // Holes are subtracted only after the intersection, so a zone that lies wholly inside
            // an opening ends up empty.
            if (slab.HoleLoops != null && slab.HoleLoops.Count > 0)
            {
                PathsD holes = new PathsD();

                foreach (PlanarPolygonLoop hole in slab.HoleLoops)
                {
                    if (hole?.Points == null || hole.Points.Count < 3)
                        continue;

                    holes.Add(ToPathD(hole.Points));
                }

                if (holes.Count > 0)
                {
                    intersection = Clipper.Difference(intersection, holes, FillRule.NonZero, DecimalPrecision);
                }
            }

            foreach (PathD path in intersection)
            {
                // A zone that surrounds an opening comes back as its outer path and a clockwise
                // hole path; the hole path is not a part of its own.
                if (!Clipper.IsPositive(path))
                    continue;

                List<UV> poly = ToUvPolygon(path);
                if (poly.Count < 3)
                    continue;

                double areaAbs = GetPolygonAreaAbs(poly);
                if (areaAbs <= MinResultAreaSqFt)
                    continue;

                // The result's coordinates are rounded, so the probe is checked against the
                // unrounded slab loops as a second test.
                UV probe = BuildEdgeProbePoint(poly);

                if (!IsInsideAnyOuterLoop(probe, slab))
                    continue;

                if (IsInsideAnyHoleLoop(probe, slab))
                    continue;

                result.Add(poly);
            }

            return result;
        }

        private static List<UV> ToUvPolygon(PathD path)
        {
            List<UV> pts = new List<UV>();

            foreach (PointD p in path)
            {
                pts.Add(new UV(p.x, p.y));
            }

            // Clipper paths may repeat the first point at the end, and that closing duplicate is
            // removed.
            if (pts.Count > 1)
            {
                UV first = pts[0];
                UV last = pts[pts.Count - 1];
                if (Distance(first, last) < 1e-9)
                {
                    pts.RemoveAt(pts.Count - 1);
                }
            }

            return pts;
        }

        private static PathD ToPathD(IEnumerable<UV> pts)
        {
            PathD path = new PathD();

            foreach (UV p in pts)
            {
                path.Add(new PointD(p.U, p.V));
            }

            return path;
        }

        /// <summary>
        /// The probe sits just left of the midpoint of the longest edge. Clipper returns outer paths
        /// counter-clockwise, so the left side is inside the part.
        /// </summary>
        private static UV BuildEdgeProbePoint(IList<UV> polygon)
        {
            int best = 0;
            double bestLen = -1.0;

            // Finds the longest edge, wrapping from the last point back to the first, and the
            // earliest one wins a tie.
            for (int i = 0; i < polygon.Count; i++)
            {
                double len = Distance(polygon[i], polygon[(i + 1) % polygon.Count]);
                if (len > bestLen)
                {
                    best = i;
                    bestLen = len;
                }
            }

            UV a = polygon[best];
            UV b = polygon[(best + 1) % polygon.Count];
            double step = Math.Pow(10, -DecimalPrecision);
            // This is the unit left normal of edge a→b. For a=(0,0) and b=(2,0), bestLen is 2,
            // (nu,nv) is (0,1), and the probe is (1, 0.000001).
            double nu = -(b.V - a.V) / bestLen;
            double nv = (b.U - a.U) / bestLen;

            return new UV((a.U + b.U) / 2.0 + nu * step, (a.V + b.V) / 2.0 + nv * step);
        }

        private static bool IsInsideAnyOuterLoop(UV pt, SlabPlanarGeometry slab)
        {
            foreach (PlanarPolygonLoop loop in slab.OuterLoops)
            {
                if (loop?.Points == null || loop.Points.Count < 3)
                    continue;

                if (IsPointInPolygon(pt, loop.Points))
                    return true;
            }

            return false;
        }

        private static bool IsInsideAnyHoleLoop(UV pt, SlabPlanarGeometry slab)
        {
            foreach (PlanarPolygonLoop loop in slab.HoleLoops)
            {
                if (loop?.Points == null || loop.Points.Count < 3)
                    continue;

                if (IsPointInPolygon(pt, loop.Points))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Even-odd ray casting toward +U: each edge that straddles the point's V and crosses to
        /// the right toggles the result. Points exactly on an edge can land on either side.
        /// </summary>
        private static bool IsPointInPolygon(UV pt, IList<UV> polygon)
        {
            bool inside = false;
            int count = polygon.Count;

            for (int i = 0, j = count - 1; i < count; j = i++)
            {
                UV pi = polygon[i];
                UV pj = polygon[j];

                bool intersects =
                    ((pi.V > pt.V) != (pj.V > pt.V)) &&
                    (pt.U < (pj.U - pi.U) * (pt.V - pi.V) / (pj.V - pi.V == 0 ? 1e-12 : pj.V - pi.V) + pi.U);

                if (intersects)
                    inside = !inside;
            }

            return inside;
        }

        /// <summary>
        /// Shoelace formula. For the square (0,0),(1,0),(1,1),(0,1) the terms are 0, 1, 1 and 0, so
        /// the sum is 2 and the area is 1.
        /// </summary>
        private static double GetPolygonAreaAbs(IList<UV> polygon)
        {
            double acc = 0.0;

            for (int i = 0; i < polygon.Count; i++)
            {
                UV p1 = polygon[i];
                UV p2 = polygon[(i + 1) % polygon.Count];

                acc += p1.U * p2.V - p2.U * p1.V;
            }

            return Math.Abs(0.5 * acc);
        }

        private static double Distance(UV a, UV b)
        {
            double du = a.U - b.U;
            double dv = a.V - b.V;
            return Math.Sqrt(du * du + dv * dv);
        }
    }
}
