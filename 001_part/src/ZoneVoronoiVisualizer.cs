/*
 * Colours the area inside a ground polygon (ListPoint) by the size of its Voronoi zones and labels
 * each zone with that size. Sites come from ListWallsPilons, and each inner list is one category
 * identified by its outer index. The work runs in a fixed order: createTexture sets the XZ bounds,
 * the pixel resolution, a fresh plane, material and result containers. IterateNativeVoronoiSites
 * then runs a parallel job that assigns each pixel to its nearest site, sums pixel areas and
 * centroids per category inside the polygon, and paints the heat texture. CreateTowerLabels
 * finally reads those per-category results. Every public Refresh method runs that same sequence.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using System;
using Unity.Collections;
using Unity.Jobs;
using Unity.Mathematics;
using TMPro;

public class ZoneVoronoiVisualizer : MonoBehaviour
{
    /// <summary>
    /// Outer index is the category tag; inner lists hold the site positions, of which only x and z
    /// are used.
    /// </summary>
    public List<List<Vector3>> ListWallsPilons;

    /// <summary>
    /// Polygon outline in the XZ plane; it sets the bounds and clips both the area sums and the
    /// painted pixels.
    /// </summary>
    public List<Vector3> ListPoint;
    public float PointYCoordinate;
    /// <summary>
    /// Batch size passed to the parallel job schedule.
    /// </summary>
    public int InnerLoopBatchCount = 64;
    /// <summary>
    /// Sites farther than this world distance from a pixel are ignored, so a pixel with no site
    /// this close stays unassigned (-1).
    /// </summary>
    public float SiteExpandLimit = 10f;
    /// <summary>
    /// Pixels per world unit; a polygon 20.34 wide at scale 10 gets ceil(203.4) = 204 columns.
    /// </summary>
    public float ResolutionScale = 10.0f;
    public float TextOffsetY = 0.1f; // Výška textu nad rovinou.
    public float TextFontSize = 4f; // Veľkosť textu (zmeňte podľa potreby).

    public GameObject visPlane;
    MeshRenderer mesh;
    public Material material;
    Texture2D computeTexture;
    Bounds bounds;

    Vector2Int bufferResolution;
    /// <summary>
    /// Per pixel, the flattened site index of the nearest site, or -1.
    /// </summary>
    int[] voronoiMap = new int[0];
    Color[] reusablePixelBuffer = new Color[0];
    /// <summary>
    /// Category tag to summed area, holding only categories with area inside the polygon.
    /// </summary>
    Dictionary<int, float> coategoryAreas;
    /// <summary>
    /// Category tag to the mean world position of that category's pixels inside the polygon.
    /// </summary>
    Dictionary<int, Vector3> towerCategoryLocation;
    public List<float> allZoneAreas;// Uloží sa tu plocha každej zóny.
    public List<float> AreasText;// Uloží sa tu plocha každej zóny.

    public Shader SCMshader;

    void createTexture()
    {
        VoronoiGlobalBounds();    // Vypočíta bounds na základe vrcholov.
        TempResize();             // Pripraví bufferResolution podľa rozloženia a rozlíšenia.
        CreateVisualizationPlane();  // Vytvorí objekt plane so správnym shaderom atď.
    }

    /// <summary>
    /// The whole pipeline depends on createTexture having run first, since it sets bounds and
    /// bufferResolution and allocates the dictionaries and lists cleared below.
    /// </summary>
    void IterateNativeVoronoiSites()
    {
        List<Vector3> NodeUnityPoints = new List<Vector3>();
        Dictionary<int, int> pointIndexTagMapper = new Dictionary<int, int>();

        // Sites are flattened into one list, and each flattened index is mapped to its outer list
        // index. For [[a,b],[c]], indices 0 and 1 get tag 0 and index 2 gets tag 1. Empty inner
        // lists still advance the tag, so tags always equal outer indices, which CreateTowerLabels
        // relies on.
        int currentTag = 0;
        foreach (var omniBlenderWalledCategory in this.ListWallsPilons)
        {
            foreach (var point in omniBlenderWalledCategory)
            {
                NodeUnityPoints.Add(point);
                pointIndexTagMapper[NodeUnityPoints.Count - 1] = currentTag;
            }
            currentTag++;
        }

        // Reallocated only when the pixel count changes; the old contents are irrelevant because
        // the job output is copied over them.
        DeepResizeArray(ref voronoiMap, bufferResolution.x * bufferResolution.y);

        // Sites are projected to (x, z). TempJob arrays must be disposed after the job completes,
        // which happens at the end of this method.
        var sites = new NativeArray<float2>(NodeUnityPoints.Count, Allocator.TempJob, NativeArrayOptions.UninitializedMemory);
        for (int i = 0; i < NodeUnityPoints.Count; i++)
        {
            sites[i] = new float2(NodeUnityPoints[i].x, NodeUnityPoints[i].z);
        }

        // Cleared memory is overwritten for every pixel by the job, whose Execute writes each
        // index.
        var renderedVoronoi = new NativeArray<int>(voronoiMap.Length, Allocator.TempJob, NativeArrayOptions.ClearMemory);

        var job = new RenderVoronoi
        {
            // Inputs
            resolution = new int2(bufferResolution.x, bufferResolution.y),
            cellsMinWs = new float2(bounds.min.x, bounds.min.z),
            cellsMaxWs = new float2(bounds.max.x, bounds.max.z),
            sites = sites,
            ExpandLimit = SiteExpandLimit,
            // Outputs
            VoronoiMap = renderedVoronoi
        };

        // Schedule IJobParallelFor with one loop per pixel in the output image.
        var handle = job.Schedule(voronoiMap.Length, InnerLoopBatchCount);

        // Wait for job to complete.
        handle.Complete();

        // Mapping the obtained indexes of Voronoi + Convert Voronoi space to World space.
        renderedVoronoi.CopyTo(voronoiMap);
        // Pixel i is later written for every i, so stale colours never survive a reuse.
        DeepResizeArray(ref reusablePixelBuffer, voronoiMap.Length);

        coategoryAreas.Clear();
        towerCategoryLocation.Clear();
        allZoneAreas.Clear();

        var indexSummary = new Dictionary<int, float>();
        var indexCenterWorld = new Dictionary<int, Vector3>();
        // World area of one pixel; bounds 20 by 10 at 200 by 100 pixels gives 0.1 * 0.1 = 0.01.
        float oneArea = bounds.size.x / bufferResolution.x * (bounds.size.z / bufferResolution.y);

        for (int i = 0; i < voronoiMap.Length; i++)
        {
            var nodeIndex = voronoiMap[i];
            // Pixels with no site within SiteExpandLimit add nothing to any category.
            if (nodeIndex != -1)
            {
                var categoryTag = pointIndexTagMapper[nodeIndex];

                // Pixel i is column i % width and row i / width, normalised and lerped across the
                // bounds. With width 200, i = 450 gives (50, 2), normalised to (0.25, 0.02) of the
                // way from min to max.
                float2 coord = new float2(i % bufferResolution.x, i / bufferResolution.x);
                coord.x /= bufferResolution.x;
                coord.y /= bufferResolution.y;
                coord = math.lerp(new float2(bounds.min.x, bounds.min.z), new float2(bounds.max.x, bounds.max.z), coord);
                Vector3 worldPos = new Vector3(coord.x, PointYCoordinate, coord.y);

                // The coordinate's y component holds the world z, as the polygon test expects.
                if (IsPointInsidePolygonForZones(ListPoint, coord))
                {
                    if (!indexSummary.ContainsKey(categoryTag))
                    {
                        indexSummary[categoryTag] = 0f;
                        indexCenterWorld[categoryTag] = Vector3.zero;
                    }

                    // The position sum is divided later by the pixel count to give the centroid.
                    indexSummary[categoryTag] += oneArea;
                    indexCenterWorld[categoryTag] += worldPos;
                }
            }
        }

        // validate + centroid
        foreach (var idx in indexCenterWorld.Keys.ToList())
        {
            // Categories with no pixels inside the polygon never got an entry, so only categories
            // with area reach the results and the labels.
            if (indexSummary[idx] > 0)
            {
                // Area divided by oneArea recovers the pixel count; area 0.5 at 0.01 per pixel
                // means 50 pixels, so the summed positions are divided by 50.
                indexCenterWorld[idx] /= (indexSummary[idx] / oneArea);
                allZoneAreas.Add(indexSummary[idx]);
                // Uloží sa informácia o ploche.
                coategoryAreas[idx] = indexSummary[idx];
                towerCategoryLocation[idx] = indexCenterWorld[idx];
            }
        }

        //Finally finishing in buffer.
        for (int i = 0; i < voronoiMap.Length; i++)
        {
            int index = voronoiMap[i];
            // Maps the pixel's site back to its category; -1 means unassigned.
            int tag = (index != -1) ? pointIndexTagMapper[index] : -1;
            Color result;

            float2 coord = new float2(i % bufferResolution.x, i / bufferResolution.x);
            coord.x /= bufferResolution.x;
            coord.y /= bufferResolution.y;
            coord = math.lerp(new float2(bounds.min.x, bounds.min.z), new float2(bounds.max.x, bounds.max.z), coord);

            // This uses the same coordinate and polygon test as the summing pass, so any pixel
            // reaching the else branch has its tag in coategoryAreas. That also means allZoneAreas
            // is non-empty there.
            if (index == -1 || IsPointInsidePolygonForZones(ListPoint, coord) == false)
            {
                // Prekrytie farbí.
                result = new Color(0, 0, 0, 0);
            }
            else
            {
                // The zone's total area, not the pixel position, decides the colour, so a whole
                // zone is painted one colour.
                result = MapAreaToHeatColor(coategoryAreas[tag], allZoneAreas);
            }

            reusablePixelBuffer[i] = result;
        }

        // TempResize already made a texture of this size, so this branch only runs if that step
        // was skipped or changed.
        if (computeTexture == null ||
            computeTexture.width != bufferResolution.x ||
            computeTexture.height != bufferResolution.y)
        {
            this.computeTexture = new Texture2D(bufferResolution.x, bufferResolution.y, TextureFormat.ARGB32, false)
            {
                filterMode = FilterMode.Point
            };

            if (material != null)
                material.mainTexture = computeTexture;
        }

        // SetPixels reads rows from the bottom, matching row = i / width in the loops above.
        computeTexture.SetPixels(reusablePixelBuffer);
        computeTexture.Apply();

        // Both native arrays were allocated with TempJob in this method and are released here once
        // the data is copied out.
        renderedVoronoi.Dispose();
        sites.Dispose();

        AreasText.Clear();
    }

    /// <summary>
    /// Splits [min, max] of all zone areas into twenty 5% bands, each with a fixed colour from dark
    /// blue to red. With min 2 and max 12, the range is 10, so an area of 4.7 falls between 4.5 and
    /// 5.0 and is teal, while 12 lands in the last band and is red. If every zone has the same area
    /// the range is 0, and every value matches only the final band, giving red.
    /// </summary>
    public Color MapAreaToHeatColor(float value, List<float> allZoneAreas)
    {
        Color result = new Color();

        // Max and Min throw on an empty list; the caller only reaches this after at least one area
        // was added.
        float max = allZoneAreas.Max();
        float min = allZoneAreas.Min();
        float range = max - min;

        // Dark Blue (Low Values)
        if (value < min + range * 0.05)
        {
            result = new Color(0f / 255f, 13f / 255f, 255f / 255f);
        }
        // Blue
        else if (value >= min + range * 0.05 && value < min + range * 0.1)
        {
            result = new Color(0f / 255f, 64f / 255f, 255f / 255f);
        }
        // Sky Blue
        else if (value >= min + range * 0.1 && value < min + range * 0.15)
        {
            result = new Color(0f / 255f, 119f / 255f, 255f / 255f);
        }
        // Cyan-Blue
        else if (value >= min + range * 0.15 && value < min + range * 0.2)
        {
            result = new Color(0f / 255f, 170f / 255f, 255f / 255f);
        }
        // Cyan
        else if (value >= min + range * 0.2 && value < min + range * 0.25)
        {
            result = new Color(0f / 255f, 225f / 255f, 255f / 255f);
        }
        // Teal (Green-Blue)
        else if (value >= min + range * 0.25 && value < min + range * 0.3)
        {
            result = new Color(0f / 255f, 255f / 255f, 234f / 255f);
        }
        // Greenish-Cyan
        else if (value >= min + range * 0.3 && value < min + range * 0.35)
        {
            result = new Color(0f / 255f, 255f / 255f, 179f / 255f);
        }
        // Green
        else if (value >= min + range * 0.35 && value < min + range * 0.4)
        {
            result = new Color(0f / 255f, 255f / 255f, 128f / 255f);
        }
        // Yellow-Green
        else if (value >= min + range * 0.4 && value < min + range * 0.45)
        {
            result = new Color(0f / 255f, 255f / 255f, 72f / 255f);
        }
        // Light Green
        else if (value >= min + range * 0.45 && value < min + range * 0.5)
        {
            result = new Color(0f / 255f, 255f / 255f, 21f / 255f);
        }
        // Soft Green-Yellow
        else if (value >= min + range * 0.5 && value < min + range * 0.55)
        {
            result = new Color(34f / 255f, 255f / 255f, 0f / 255f);
        }
        // Bright Yellow-Green
        else if (value >= min + range * 0.55 && value < min + range * 0.6)
        {
            result = new Color(85f / 255f, 255f / 255f, 0f / 255f);
        }
        // Lime (More Yellow)
        else if (value >= min + range * 0.6 && value < min + range * 0.65)
        {
            result = new Color(140f / 255f, 255f / 255f, 0f / 255f);
        }
        // Bright Yellow
        else if (value >= min + range * 0.65 && value < min + range * 0.7)
        {
            result = new Color(191f / 255f, 255f / 255f, 0f / 255f);
        }
        // Yellow-Orange
        else if (value >= min + range * 0.7 && value < min + range * 0.75)
        {
            result = new Color(247f / 255f, 255f / 255f, 0f / 255f);
        }
        // Golden Yellow
        else if (value >= min + range * 0.75 && value < min + range * 0.8)
        {
            result = new Color(255f / 255f, 213f / 255f, 0f / 255f);
        }
        // Orange
        else if (value >= min + range * 0.8 && value < min + range * 0.85)
        {
            result = new Color(255f / 255f, 157f / 255f, 0f / 255f);
        }
        // Deep Orange
        else if (value >= min + range * 0.85 && value < min + range * 0.9)
        {
            result = new Color(255f / 255f, 106f / 255f, 0f / 255f);
        }
        // Reddish-Orange
        else if (value >= min + range * 0.9 && value < min + range * 0.95)
        {
            result = new Color(255f / 255f, 51f / 255f, 0f / 255f);
        }
        // Red (High Values)
        else if (value >= min + range * 0.95 && value <= min + range * 1.05)
        {
            result = new Color(255f / 255f, 0f / 255f, 0f / 255f);
        }
        // A value outside [min, min + 1.05*range] matches no band and is returned as the default
        // Color, which is transparent black.
        return result;
    }

    /// <summary>
    /// Even-odd ray cast toward +x in the XZ plane: each edge the ray crosses flips the result. An
    /// empty polygon returns false.
    /// </summary>
    bool IsPointInsidePolygonForZones(List<Vector3> polygon, float2 point)
    {
        int numPoints = polygon.Count;
        bool inside = false;
        for (int i = 0, j = numPoints - 1; i < numPoints; j = i++)
        {
            float xi = polygon[i].x, zi = polygon[i].z;
            float xj = polygon[j].x, zj = polygon[j].z;

            // The division runs only when the edge straddles the point's z, so zi and zj differ
            // and the divisor is never zero.
            bool intersect = ((zi > point.y) != (zj > point.y)) &&
                              (point.x < (xj - xi) * (point.y - zi) / (zj - zi) + xi);
            if (intersect)
                inside = !inside;
        }
        return inside;
    }

    public void RefreshAll()
    {
        createTexture();
        IterateNativeVoronoiSites();
        CreateTowerLabels();
    }

    public void RefreshLayout()
    {
        createTexture();
        IterateNativeVoronoiSites();
        CreateTowerLabels();
    }

    public void RefreshCells()
    {
        createTexture();
        IterateNativeVoronoiSites();
        CreateTowerLabels();
    }

    public void RefreshGrid()
    {
        createTexture();
        IterateNativeVoronoiSites();
        CreateTowerLabels();
    }

    public void RefreshZones()
    {
        createTexture();
        IterateNativeVoronoiSites();
        CreateTowerLabels();
    }

    /// <summary>
    /// Running min and max of the polygon's x and z; the sentinels are reset on each call before
    /// scanning.
    /// </summary>
    Vector3 minMinVerticesPositions = new Vector3(float.MaxValue, 0, float.MaxValue);
    Vector3 maxMaxVerticesPositions = new Vector3(float.MinValue, 0, float.MinValue);

    void VoronoiGlobalBounds()
    {
        minMinVerticesPositions = new Vector3(float.MaxValue, 0, float.MaxValue);
        maxMaxVerticesPositions = new Vector3(float.MinValue, 0, float.MinValue);

        foreach (Vector3 vertixes in this.ListPoint)
        {
            // X
            if (vertixes.x < minMinVerticesPositions.x)
            {
                minMinVerticesPositions.x = vertixes.x;
            }
            if (vertixes.x > maxMaxVerticesPositions.x)
            {
                maxMaxVerticesPositions.x = vertixes.x;
            }
            // Z
            if (vertixes.z < minMinVerticesPositions.z)
            {
                minMinVerticesPositions.z = vertixes.z;
            }
            if (vertixes.z > maxMaxVerticesPositions.z)
            {
                maxMaxVerticesPositions.z = vertixes.z;
            }
        }

        // Nastavenie boundsu s korektným Y
        minMinVerticesPositions = new Vector3(minMinVerticesPositions.x, PointYCoordinate, minMinVerticesPositions.z);
        maxMaxVerticesPositions = new Vector3(maxMaxVerticesPositions.x, PointYCoordinate, maxMaxVerticesPositions.z);
        bounds = new Bounds();
        bounds.SetMinMax(minMinVerticesPositions, maxMaxVerticesPositions);
    }

    /// <summary>
    /// The texture created here is the one PrepareShaderMaterial binds when createTexture calls
    /// CreateVisualizationPlane next, so this must run first.
    /// </summary>
    void TempResize()
    {
        bufferResolution = new Vector2Int(
            Mathf.CeilToInt((maxMaxVerticesPositions.x - minMinVerticesPositions.x) * ResolutionScale),
            Mathf.CeilToInt((maxMaxVerticesPositions.z - minMinVerticesPositions.z) * ResolutionScale)
        );

        // Clamping keeps the texture between 1 and 8192 pixels per side, even for a flat or huge
        // polygon.
        bufferResolution.x = Mathf.Clamp(bufferResolution.x, 1, 8192);
        bufferResolution.y = Mathf.Clamp(bufferResolution.y, 1, 8192);

        // A refresh replaces the previous texture.
        if (this.computeTexture != null) Destroy(this.computeTexture);
        this.computeTexture = new Texture2D(bufferResolution.x, bufferResolution.y, TextureFormat.ARGB32, false);
        this.computeTexture.filterMode = FilterMode.Point;
    }

    /// <summary>
    /// Negative texture scale mirrors the texture coordinates on both axes; it is applied together
    /// with the plane's 180° Y rotation.
    /// </summary>
    void PrepareShaderMaterial()
    {
        this.material = new Material(SCMshader)
        {
            mainTextureScale = new Vector2(-1, -1),
            mainTexture = this.computeTexture
        };
    }

    /// <summary>
    /// Besides rebuilding the plane, this allocates fresh result dictionaries and lists, which
    /// IterateNativeVoronoiSites clears and fills afterwards.
    /// </summary>
    void CreateVisualizationPlane()
    {
        // A refresh replaces the previous plane (the labels are its children) and its material.
        if (visPlane != null) { Destroy(visPlane); Destroy(material); }
        visPlane = GameObject.CreatePrimitive(PrimitiveType.Plane);
        visPlane.name = "Voronoi_VisPlane";
        mesh = visPlane.GetComponent<MeshRenderer>();
        mesh.transform.position = bounds.center;
        mesh.transform.rotation = Quaternion.Euler(0, 180, 0);
        // Unity's built-in plane is 10 units across, so scaling by extents / 5 (size / 10) makes
        // it cover the bounds exactly.
        Vector3 planeSize = new Vector3(bounds.extents.x, 1f, bounds.extents.z) / 5f;
        mesh.transform.localScale = planeSize;
        PrepareShaderMaterial();
        mesh.GetComponent<MeshRenderer>().sharedMaterial = material;

        coategoryAreas = new Dictionary<int, float>();
        towerCategoryLocation = new Dictionary<int, Vector3>();
        allZoneAreas = new List<float>();
        AreasText = new List<float>();
    }

    /// <summary>
    /// Categories are enumerated by outer index so each tag matches the one recorded during area
    /// summing.
    /// </summary>
    void CreateTowerLabels()
    {
        foreach (var pair in this.ListWallsPilons.Select((zone, tag) => new { zone, tag }))
        {
            int tag = pair.tag;

            // A category with no pixel inside the polygon has no centroid and gets no label or
            // AreasText entry.
            if (!towerCategoryLocation.ContainsKey(tag))
            {
                Debug.LogWarning($"[Skipped] No centroid recorded for tag {tag}");
                continue;
            }

            float area = coategoryAreas[tag];
            // AreasText gets the areas in tag order, one per labelled category.
            AreasText.Add(area);

            Vector3 centroid = towerCategoryLocation[tag];
            string titleText = $"{area:N2}";

            //Tags
            string tagName = $"{area:N2}";

            GameObject towerObj = new GameObject(tagName);
            towerObj.transform.position = centroid + new Vector3(0, TextOffsetY, 0);
            // A 90° X rotation lays the text flat on the plane, facing up.
            towerObj.transform.rotation = Quaternion.Euler(90, 0, 0);
            // Labels are parented to the plane, so they go with it when a refresh replaces it.
            towerObj.transform.SetParent(visPlane.transform);

            // Add TextMesh and configure
            TextMeshPro tm = towerObj.AddComponent<TextMeshPro>();
            tm.text = titleText;
            tm.fontSize = TextFontSize;
            tm.alignment = TextAlignmentOptions.Center;
            tm.color = Color.black;
            tm.enableAutoSizing = false;
            tm.rectTransform.sizeDelta = new Vector2(10f, 10f);
            tm.sortingOrder = 1;
        }
    }

    /// <summary>
    /// Replaces the array with an empty one of the new size only when the length differs; existing
    /// contents are not copied.
    /// </summary>
    static void DeepResizeArray<T>(ref T[] array, int newSize)
    {
        if (array.Length != newSize)
        {
            array = new T[newSize];
        }
    }

    /// <summary>
    /// Runs once per pixel: it converts the pixel to a world XZ point the same way the main thread
    /// does and writes the index of the nearest site, or -1.
    /// </summary>
    struct RenderVoronoi : IJobParallelFor
    {
        [ReadOnly]
        public int2 resolution;
        [ReadOnly]
        public float2 cellsMinWs;
        [ReadOnly]
        public float2 cellsMaxWs;
        [ReadOnly]
        public NativeArray<float2> sites;
        [ReadOnly]
        public float ExpandLimit;

        [WriteOnly]
        public NativeArray<int> VoronoiMap;

        public void Execute(int pixelIndex)
        {
            float2 coord;
            coord.x = pixelIndex % resolution.x;
            coord.y = pixelIndex / resolution.x;
            coord.x /= resolution.x; // normalization
            coord.y /= resolution.y; // normalization

            // Convert normalized coords to world-space. (frame box size)
            coord = math.lerp(cellsMinWs, cellsMaxWs, coord);

            float nd = ExpandLimit;
            int ns = -1;

            // Brute-force search over all sites; with no sites every pixel stays -1.
            for (int pi = 0; pi < sites.Length; pi++)
            {
                float d = math.distance(sites[pi], coord);

                // The strict comparison keeps the lower index on ties, and any site at or beyond
                // ExpandLimit never wins.
                if (d < nd)
                {
                    nd = d;
                    ns = pi;
                }
            }

            VoronoiMap[pixelIndex] = ns;
        }
    }
}
