/*
 * Builds a flat heatmap plane over the outline in ListPoint. Each texture cell is given to the
 * wall polygon that owns its nearest vertex and is colored by that zone's total area. A rebuild
 * runs SetupPlane, ComputeZones and DrawAreaLabels in that order: SetupPlane fixes the bounds and
 * texture size and creates fresh dictionaries, ComputeZones fills them with per-zone areas and
 * centers, and DrawAreaLabels reads them to place text. Only cells inside the outline count toward
 * areas or get color; the rest stay transparent.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using System.Linq;
using System.Threading.Tasks;
using System;
using Unity.Mathematics;

public class ZoneHeatmap : MonoBehaviour
{
    /// <summary>
    /// Each inner list holds one zone's vertices; its position in the outer list is the zone id
    /// used as the key in the dictionaries below.
    /// </summary>
    public List<List<Vector3>> ListWallsPilons;
    /// <summary>
    /// Outline whose XZ extent sizes the plane and whose inside decides which cells are counted and
    /// colored.
    /// </summary>
    public List<Vector3> ListPoint;
    public float PointYCoordinate;
    public GameObject visPlane;

    private MeshRenderer planeRenderer;
    private Material heatmapMaterial;
    private Texture2D heatmapTexture;
    private Bounds pointBounds;
    private Vector2Int textureSize;

    public int InnerLoopBatchCount = 64;
    /// <summary>
    /// Largest XZ distance at which a vertex can claim a cell; cells farther than this from every
    /// vertex get no zone.
    /// </summary>
    public float SiteExpandLimit = 10;
    /// <summary>
    /// Texture cells per world unit along each axis.
    /// </summary>
    public float ResolutionScale = 10f;
    public float TextOffsetY = 0.1f;
    public float TextFontSize = 4;

    /// <summary>
    /// Keyed by zone id; holds only zones with at least one counted cell.
    /// </summary>
    private Dictionary<int, float> zoneAreaById;
    private Dictionary<int, Vector3> zoneCenterById;

    public List<float> allZoneAreas;
    public List<float> AreasText;

    /// <summary>
    /// Per cell, the index of the nearest vertex in the flattened vertex list, or -1; stored row by
    /// row with x varying fastest.
    /// </summary>
    private int[] cellSiteIndices = Array.Empty<int>();
    private Color[] cellColors = Array.Empty<Color>();

    /// <summary>
    /// Reallocates only when the length differs, so a same-size call keeps old contents;
    /// ComputeZones overwrites every entry anyway.
    /// </summary>
    private static void EnsureArraySize<T>(ref T[] array, int size)
    {
        if (array.Length != size)
        {
            array = new T[size];
        }
    }

    private void ComputeZones()
    {
        var polygons = new List<Vector3>();
        var indexMap = new Dictionary<int, int>();

        int count = 0;
        foreach (var poly in ListWallsPilons)
        {
            foreach (var pt in poly)
            {
                polygons.Add(pt);
                // With polygons of 4 and 3 vertices, flattened indices 0 to 3 map to zone 0 and 4
                // to 6 map to zone 1.
                indexMap[polygons.Count - 1] = count;
            }
            count++;
        }

        EnsureArraySize(ref cellSiteIndices, textureSize.x * textureSize.y);
        EnsureArraySize(ref cellColors, textureSize.x * textureSize.y);
        zoneAreaById.Clear();
        zoneCenterById.Clear();
        allZoneAreas.Clear();

        var zoneAreas = new Dictionary<int, float>();
        var zoneCenters = new Dictionary<int, Vector3>();
        // World area of one cell; bounds of 20 by 10 at a size of 200 by 100 cells give 0.1 * 0.1
        // = 0.01.
        float cellArea = pointBounds.size.x / textureSize.x * (pointBounds.size.z / textureSize.y);

        // Each iteration writes only its own cellSiteIndices slot, while the shared area and
        // center dictionaries are updated under a single lock.
        Parallel.For(0, cellSiteIndices.Length, i =>
        {
            // Turns the flat index into fractions of the bounds: with width w, i = w + 3 is column
            // 3, row 1. The sample sits at the cell's min corner, so the max edge is never
            // reached.
            float2 uv = new float2(i % textureSize.x, i / textureSize.x);
            uv.x /= textureSize.x;
            uv.y /= textureSize.y;
            var wp = math.lerp(new float2(pointBounds.min.x, pointBounds.min.z), new float2(pointBounds.max.x, pointBounds.max.z), uv);

            // Starting at the limit with a strict < means a vertex exactly SiteExpandLimit away is
            // not taken; on equal distances the lower index wins.
            float mind = SiteExpandLimit;
            int minidx = -1;
            for (var ii = 0; ii < polygons.Count; ii++)
            {
                float dist = math.distance(new float2(polygons[ii].x, polygons[ii].z), wp);
                if (dist < mind)
                {
                    mind = dist;
                    minidx = ii;
                }
            }

            cellSiteIndices[i] = minidx;

            if (minidx != -1)
            {
                int zoneIndex = indexMap[minidx];
                Vector3 worldPos = new Vector3(wp.x, PointYCoordinate, wp.y);
                // Outline test in XZ; the float2's y holds the world z.
                if (IsPointInPolygon(ListPoint, wp))
                {
                    lock (zoneAreas)
                    {
                        if (!zoneAreas.ContainsKey(zoneIndex))
                        {
                            zoneAreas[zoneIndex] = 0f;
                            zoneCenters[zoneIndex] = Vector3.zero;
                        }
                        zoneAreas[zoneIndex] += cellArea;
                        // Positions are summed here and divided by the cell count after the loop.
                        zoneCenters[zoneIndex] += worldPos;
                    }
                }
            }
        });

        foreach (var pair in zoneAreas.Keys.ToList())
        {
            if (zoneAreas[pair] > 0)
            {
                // area / cellArea is the number of counted cells, so this turns the sum into a
                // mean position; 0.5 / 0.01 gives 50 cells.
                zoneCenters[pair] /= (zoneAreas[pair] / cellArea);
                // These areas are the min and max reference for every cell color below.
                allZoneAreas.Add(zoneAreas[pair]);
                zoneAreaById[pair] = zoneAreas[pair];
                zoneCenterById[pair] = zoneCenters[pair];
            }
        }

        // Runs after all areas are known, because each color depends on the min and max over every
        // zone.
        for (var i = 0; i < cellSiteIndices.Length; i++)
        {
            var index = cellSiteIndices[i];
            int zoneIndex = index != -1 ? indexMap[index] : -1;
            float2 xy = new float2(i % textureSize.x, i / textureSize.x);
            xy.x /= textureSize.x;
            xy.y /= textureSize.y;
            var p = math.lerp(new float2(pointBounds.min.x, pointBounds.min.z), new float2(pointBounds.max.x, pointBounds.max.z), xy);
            // A cell that has a site and lies inside the outline was counted in the first pass, so
            // its zone is present in zoneAreaById.
            var cellColor = index == -1 || !IsPointInPolygon(ListPoint, p)
                ? new Color(0, 0, 0, 0)
                : GetBlueToRedColor(zoneAreaById[zoneIndex], allZoneAreas);
            cellColors[i] = cellColor;
        }

        if (heatmapTexture == null || heatmapTexture.width != textureSize.x || heatmapTexture.height != textureSize.y)
        {
            heatmapTexture = new Texture2D(textureSize.x, textureSize.y, TextureFormat.ARGB32, false) { filterMode = FilterMode.Point };
            if (heatmapMaterial != null)
            {
                heatmapMaterial.mainTexture = heatmapTexture;
            }
        }

        // SetPixels fills from the bottom-left corner row by row, matching the cell index order;
        // Apply uploads the pixels to the GPU.
        heatmapTexture.SetPixels(cellColors);
        heatmapTexture.Apply();
    }

    /// <summary>
    /// Even-odd ray cast in the XZ plane, with point.y holding z. A horizontal edge fails the first
    /// test, so its zero divisor is never used. An empty list skips the loop and returns false.
    /// </summary>
    private bool IsPointInPolygon(List<Vector3> vertices, float2 point)
    {
        // Casting ray towards X+ direction to count edge crossings
        int vertexCount = vertices.Count;
        bool inPolygon = false;

        for (int i = 0, j = vertexCount - 1; i < vertexCount; j = i++)
        {
            float xi = vertices[i].x, zi = vertices[i].z;
            float xj = vertices[j].x, zj = vertices[j].z;

            bool isIntersecting = (zi > point.y) != (zj > point.y) &&
                                   (point.x < (xj - xi) * (point.y - zi) / (zj - zi) + xi);

            if (isIntersecting)
                inPolygon = !inPolygon;
        }

        return inPolygon;
    }

    /// <summary>
    /// Splits the min-to-max range of areas into 20 bands of 5% each, running from blue through
    /// green and yellow to red. With min 10 and max 30, the value 22 sits at 60% and falls in the
    /// [0.6, 0.65) band. The max value lands in the last band. If every area is equal, the range is
    /// 0 and only the last test passes, so the result is red. A value outside [min, max + 5%] keeps
    /// default(Color), which is transparent black.
    /// </summary>
    public Color GetBlueToRedColor(float value, List<float> areas)
    {
        Color color;
        color = default(Color);
        float max;
        float min;
        float range;
        max = areas.Max();
        min = areas.Min();
        range = max - min;
        if (value < range * 0.05 + min)
        {
            color = new Color(0, 0.050980393f, 1);
        }
        else if (min + range * 0.05 <= value && value < range * 0.1 + min)
        {
            color = new Color(0, 0.2509804f, 1);
        }
        else if (range * 0.1 + min <= value && value < range * 0.15 + min)
        {
            color = new Color(0, 0.46666667f, 1);
        }
        else if (range * 0.15 + min <= value && value < range * 0.2 + min)
        {
            color = new Color(0, 0.6666667f, 1);
        }
        else if (range * 0.2 + min <= value && value < range * 0.25 + min)
        {
            color = new Color(0, 0.88235295f, 1);
        }
        else if (range * 0.25 + min <= value && value < range * 0.3 + min)
        {
            color = new Color(0, 1, 0.91764706f);
        }
        else if (range * 0.3 + min <= value && value < range * 0.35 + min)
        {
            color = new Color(0, 1, 0.7019608f);
        }
        else if (range * 0.35 + min <= value && value < range * 0.4 + min)
        {
            color = new Color(0, 1, 0.5019608f);
        }
        else if (min + range * 0.4 <= value && value < range * 0.45 + min)
        {
            color = new Color(0, 1, 0.28235295f);
        }
        else if (min + range * 0.45 <= value && value < range * 0.5 + min)
        {
            color = new Color(0, 1, 0.08235294f);
        }
        else if (min + range * 0.5 <= value && value < range * 0.55 + min)
        {
            color = new Color(0.13333334f, 1, 0);
        }
        else if (range * 0.55 + min <= value && value < range * 0.6 + min)
        {
            color = new Color(0.33333334f, 1, 0);
        }
        else if (min + range * 0.6 <= value && value < range * 0.65 + min)
        {
            color = new Color(0.54901963f, 1, 0);
        }
        else if (min + range * 0.65 <= value && value < range * 0.7 + min)
        {
            color = new Color(0.7490196f, 1, 0);
        }
        else if (min + range * 0.7 <= value && value < range * 0.75 + min)
        {
            color = new Color(0.96862745f, 1, 0);
        }
        else if (min + range * 0.75 <= value && value < range * 0.8 + min)
        {
            color = new Color(1, 0.8352941f, 0);
        }
        else if (range * 0.8 + min <= value && value < range * 0.85 + min)
        {
            color = new Color(1, 0.6156863f, 0);
        }
        else if (min + range * 0.85 <= value && value < range * 0.9 + min)
        {
            color = new Color(1, 0.41568628f, 0);
        }
        else if (min + range * 0.9 <= value && value < range * 0.95 + min)
        {
            color = new Color(1, 0.2f, 0);
        }
        else if (range * 0.95 + min <= value && value <= range * 1.05 + min)
        {
            color = new Color(1, 0, 0);
        }
        return color;
    }

    private void DrawAreaLabels()
    {
        foreach (var pair in ListWallsPilons.Select((walls, index) => new Pair<List<Vector3>, int>(walls, index)))
        {
            // The key is the polygon's position, the same zone id that indexMap assigned in
            // ComputeZones.
            int key = pair.Second;

            // Gracefully skip if not found
            if (!zoneCenterById.ContainsKey(key))
            {
                Debug.LogWarning($"[OnFloatZonesDrawn] 跳过未初始化的区域 {key}");
                continue;
            }

            float area = zoneAreaById[key];
            AreasText.Add(area);
            Vector3 center = zoneCenterById[key];
            // The .00 format gives two decimals, so 12.5 prints as 12.50 and 0.5 as .50.
            string areaFormat = $"面积:\n{area:.00}m2";
            // Rotating 90 degrees about X lays the text flat and facing up, just above the plane
            // by TextOffsetY.
            GameObject floatTextObj = new GameObject($"AreaText_{area:.00}")
            {
                transform = {
                    position = center + new Vector3(0, TextOffsetY, 0),
                    rotation = Quaternion.Euler(90f, 0f, 0f)
                }
            };
            // Parenting to the plane means the next SetupPlane destroys these labels along with
            // it.
            floatTextObj.transform.SetParent(visPlane.transform);

            TextMeshPro tmp = floatTextObj.AddComponent<TextMeshPro>();
            tmp.text = areaFormat;
            tmp.fontSize = TextFontSize;
            tmp.alignment = TextAlignmentOptions.Center;
            tmp.color = Color.black;
            tmp.enableAutoSizing = false;
            tmp.rectTransform.sizeDelta = new Vector2(10, 10);
            tmp.sortingOrder = 1;
        }
    }

    /// <summary>
    /// Same steps as RefreshHeatmap. The order matters, because the later steps read the bounds,
    /// texture size and dictionaries that SetupPlane creates.
    /// </summary>
    public void RebuildHeatmap()
    {
        SetupPlane();
        ComputeZones();
        DrawAreaLabels();
    }

    public void RefreshHeatmap()
    {
        SetupPlane();
        ComputeZones();
        DrawAreaLabels();
    }

    /// <summary>
    /// Computes XZ bounds and texture size from ListPoint, replaces the plane, material and
    /// texture, and resets the per-zone collections.
    /// </summary>
    private void SetupPlane()
    {
        float minX = float.MaxValue;
        float maxX = float.MinValue;
        float minZ = float.MaxValue;
        float maxZ = float.MinValue;
        foreach (var p in ListPoint)
        {
            if (p.x < minX) minX = p.x;
            if (p.x > maxX) maxX = p.x;
            if (p.z < minZ) minZ = p.z;
            if (p.z > maxZ) maxZ = p.z;
        }

        Vector3 min = new Vector3(minX, PointYCoordinate, minZ);
        Vector3 max = new Vector3(maxX, PointYCoordinate, maxZ);
        pointBounds = new Bounds();
        pointBounds.SetMinMax(min, max);

        // A width of 20.03 at ResolutionScale 10 gives ceil(200.3) = 201 cells. The clamp keeps
        // each side between 1 and 8192.
        textureSize = new Vector2Int(Mathf.CeilToInt((maxX - minX) * ResolutionScale), Mathf.CeilToInt((maxZ - minZ) * ResolutionScale));
        const int maxTexSize = 8192;
        textureSize.x = Mathf.Clamp(textureSize.x, 1, maxTexSize);
        textureSize.y = Mathf.Clamp(textureSize.y, 1, maxTexSize);

        // A refresh replaces the previous plane (the labels are its children), material and texture.
        if (visPlane != null) Destroy(visPlane);
        if (heatmapMaterial != null) Destroy(heatmapMaterial);
        if (heatmapTexture != null) Destroy(heatmapTexture);
        // The new texture already has the clamped size, so the size check in ComputeZones finds it
        // matching.
        heatmapTexture = new Texture2D(textureSize.x, textureSize.y, TextureFormat.ARGB32, false) { filterMode = FilterMode.Point };
        heatmapMaterial = new Material(Shader.Find(AppText.LabelStrings.blx())) { mainTextureScale = new Vector2(-1f, -1f), mainTexture = heatmapTexture };

        visPlane = GameObject.CreatePrimitive(PrimitiveType.Plane);
        visPlane.name = AppText.LabelStrings.blr();

        planeRenderer = visPlane.GetComponent<MeshRenderer>();
        planeRenderer.transform.position = pointBounds.center;
        planeRenderer.transform.rotation = Quaternion.Euler(0, 0, 0);

        // The plane primitive is 10 units wide, so scaling by extents / 5 (size / 10) makes it
        // cover the bounds; a 20-unit span gives scale 2.
        var extents = new Vector3(pointBounds.extents.x, 1, pointBounds.extents.z) / 5;
        planeRenderer.transform.localScale = extents;
        planeRenderer.GetComponent<MeshRenderer>().sharedMaterial = heatmapMaterial;

        // Fresh collections are made on every rebuild. ComputeZones and DrawAreaLabels use them
        // without null checks, so this method must run first.
        zoneAreaById = new Dictionary<int, float>();
        zoneCenterById = new Dictionary<int, Vector3>();
        allZoneAreas = new List<float>();
        AreasText = new List<float>();
    }
}
