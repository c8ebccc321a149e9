/*
 * Turns a Revit floor's top face into plan polygons. It takes the planar top face with the largest
 * area, tessellates each edge loop and keeps the X and Y of every point as UV, and records the
 * face origin's Z as the elevation. A loop with positive signed area becomes an outer loop. Any
 * other loop is kept as a hole only when its bounding box exceeds the opening threshold. It throws
 * when there are no top faces, no planar top face or no outer loop.
 */
using Autodesk.Revit.DB;
using SmartRebar.Models;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SmartRebar.Services
{
    public static class SlabTopFaceService
    {
        public static SlabPlanarGeometry ExtractTopFaceGeometry(Floor floor, int ignoreOpeningThresholdMm)
        {
            if (floor == null) throw new ArgumentNullException(nameof(floor));

            IList<Reference> topFaces = HostObjectUtils.GetTopFaces(floor);
            if (topFaces == null || topFaces.Count == 0)
                throw new InvalidOperationException("У выбранной плиты не найдены верхние грани.");

            PlanarFace primary = null;

            foreach (Reference r in topFaces)
            {
                Face f = floor.GetGeometryObjectFromReference(r) as Face;
                PlanarFace pf = f as PlanarFace;

                if (pf == null) continue;

                // Non-planar top faces are skipped, and among planar ones the largest area wins,
                // so only one face's loops are used.
                if (primary == null || pf.Area > primary.Area)
                    primary = pf;
            }

            if (primary == null)
                throw new InvalidOperationException("Не удалось получить PlanarFace верхней грани плиты.");

            SlabPlanarGeometry result = new SlabPlanarGeometry
            {
                Elevation = primary.Origin.Z
            };

            IList<CurveLoop> edgeLoops = primary.GetEdgesAsCurveLoops();

            foreach (CurveLoop loop in edgeLoops)
            {
                PlanarPolygonLoop convertedLoop = ConvertLoopToPlanar(loop);
                // Loops with fewer than three distinct points are dropped without error.
                if (convertedLoop == null || convertedLoop.Points.Count < 3)
                    continue;

                if (convertedLoop.IsOuter)
                {
                    result.OuterLoops.Add(convertedLoop);
                    continue;
                }

                double maxDim = GetMaxLoopDimensionMm(convertedLoop);
                // The test is strict. With a threshold of 300, a 1 ft square opening (304.8 mm) is
                // kept, while one of 0.9 ft (274.32 mm), or one exactly 300 mm across, is ignored.
                if (maxDim > ignoreOpeningThresholdMm)
                {
                    result.HoleLoops.Add(convertedLoop);
                }
            }

            if (result.OuterLoops.Count == 0)
                throw new InvalidOperationException("На верхней грани плиты не найден внешний контур.");

            return result;
        }

        private static PlanarPolygonLoop ConvertLoopToPlanar(CurveLoop loop)
        {
            if (loop == null)
                return null;

            List<UV> pts = new List<UV>();

            foreach (Curve curve in loop)
            {
                IList<XYZ> tess = curve.Tessellate();
                if (tess == null || tess.Count == 0)
                    continue;

                foreach (XYZ p in tess)
                {
                    // Each curve's tessellation starts where the previous one ended, so a point
                    // equal to the last one kept is skipped.
                    if (pts.Count == 0 || !AlmostEqual(pts[pts.Count - 1], p))
                        pts.Add(new UV(p.X, p.Y));
                }
            }

            if (pts.Count > 1)
            {
                UV first = pts[0];
                UV last = pts[pts.Count - 1];
                // Removes the closing point when the loop ends where it began.
                if (Distance(first, last) < 1e-9)
                    pts.RemoveAt(pts.Count - 1);
            }

            if (pts.Count < 3)
                return null;

            double signedArea = ComputeSignedArea(pts);

            // The sign comes from the shoelace sum, so counter-clockwise order in plan gives a
            // positive area and marks the loop as outer.
            PlanarPolygonLoop result = new PlanarPolygonLoop
            {
                SignedArea = signedArea,
                IsOuter = signedArea > 0.0
            };

            result.Points.AddRange(pts);
            return result;
        }

        /// <summary>
        /// Measures the wider side of the loop's axis-aligned bounding box, not its diagonal.
        /// </summary>
        private static double GetMaxLoopDimensionMm(PlanarPolygonLoop loop)
        {
            double minU = loop.Points.Min(p => p.U);
            double maxU = loop.Points.Max(p => p.U);
            double minV = loop.Points.Min(p => p.V);
            double maxV = loop.Points.Max(p => p.V);

            double du = maxU - minU;
            double dv = maxV - minV;

            double du_mm = FtToMm(du);
            double dv_mm = FtToMm(dv);

            return Math.Max(du_mm, dv_mm);
        }

        private static double ComputeSignedArea(List<UV> pts)
        {
            double acc = 0.0;

            for (int i = 0; i < pts.Count; i++)
            {
                UV p1 = pts[i];
                UV p2 = pts[(i + 1) % pts.Count];

                acc += p1.U * p2.V - p2.U * p1.V;
            }

            return 0.5 * acc;
        }

        private static bool AlmostEqual(UV uv, XYZ p)
        {
            return Math.Abs(uv.U - p.X) < 1e-9 && Math.Abs(uv.V - p.Y) < 1e-9;
        }

        private static double Distance(UV a, UV b)
        {
            double du = a.U - b.U;
            double dv = a.V - b.V;
            return Math.Sqrt(du * du + dv * dv);
        }

        private static double FtToMm(double feet)
        {
            // Revit's internal length unit is the foot, and a foot is 304.8 mm.
            return feet * 304.8;
        }
    }
}
