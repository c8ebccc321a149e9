/*
 * Builds linear plan dimensions for reinforcement zones. It first snaps local U/V axes to the
 * longest grid, or to the nearest of X and Y when no grid is found, and measures polygons and
 * area-reinforcement boundary edges in that frame. It then picks opposite parallel edges or the
 * nearest parallel grid as dimension targets. References are resolved through a chain of fallbacks
 * down to view geometry computed with references. Dimension lines are laid out in local U/V,
 * converted to world points at a given elevation, and passed to NewDimension, with each attempt
 * logged to the window.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.DB.Structure;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using SmartRebar.Infrastructure;
using SmartRebar.Models;
using SmartRebar.UI;
using WpfMessageBox = System.Windows.MessageBox;
using WpfMessageBoxButton = System.Windows.MessageBoxButton;
using WpfMessageBoxBoxImage = System.Windows.MessageBoxImage;
namespace SmartRebar.Infrastructure
{
    public partial class SmartRebarExternalEventHandler : IExternalEventHandler
    {
        /// <summary>
        /// Two passes, each returning the first hit. Pass one checks Lines subcategories and
        /// returns a projection style. Pass two scans every GraphicsStyle in the document. A name
        /// matches if, once trimmed and lower-cased, it contains "invisible" or the Cyrillic
        /// substring in the code, so extra words or brackets around it still match. Returns null
        /// when neither pass finds one.
        /// </summary>
        private GraphicsStyle FindInvisibleHelperLineStyle(Document doc)
		{
			if (doc == null)
				return null;

			Category invisibleLinesCategory = null;
			// Any failure reading the Lines category is turned into null, so the method falls
			// through to the document-wide scan.
			try
			{
				invisibleLinesCategory = doc.Settings?.Categories?.get_Item(BuiltInCategory.OST_Lines);
			}
			catch
			{
				invisibleLinesCategory = null;
			}

			if (invisibleLinesCategory?.SubCategories != null)
			{
				foreach (Category subCategory in invisibleLinesCategory.SubCategories)
				{
					if (subCategory == null)
						continue;

					var name = subCategory.Name ?? string.Empty;
					var normalized = name.Trim().ToLowerInvariant();
					bool isPreferred =
						normalized.Contains("invisible") ||
						normalized.Contains("невид");

					if (!isPreferred)
						continue;

					// A subcategory whose style cannot be read is skipped, and the loop tries the
					// next matching one.
					try
					{
						GraphicsStyle gs = subCategory.GetGraphicsStyle(GraphicsStyleType.Projection);
						if (gs != null)
							return gs;
					}
					catch
					{
					}
				}
			}

			// This scan does not filter by GraphicsStyleType, so the first matching style in
			// collector order is returned whatever its type.
			var allStyles = new FilteredElementCollector(doc)
				.OfClass(typeof(GraphicsStyle))
				.Cast<GraphicsStyle>();

			foreach (var gs in allStyles)
			{
				var cat = gs?.GraphicsStyleCategory;
				// The category name decides the match, and the style's own name is used only when
				// it has no category.
				string catName = cat?.Name ?? gs?.Name ?? string.Empty;
				var normalized = catName.Trim().ToLowerInvariant();

				bool isPreferred =
					normalized.Contains("invisible") ||
					normalized.Contains("невид");

				if (!isPreferred)
					continue;

				return gs;
			}

			return null;
		}
        /// <summary>
        /// Replaces axisU/axisV with an orthonormal plan pair aligned to the dominant grid
        /// direction, keeping U close to the incoming U. Example: axisU=(0.1,1,0),
        /// axisV=(-1,0.1,0), grid=(1,0,0). Here |u·U|=0.1 &lt; |u·V|=1, so u turns to (0,1,0). Its
        /// dot with U is positive, so axisU=(0,1,0) and axisV=(-1,0,0).
        /// </summary>
        private void SnapToPlanAxes(
	Document doc,
	ViewPlan viewPlan,
	ref XYZ axisU,
	ref XYZ axisV)
{
	// Without a usable grid, the incoming U is snapped to plan X or Y instead.
	XYZ gridDir = FindDominantGridDirection(doc, viewPlan);
	if (gridDir == null || gridDir.GetLength() < 1e-9)
		gridDir = SnapDirectionToCardinal(axisU);

	if (gridDir == null || gridDir.GetLength() < 1e-9)
		return;

	XYZ u = gridDir.Normalize();
	// When the grid runs closer to V than to U, it is rotated 90° so the new U still follows the
	// old U.
	if (Math.Abs(u.DotProduct(axisU)) < Math.Abs(u.DotProduct(axisV)))
		u = new XYZ(-u.Y, u.X, 0.0);

	// Flips the sign so the new U points the same way as the old one, not opposite.
	if (u.DotProduct(axisU) < 0.0)
		u = u.Negate();

	axisU = u.Normalize();
	// V is U rotated 90° counterclockwise in plan, so the pair stays right-handed with Z dropped.
	axisV = new XYZ(-axisU.Y, axisU.X, 0.0).Normalize();
	}


        /// <summary>
        /// Looks at grids visible in the view first, then at every grid in the document when the
        /// view has none. Returns the canonical plan direction of the longest straight grid. Curved
        /// grids are skipped, a tie keeps the grid found first, and null means no straight grid was
        /// found.
        /// </summary>
        private XYZ FindDominantGridDirection(Document doc, ViewPlan viewPlan)
		{
			if (doc == null || viewPlan == null)
				return null;

			IEnumerable<Grid> grids = new FilteredElementCollector(doc, viewPlan.Id)
				.OfClass(typeof(Grid))
				.Cast<Grid>();

			if (!grids.Any())
			{
				grids = new FilteredElementCollector(doc)
					.OfClass(typeof(Grid))
					.Cast<Grid>();
			}

			XYZ dominant = null;
			double dominantLength = -1.0;

			foreach (Grid grid in grids)
			{
				Line line = grid?.Curve as Line;
				if (line == null)
					continue;

				XYZ dir = line.Direction;
				if (dir == null || dir.GetLength() < 1e-9)
					continue;

				double length = line.Length;
				if (length <= dominantLength)
					continue;

				dominant = NormalizePlanDirection(dir);
				dominantLength = length;
			}

			return dominant;
		}

        /// <summary>
        /// Returns BasisX or BasisY, whichever has the larger |dot| with the plan direction; a tie
        /// goes to BasisX because the sort is stable. Example: (0.6,0.8,0) gives BasisY. Null,
        /// vertical or zero input gives BasisX.
        /// </summary>
        private XYZ SnapDirectionToCardinal(XYZ dir)
		{
			XYZ normalized = NormalizePlanDirection(dir);
			if (normalized == null || normalized.GetLength() < 1e-9)
				return XYZ.BasisX;

			XYZ[] cardinals = new[] { XYZ.BasisX, XYZ.BasisY };
			return cardinals
				.OrderByDescending(x => Math.Abs(x.DotProduct(normalized)))
				.First();
		}

        /// <summary>
        /// Projects onto XY, normalizes, and fixes the sign so X is positive, or Y is positive when
        /// X≈0. Example: (-3,4,5) gives (-0.6,0.8,0), which flips to (0.6,-0.8,0). Returns null for
        /// null or vertical input.
        /// </summary>
        private XYZ NormalizePlanDirection(XYZ dir)
		{
			if (dir == null)
				return null;

			XYZ planar = new XYZ(dir.X, dir.Y, 0.0);
			if (planar.GetLength() < 1e-9)
				return null;

			planar = planar.Normalize();
			if (planar.X < 0 || (Math.Abs(planar.X) < 1e-9 && planar.Y < 0))
				planar = planar.Negate();

			return planar;
		}

		/// <summary>
		/// Returns the direction of the longest polygon edge, including the closing edge from the
		/// last vertex back to the first. Its sign is fixed the same way as in
		/// NormalizePlanDirection, and BasisX is returned for fewer than two points. Ties keep the
		/// earlier edge.
		/// </summary>
		private XYZ DeterminePrimaryPolygonAxis(IList<UV> polygon)
		{
			if (polygon == null)
				throw new ArgumentNullException(nameof(polygon));

			if (polygon.Count < 2)
				return XYZ.BasisX;

			XYZ bestAxis = XYZ.BasisX;
			double bestLength = -1;

			for (int i = 0; i < polygon.Count; i++)
			{
				UV p1 = polygon[i];
				UV p2 = polygon[(i + 1) % polygon.Count];
				XYZ edge = new XYZ(p2.U - p1.U, p2.V - p1.V, 0.0);
				double len = edge.GetLength();
				if (len <= bestLength || len < 1e-9)
					continue;

				edge = edge.Normalize();
				if (edge.X < 0 || (Math.Abs(edge.X) < 1e-9 && edge.Y < 0))
					edge = edge.Negate();

				bestAxis = edge;
				bestLength = len;
			}

			return bestAxis.GetLength() < 1e-9 ? XYZ.BasisX : bestAxis.Normalize();
		}

		/// <summary>
		/// Polygon U/V values are treated as plan X/Y, so only origin.X/Y are subtracted. An empty
		/// polygon leaves min at MaxValue and max at MinValue (min &gt; max). The axes should be
		/// unit vectors, or the bounds come out scaled.
		/// </summary>
		private void GetPolygonBoundsLocal(
			IList<UV> polygon,
			XYZ origin,
			XYZ axisU,
			XYZ axisV,
			out double minU,
			out double minV,
			out double maxU,
			out double maxV)
		{
			if (polygon == null)
				throw new ArgumentNullException(nameof(polygon));
			if (origin == null)
				throw new ArgumentNullException(nameof(origin));

			minU = double.MaxValue;
			minV = double.MaxValue;
			maxU = double.MinValue;
			maxV = double.MinValue;

			foreach (UV pt in polygon)
			{
				XYZ world = new XYZ(pt.U - origin.X, pt.V - origin.Y, 0.0);
				double u = world.DotProduct(axisU);
				double v = world.DotProduct(axisV);

				minU = Math.Min(minU, u);
				minV = Math.Min(minV, v);
				maxU = Math.Max(maxU, u);
				maxV = Math.Max(maxV, v);
			}
		}

        /// <summary>
        /// Collects each straight boundary curve of the area reinforcement that has a resolvable
        /// reference. For each one it records the midpoint and its U/V offset from origin. Arcs,
        /// non-curve elements and curves without a reference are dropped, and the order follows
        /// GetBoundaryCurveIds.
        /// </summary>
        private List<BoundaryCurveInfo> GetAreaBoundaryCurveInfos(
			Document doc,
			AreaReinforcement area,
			View view,
			XYZ origin,
			XYZ axisU,
			XYZ axisV)
		{
			List<BoundaryCurveInfo> result = new List<BoundaryCurveInfo>();
			if (doc == null)
				throw new ArgumentNullException(nameof(doc));
			if (area == null)
				throw new ArgumentNullException(nameof(area));

			foreach (ElementId id in area.GetBoundaryCurveIds())
			{
				AreaReinforcementCurve curveElement = doc.GetElement(id) as AreaReinforcementCurve;
				if (curveElement == null)
					continue;

				Line line = curveElement.Curve as Line;
				if (line == null)
					continue;

				Reference reference = TryGetAreaBoundaryReference(curveElement, line, view);
				if (reference == null)
					continue;

				XYZ mid = line.Evaluate(0.5, true);
				// Z is included in the subtraction, but the plan axes have no Z part, so elevation
				// differences do not change LocalU/LocalV.
				XYZ world = mid.Subtract(origin);
				result.Add(new BoundaryCurveInfo
				{
					Reference = reference,
					Line = line,
					MidPoint = mid,
					LocalU = world.DotProduct(axisU),
					LocalV = world.DotProduct(axisV)
				});
			}

			return result;
		}

        /// <summary>
        /// Keeps edges parallel to expectedDirection (either sense) and returns the two extremes by
        /// LocalU when byU is true, otherwise by LocalV. At least two parallel edges are needed.
        /// </summary>
        private bool TryFindBoundaryPair(
			IList<BoundaryCurveInfo> boundaryCurves,
			XYZ expectedDirection,
			out BoundaryCurveInfo minCurve,
			out BoundaryCurveInfo maxCurve,
			bool byU)
		{
			minCurve = null;
			maxCurve = null;
			if (boundaryCurves == null)
				return false;

			List<BoundaryCurveInfo> parallel = boundaryCurves
				.Where(x => x != null && x.Reference != null && x.Line != null && AreDirectionsParallel(x.Line.Direction, expectedDirection))
				.ToList();

			if (parallel.Count < 2)
				return false;

			if (byU)
			{
				minCurve = parallel.OrderBy(x => x.LocalU).FirstOrDefault();
				maxCurve = parallel.OrderByDescending(x => x.LocalU).FirstOrDefault();
			}
			else
			{
				minCurve = parallel.OrderBy(x => x.LocalV).FirstOrDefault();
				maxCurve = parallel.OrderByDescending(x => x.LocalV).FirstOrDefault();
			}

			// If every parallel edge has the same coordinate, the stable sorts both return the
			// first edge, so the references are identical and the result is false. ReferenceEquals
			// compares objects, so two distinct Reference objects pass.
			return minCurve != null && maxCurve != null && minCurve.Reference != null && maxCurve.Reference != null && !ReferenceEquals(minCurve.Reference, maxCurve.Reference);
		}

        /// <summary>
        /// Picks the grid parallel to gridDirection that lies nearest origin along
        /// measureDirection, using grids in the view or else all grids. Example: origin (0,0),
        /// measure (1,0,0), grids at x=5 and x=-2. The x=-2 grid wins with SignedOffset -2. Ties
        /// keep the first grid, and null means none qualified.
        /// </summary>
        private GridReferenceInfo FindNearestGridReference(
			Document doc,
			ViewPlan viewPlan,
			XYZ gridDirection,
			XYZ origin,
			XYZ measureDirection)
		{
			if (doc == null)
				throw new ArgumentNullException(nameof(doc));
			if (viewPlan == null)
				throw new ArgumentNullException(nameof(viewPlan));

			IEnumerable<Grid> grids = new FilteredElementCollector(doc, viewPlan.Id)
				.OfClass(typeof(Grid))
				.Cast<Grid>();

			if (!grids.Any())
			{
				grids = new FilteredElementCollector(doc)
					.OfClass(typeof(Grid))
					.Cast<Grid>();
			}

			GridReferenceInfo best = null;
			double bestDistance = double.MaxValue;

			foreach (Grid grid in grids)
			{
				Line line = grid?.Curve as Line;
				if (line == null)
					continue;

				if (!AreDirectionsParallel(line.Direction, gridDirection))
					continue;

				Reference reference = TryGetGridReference(grid, viewPlan);
				if (reference == null)
					continue;

				XYZ p0 = line.GetEndPoint(0);
				// One endpoint is enough because the line is nearly parallel to gridDirection, so
				// every point on it gives almost the same offset.
				double offset = p0.Subtract(origin).DotProduct(measureDirection);
				double dist = Math.Abs(offset);
				if (dist < bestDistance)
				{
					bestDistance = dist;
					best = new GridReferenceInfo
					{
						Grid = grid,
						Reference = reference,
						Line = line,
						SignedOffset = offset
					};
				}
			}

			return best;
		}

        /// <summary>
        /// Falls back in order: the element curve's reference, the passed line's reference, a curve
        /// reference from view geometry, and finally a Reference built on the element itself. If
        /// that last step throws, the result is null.
        /// </summary>
        private Reference TryGetAreaBoundaryReference(AreaReinforcementCurve curveElement, Line line, View view)
		{
			if (curveElement == null)
				return null;

			Curve elementCurve = curveElement.Curve;
			if (elementCurve != null && elementCurve.Reference != null)
				return elementCurve.Reference;

			if (line != null && line.Reference != null)
				return line.Reference;

			Reference elementRef = TryGetElementCurveReference(curveElement, view);
			if (elementRef != null)
				return elementRef;

			try
			{
				return new Reference(curveElement);
			}
			catch
			{
				return null;
			}
		}

        /// <summary>
        /// Parallel or anti-parallel within |cos| ≥ 0.996, about 5 degrees. Null or zero-length
        /// vectors are never parallel.
        /// </summary>
        private bool AreDirectionsParallel(XYZ a, XYZ b)
		{
			if (a == null || b == null)
				return false;
			if (a.GetLength() < 1e-9 || b.GetLength() < 1e-9)
				return false;

			double dot = Math.Abs(a.Normalize().DotProduct(b.Normalize()));
			return dot >= 0.996;
		}

        /// <summary>
        /// Same fallback chain as for area boundaries: grid curve reference, then view geometry,
        /// then a Reference built on the element.
        /// </summary>
        private Reference TryGetGridReference(Grid grid, View view)
		{
			if (grid == null)
				return null;

			Curve curve = grid.Curve;
			if (curve != null && curve.Reference != null)
				return curve.Reference;

			Reference elementRef = TryGetElementCurveReference(grid, view);
			if (elementRef != null)
				return elementRef;

			try
			{
				return new Reference(grid);
			}
			catch
			{
				return null;
			}
		}

        private Reference TryGetElementCurveReference(Element element, View view)
		{
			if (element == null)
				return null;

			// ComputeReferences is required for geometry curves to carry references.
			// IncludeNonVisibleObjects also returns hidden curves, and View gives the
			// view-specific geometry.
			Options options = new Options
			{
				ComputeReferences = true,
				IncludeNonVisibleObjects = true,
				View = view
			};

			GeometryElement geoElement = element.get_Geometry(options);
			if (geoElement == null)
				return null;

			return TryFindCurveReference(geoElement);
		}

        /// <summary>
        /// endIndex is passed straight to GetEndPointReference, so 0 and 1 select the curve's start
        /// and end.
        /// </summary>
        private Reference TryGetElementEndPointReference(Element element, View view, int endIndex)
		{
			if (element == null)
				return null;

			Options options = new Options
			{
				ComputeReferences = true,
				IncludeNonVisibleObjects = true,
				View = view
			};

			GeometryElement geoElement = element.get_Geometry(options);
			if (geoElement == null)
				return null;

			return TryFindCurveEndPointReference(geoElement, endIndex);
		}

        /// <summary>
        /// Depth-first walk: top-level curves and nested instance geometry are checked in
        /// enumeration order, and the first curve with a reference wins. Solids and other objects
        /// are ignored.
        /// </summary>
        private Reference TryFindCurveReference(GeometryElement geometry)
		{
			if (geometry == null)
				return null;

			foreach (GeometryObject geoObj in geometry)
			{
				Curve curve = geoObj as Curve;
				if (curve != null && curve.Reference != null)
					return curve.Reference;

				GeometryInstance instance = geoObj as GeometryInstance;
				if (instance != null)
				{
					Reference nested = TryFindCurveReference(instance.GetInstanceGeometry());
					if (nested != null)
						return nested;
				}
			}

			return null;
		}

        private Reference TryFindCurveEndPointReference(GeometryElement geometry, int endIndex)
		{
			if (geometry == null)
				return null;

			foreach (GeometryObject geoObj in geometry)
			{
				Curve curve = geoObj as Curve;
				if (curve != null)
				{
					try
					{
						// A curve that cannot give an endpoint reference is skipped, and the
						// search goes on to the next object.
						Reference reference = curve.GetEndPointReference(endIndex);
						if (reference != null)
							return reference;
					}
					catch
					{
					}
				}

				GeometryInstance instance = geoObj as GeometryInstance;
				if (instance != null)
				{
					Reference nested = TryFindCurveEndPointReference(instance.GetInstanceGeometry(), endIndex);
					if (nested != null)
						return nested;
				}
			}

			return null;
		}

        /// <summary>
        /// The line runs along U at a fixed V. Line.CreateBound throws when startU and endU are too
        /// close.
        /// </summary>
        private Line BuildDimensionLineAlongU(XYZ origin, XYZ axisU, XYZ axisV, double startU, double endU, double fixedV, double elevation)
		{
			XYZ start = ToWorld(origin, axisU, axisV, startU, fixedV, elevation);
			XYZ end = ToWorld(origin, axisU, axisV, endU, fixedV, elevation);
			return Line.CreateBound(start, end);
		}

        private Line BuildDimensionLineAlongV(XYZ origin, XYZ axisU, XYZ axisV, double fixedU, double startV, double endV, double elevation)
		{
			XYZ start = ToWorld(origin, axisU, axisV, fixedU, startV, elevation);
			XYZ end = ToWorld(origin, axisU, axisV, fixedU, endV, elevation);
			return Line.CreateBound(start, end);
		}

        /// <summary>
        /// Result is origin + u·axisU + v·axisV, with Z replaced by elevation. Example: origin
        /// (10,5,3), axisU (0,1,0), axisV (-1,0,0), u=2, v=1, elevation 0 gives (9,7,0).
        /// </summary>
        private XYZ ToWorld(XYZ origin, XYZ axisU, XYZ axisV, double u, double v, double elevation)
		{
			XYZ point = origin.Add(axisU.Multiply(u)).Add(axisV.Multiply(v));
			return new XYZ(point.X, point.Y, elevation);
		}
      
		/// <summary>
		/// A null reference or a null result from Revit is logged and returns null. An exception
		/// from NewDimension or ChangeTypeId is rethrown as InvalidOperationException with both
		/// references and the line ends, so callers must catch it.
		/// </summary>
		private Dimension TryCreateLinearDimension(
			Document doc,
			ViewPlan viewPlan,
			DimensionType dimensionType,
			Line dimensionLine,
			Reference referenceA,
			Reference referenceB,
			string zoneId,
			string dimensionKind)
		{
			if (doc == null)
				throw new ArgumentNullException(nameof(doc));
			if (viewPlan == null)
				throw new ArgumentNullException(nameof(viewPlan));
			if (dimensionLine == null)
				throw new ArgumentNullException(nameof(dimensionLine));
			if (referenceA == null || referenceB == null)
			{
				_window?.AppendLog(
					$"[DIM][{zoneId}][{dimensionKind}] Пропуск: одна из ссылок null. " +
					$"refA={(referenceA == null ? "null" : DescribeReference(doc, referenceA))}; " +
					$"refB={(referenceB == null ? "null" : DescribeReference(doc, referenceB))}.");
				return null;
			}

			ReferenceArray references = new ReferenceArray();
			references.Append(referenceA);
			references.Append(referenceB);

			_window?.AppendLog(
				$"[DIM][{zoneId}][{dimensionKind}] Попытка создать размер. " +
				$"line=({dimensionLine.GetEndPoint(0).X:F3}; {dimensionLine.GetEndPoint(0).Y:F3}) -> " +
				$"({dimensionLine.GetEndPoint(1).X:F3}; {dimensionLine.GetEndPoint(1).Y:F3}); " +
				$"refA={DescribeReference(doc, referenceA)}; refB={DescribeReference(doc, referenceB)}.");

			try
			{
				Dimension dimension = doc.Create.NewDimension(viewPlan, dimensionLine, references);
				if (dimension == null)
				{
					_window?.AppendLog($"[DIM][{zoneId}][{dimensionKind}] Revit вернул null без исключения.");
					return null;
				}

				// The type is changed only when one is supplied and differs from the type the
				// dimension was created with.
				if (dimensionType != null && dimension.GetTypeId() != dimensionType.Id)
					dimension.ChangeTypeId(dimensionType.Id);

				_window?.AppendLog($"[DIM][{zoneId}][{dimensionKind}] OK. dimensionId={dimension.Id.IntegerValue}.");
				return dimension;
			}
			catch (Exception ex)
			{
				throw new InvalidOperationException(
					$"{dimensionKind}: {ex.Message}; refA={DescribeReference(doc, referenceA)}; " +
					$"refB={DescribeReference(doc, referenceB)}; " +
					$"lineStart=({dimensionLine.GetEndPoint(0).X:F3}; {dimensionLine.GetEndPoint(0).Y:F3}); " +
					$"lineEnd=({dimensionLine.GetEndPoint(1).X:F3}; {dimensionLine.GetEndPoint(1).Y:F3})",
					ex);
			}
		}

        /// <summary>
        /// Chain form for three or more references; fewer returns null without logging. Nulls are
        /// dropped after the count check, so the logged count still includes them. A null result
        /// from Revit returns null silently, and exceptions are wrapped like the two-reference
        /// form.
        /// </summary>
        private Dimension TryCreateLinearDimensionChain(
			Document doc,
			ViewPlan viewPlan,
			DimensionType dimensionType,
			Line dimensionLine,
			IList<Reference> references,
			string zoneId,
			string dimensionKind)
		{
			if (doc == null)
				throw new ArgumentNullException(nameof(doc));
			if (viewPlan == null)
				throw new ArgumentNullException(nameof(viewPlan));
			if (dimensionLine == null)
				throw new ArgumentNullException(nameof(dimensionLine));
			if (references == null || references.Count < 3)
				return null;

			ReferenceArray referenceArray = new ReferenceArray();
			foreach (Reference reference in references.Where(x => x != null))
				referenceArray.Append(reference);

			_window?.AppendLog($"[DIM][{zoneId}][{dimensionKind}] Цепочка refs={references.Count}.");

			try
			{
				Dimension dimension = doc.Create.NewDimension(viewPlan, dimensionLine, referenceArray);
				if (dimension == null)
					return null;

				if (dimensionType != null && dimension.GetTypeId() != dimensionType.Id)
					dimension.ChangeTypeId(dimensionType.Id);

				_window?.AppendLog($"[DIM][{zoneId}][{dimensionKind}] OK. dimensionId={dimension.Id.IntegerValue}; refs={references.Count}.");
				return dimension;
			}
			catch (Exception ex)
			{
				throw new InvalidOperationException(
					$"{dimensionKind}: {ex.Message}; refs={references.Count}; " +
					$"lineStart=({dimensionLine.GetEndPoint(0).X:F3}; {dimensionLine.GetEndPoint(0).Y:F3}); " +
					$"lineEnd=({dimensionLine.GetEndPoint(1).X:F3}; {dimensionLine.GetEndPoint(1).Y:F3})",
					ex);
			}
		}

      
        /// <summary>
        /// A null or invalid id prints "Invalid". A null anchor leaves its coordinates blank,
        /// because a null nullable double formats as an empty string.
        /// </summary>
        private string DescribeHelper(Document doc, HelperReferenceInfo helper)
		{
			if (helper == null)
				return "null";
			return $"elem={(helper.ElementId == null || helper.ElementId == ElementId.InvalidElementId ? "Invalid" : helper.ElementId.IntegerValue.ToString())}, " +
				   $"anchor=({helper.AnchorPoint?.X:F3}; {helper.AnchorPoint?.Y:F3}; {helper.AnchorPoint?.Z:F3}), ref={DescribeReference(doc, helper.Reference)}";
		}
    }
}
