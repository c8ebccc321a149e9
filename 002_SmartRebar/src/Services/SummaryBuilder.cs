/*
 * Builds a plain-text report of a loaded RebarZonesDocument. It has a header block, a slab block
 * and one line per layer, with layers sorted by ModelLayerIndex. doc must be non-null, while its
 * nested Slab, bounds, contours and Layers may be missing and are then skipped or counted as zero.
 */
using SmartRebar.Models;
using System.Linq;
using System.Text;

namespace SmartRebar.Services
{
    public static class SummaryBuilder
    {
        public static string Build(RebarZonesDocument doc, string path)
        {
            StringBuilder sb = new StringBuilder();

            sb.AppendLine("SMARTREBAR / QUAVEZO JSON");
            sb.AppendLine(new string('-', 60));
            sb.AppendLine("Файл: " + path);
            sb.AppendLine("SchemaVersion: " + doc.SchemaVersion);
            sb.AppendLine("ExportedAtUtc: " + doc.ExportedAtUtc);
            sb.AppendLine("ApplicationName: " + doc.ApplicationName);
            sb.AppendLine("LengthUnit: " + doc.LengthUnit);
            // Numbers are joined through default string conversion, so decimal separators follow
            // the current culture.
            sb.AppendLine("StepMeters: " + doc.StepMeters);
            sb.AppendLine("BaseElevationMeters: " + doc.BaseElevationMeters);
            sb.AppendLine("HasLocalRotation: " + doc.HasLocalRotation);
            sb.AppendLine("ModelLocalRotationDeg: " + doc.ModelLocalRotationDeg);
            sb.AppendLine();

            sb.AppendLine("ПЛИТА");
            sb.AppendLine("SlabAreaM2: " + doc.SlabAreaM2);
            sb.AppendLine("GeneratedCellsCount: " + doc.GeneratedCellsCount);
            sb.AppendLine("ZoneCount: " + doc.ZoneCount);
            sb.AppendLine("ProblemZoneCount: " + doc.ProblemZoneCount);

            // The whole slab block is left out when the export has no Slab section.
            if (doc.Slab != null)
            {
                sb.AppendLine("OccupiedCellCount: " + doc.Slab.OccupiedCellCount);

                if (doc.Slab.BoundsXZ != null)
                {
                    sb.AppendLine(string.Format("BoundsXZ: X[{0} .. {1}]  Z[{2} .. {3}]",
                        doc.Slab.BoundsXZ.MinX, doc.Slab.BoundsXZ.MaxX, doc.Slab.BoundsXZ.MinZ, doc.Slab.BoundsXZ.MaxZ));
                }

                int l = doc.Slab.OuterContour?.PointsXZ?.Length ?? 0;
                int p = doc.Slab.Holes?.Length ?? 0;
                int s = doc.Slab.Contours?.Length ?? 0;

                sb.AppendLine("OuterContour points: " + l);
                sb.AppendLine("Holes count: " + p);
                sb.AppendLine("Contours count: " + s);
            }

            sb.AppendLine();
            sb.AppendLine("СЛОИ");

            if (doc.Layers != null)
            {
                // OrderBy is stable, so layers with the same index keep their JSON order.
                foreach (RebarLayer z in doc.Layers.OrderBy(x => x.ModelLayerIndex))
                {
                    sb.AppendLine(z.ModelLayerName + " | Layer=" + z.Layer + " | Dir=" + z.Direction + " | " +
                        string.Format("Angle={0} | Bg={1}/{2} | Zones={3}",
                            z.AngleDeg, z.BackgroundDiameterMm, z.BackgroundStepMm, z.ZoneCount));
                }
            }

            return sb.ToString();
        }
    }
}
