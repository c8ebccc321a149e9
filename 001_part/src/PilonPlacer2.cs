/*
 * Lays out pilons along architectural walls inside a slab outline and hands each one to the save
 * system. RebuildPilonLayout resets the placed list and the spacing, then tries slab corners first
 * and a shuffled grid after them. Each candidate is snapped to the nearest architectural wall
 * collider and kept only if it is at least minSpacing from every pilon placed so far and from
 * every bearing wall. PlacePilon then slides it along the wall so the pilon fits between the wall
 * ends. placedPilons and minSpacing are shared state that only RebuildPilonLayout resets.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class PilonPlacer2 : MonoBehaviour
{
    public GameObject pilonPrefab;
    public List<GameObject> architecturalWalls;
    public List<GameObject> bearingWalls;
    public List<Vector3> slabPoints;
    public OpenSave SaveSystem;
    public float desiredDistance = 4f;
    public float tolerancePercent = 15f;
    public float step = 0.5f;
    public float pilonThickness = 0.2f;
    public float pilonLength = 1f;
    private float minSpacing;
    private List<Vector3> placedPilons = new List<Vector3>();
    /// <summary>
    /// Walks the outline as a closed loop, so the first point's previous neighbour is the last
    /// point. Each vertex is measured by the angle between its two edges.
    /// </summary>
    private List<Vector3> FindSlabCorners(List<Vector3> points)
    {
        List<Vector3> corners = new List<Vector3>();
        int count = points.Count;
        for (int index = 0; index < count; index++)
        {
            Vector3 previous = points[(index - 1 + count) % count];
            Vector3 current = points[index];
            Vector3 next = points[(index + 1) % count];
            Vector3 toPrevious = (previous - current).normalized;
            Vector3 toNext = (next - current).normalized;
            float angle = Vector3.Angle(toPrevious, toNext);
            // A point is a corner when its edges turn by over 30 degrees. Nearly straight runs
            // measure close to 180 degrees, so they do not pass this test.
            if (180f - angle > 30f)
            {
                corners.Add(current);
            }
        }
        return corners;
    }
    /// <summary>
    /// Produces points on the slab's XZ bounding box, stepping by step and lying flat at y = 0. For
    /// x from 0 to 2 with step 0.5, the x values are 0, 0.5, 1, 1.5 and 2. step must be positive,
    /// or the loops never end.
    /// </summary>
    private List<Vector3> BuildGrid()
    {
        Bounds bounds = GetSlabBounds();
        List<Vector3> grid = new List<Vector3>();
        for (float x = bounds.min.x; x <= bounds.max.x; x += step)
        {
            for (float z = bounds.min.z; z <= bounds.max.z; z += step)
            {
                grid.Add(new Vector3(x, 0f, z));
            }
        }
        return grid;
    }
    /// <summary>
    /// Returns false at the first pilon or bearing wall closer than minSpacing, so nearestDistance
    /// then covers only the items checked so far. Both callers discard it. If both lists are empty,
    /// the result is true.
    /// </summary>
    private bool IsFarEnough(Vector3 point, out float nearestDistance)
    {
        nearestDistance = float.PositiveInfinity;
        foreach (Vector3 placed in placedPilons)
        {
            // Pilon spacing is measured in the XZ plane only, so height differences are ignored.
            float distance = Vector2.Distance(new Vector2(point.x, point.z), new Vector2(placed.x, placed.z));
            if (distance < nearestDistance)
            {
                nearestDistance = distance;
            }
            if (distance < minSpacing)
            {
                return false;
            }
        }
        foreach (GameObject wall in bearingWalls)
        {
            float distance = DistanceToWall(point, wall);
            if (distance < nearestDistance)
            {
                nearestDistance = distance;
            }
            if (distance < minSpacing)
            {
                return false;
            }
        }
        return true;
    }
    /// <summary>
    /// Indexing slabPoints[0] requires at least one point. An empty list throws.
    /// </summary>
    private Bounds GetSlabBounds()
    {
        Bounds bounds = new Bounds(slabPoints[0], Vector3.zero);
        foreach (Vector3 point in slabPoints)
        {
            bounds.Encapsulate(point);
        }
        return bounds;
    }
    /// <summary>
    /// Destroys active objects whose name starts with the same label PlacePilon puts at the start
    /// of each pilon name, unless they appear in keep. Only names between 13 and 39 characters long
    /// are tested.
    /// </summary>
    public void DestroyUnlistedPilonsShort(List<GameObject> keep)
    {
        HashSet<GameObject> keepSet = new HashSet<GameObject>(keep);
        GameObject[] allObjects = FindObjectsByType<GameObject>(FindObjectsInactive.Exclude, FindObjectsSortMode.InstanceID);
        foreach (GameObject candidate in allObjects)
        {
            if (!keepSet.Contains(candidate) && candidate.name.Length > 12 && candidate.name.Length < 40 && candidate.name.Substring(0, 12) == AppText.LabelStrings.ui())
            {
                UnityEngine.Object.Destroy(candidate);
            }
        }
    }
    private void PlaceAtCorners()
    {
        List<Vector3> corners = FindSlabCorners(slabPoints);
        foreach (Vector3 corner in corners)
        {
            Vector3 snapped = ClosestArchitecturalWallPoint(corner, out Quaternion rotation, out GameObject wall);
            if (wall != null && IsFarEnough(snapped, out float nearestDistance))
            {
                PlacePilon(snapped, rotation, wall);
            }
        }
    }
    /// <summary>
    /// A wall without a collider returns infinity, so it never blocks a candidate.
    /// </summary>
    private float DistanceToWall(Vector3 point, GameObject wall)
    {
        Collider collider = wall.GetComponent<Collider>();
        if (collider != null)
        {
            Vector3 closest = collider.ClosestPoint(point);
            float distance = Vector3.Distance(point, closest);
            return distance;
        }
        return float.PositiveInfinity;
    }
    /// <summary>
    /// Fisher–Yates shuffle. The integer Range excludes its maximum, so last + 1 lets an element
    /// stay in place. Shuffling spreads the grid's fill order instead of packing from one corner.
    /// </summary>
    private void Shuffle(List<Vector3> points)
    {
        for (int last = points.Count - 1; last > 0; last--)
        {
            int swapIndex = UnityEngine.Random.Range(0, last + 1);
            Vector3 temp = points[last];
            points[last] = points[swapIndex];
            points[swapIndex] = temp;
        }
    }
    /// <summary>
    /// minSpacing relaxes desiredDistance by the tolerance. With 4 and 15 percent it is 4 × 0.85 =
    /// 3.4. Corners go first so they claim space before grid points do.
    /// </summary>
    public void RebuildPilonLayout()
    {
        placedPilons = new List<Vector3>();
        minSpacing = desiredDistance * (1f - tolerancePercent / 100f);
        PlaceAtCorners();
        List<Vector3> grid = BuildGrid();
        Shuffle(grid);
        PlaceAtCandidates(grid);
    }
    private void PlaceAtCandidates(List<Vector3> candidates)
    {
        foreach (Vector3 candidate in candidates)
        {
            Vector3 snapped = ClosestArchitecturalWallPoint(candidate, out Quaternion rotation, out GameObject wall);
            if (wall != null && IsFarEnough(snapped, out float nearestDistance))
            {
                PlacePilon(snapped, rotation, wall);
            }
        }
    }
    /// <summary>
    /// If no architectural wall has a collider, the point comes back unchanged with a null wall,
    /// and callers skip it. The strict comparison keeps the earlier wall on ties.
    /// </summary>
    private Vector3 ClosestArchitecturalWallPoint(Vector3 point, out Quaternion rotation, out GameObject nearestWall)
    {
        float bestDistance = float.PositiveInfinity;
        Vector3 bestPoint = point;
        rotation = Quaternion.identity;
        nearestWall = null;
        foreach (GameObject wall in architecturalWalls)
        {
            Collider collider = wall.GetComponent<Collider>();
            if (collider != null)
            {
                Vector3 closest = collider.ClosestPoint(point);
                float distance = Vector3.Distance(point, closest);
                if (distance < bestDistance)
                {
                    bestDistance = distance;
                    bestPoint = closest;
                    rotation = wall.transform.rotation;
                    nearestWall = wall;
                }
            }
        }
        return bestPoint;
    }
    /// <summary>
    /// Treats localScale.x as the wall's length along its right axis and works in the XZ plane.
    /// </summary>
    private void PlacePilon(Vector3 position, Quaternion rotation, GameObject wall)
    {
        Transform wallTransform = wall.GetComponent<Transform>();
        Vector3 center = wallTransform.position;
        float wallLength = wallTransform.localScale.x;
        Vector3 direction = wallTransform.right;
        Vector3 start = center - direction * (wallLength / 2f);
        Vector3 end = center + direction * (wallLength / 2f);
        Vector3 flatPoint = new Vector3(position.x, 0f, position.z);
        Vector3 flatStart = new Vector3(start.x, 0f, start.z);
        Vector3 flatEnd = new Vector3(end.x, 0f, end.z);
        Vector3 axis = (flatEnd - flatStart).normalized;
        // The snapped point is projected onto the wall axis, so its offset from the centre line is
        // removed.
        Vector3 projected = Vector3.Project(flatPoint - flatStart, axis) + flatStart;
        float distanceToStart = Vector3.Distance(projected, flatStart);
        float distanceToEnd = Vector3.Distance(projected, flatEnd);
        // Keeps the pilon's centre at least half its length from either wall end. With pilonLength
        // 1 and a projection 0.2 from the start, it shifts by 0.3 to sit 0.5 from the start.
        if (distanceToStart < pilonLength / 2f)
        {
            projected += axis * (pilonLength / 2f - distanceToStart);
        }
        else if (distanceToEnd < pilonLength / 2f)
        {
            projected -= axis * (pilonLength / 2f - distanceToEnd);
        }
        position = new Vector3(projected.x, wallTransform.position.y, projected.z);
        // Names combine the label, the formatted current time, and a random integer from 1 to
        // 9998.
        string pilonName = AppText.LabelStrings.ui() + DateTime.Now.ToString(AppText.LabelStrings.rx()) + UnityEngine.Random.Range(1, 9999);
        // The yaw is taken from the wall's right axis, and 90 is added before it is passed on.
        float angle = Quaternion.LookRotation(direction).eulerAngles.y;
        SaveSystem.cmk(pilonName, position.x, position.z, position.y - wallTransform.localScale.y / 2f, pilonLength, pilonThickness, wallTransform.localScale.y, 0.02f, angle + 90f, 6f, 0.02f, 0.006f, 0.2f, -370f);
        // The clamped position is stored, not the snapped one, so later spacing checks use the
        // pilon's final centre.
        placedPilons.Add(position);
    }
}
