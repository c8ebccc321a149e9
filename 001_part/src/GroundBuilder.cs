/*
 * Builds a voxel-like ground mesh around the scene's floor slabs; a UI dropdown starts the build
 * and Update times it. Active objects whose names start with a prefix are measured as world-space
 * boxes. These are chained into building clusters by XZ centre distance, and clusters that are too
 * small are dropped. The surviving clusters are kept in localBuildings, which every later step
 * reads. If only one cluster remains, it gets a flat foundation quad; otherwise a compute shader
 * fills a grid of cell heights and building weights, and the CPU turns each cell into a stacked
 * column of boxes, split into mesh chunks under one parent object. RunCreateGround only sets a
 * flag, so the build happens on the next Update.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using TMPro;

public class GroundBuilder : MonoBehaviour
{
    public Material groundMaterial;
    public ComputeShader groundComputeShader;
    public bool rebuildGround = false;
    private GameObject groundObj;
    /// <summary>
    /// Limit for a per-chunk counter that grows by 36 for each column segment; when a cell would
    /// push the counter past it, a new mesh chunk is started before that cell is written.
    /// </summary>
    private const int MaxChunkVertices = 100000000;
    public string floorSlabPrefix = "ModelFloor_";
    /// <summary>
    /// Edge length of one grid cell in world units; it sets the grid resolution and the target
    /// segment height, and RunCreateGround overwrites it.
    /// </summary>
    public float cellSize = 0.5f;
    public float boundingBoxExtraMargin = 2f;
    /// <summary>
    /// Lower bound on how many boxes are stacked in each cell column, however short the column is.
    /// </summary>
    public int minSegmentsY = 8;
    public Color outerColor = Color.gray;
    /// <summary>
    /// Relative jitter applied to outerColor per cell: 0.1 scales the colour by a random factor
    /// between 0.9 and 1.1.
    /// </summary>
    public float outsideColorVariation = 0.1f;
    public int smoothIterations = 5;
    public float smoothFactor = 0.5f;
    /// <summary>
    /// World-space axis-aligned box of one slab, together with the object it was measured from.
    /// </summary>
    private class BuildingBox
    {
        public GameObject SourceObject;
        public float MinX, MaxX;
        public float MinY, MaxY;
        public float MinZ, MaxZ;
    }
    /// <summary>
    /// A group of slabs treated as one building, holding the union of their boxes, a random colour
    /// and an Id counted from 1.
    /// </summary>
    private class BuildingCluster
    {
        public int Id;
        public float MinX, MaxX;
        public float MinY, MaxY;
        public float MinZ, MaxZ;
        public Color Color;
        public List<BuildingBox> Boxes = new List<BuildingBox>();
    }
    /// <summary>
    /// Per-building record uploaded to the compute shader; its nine 4-byte fields give the 36-byte
    /// stride passed when the buffer is created, so changing the fields means changing that number
    /// too.
    /// </summary>
    private struct BuildingGPU
    {
        public float minX;
        public float maxX;
        public float minZ;
        public float maxZ;
        public float minY;
        public int id;
        public float colorR;
        public float colorG;
        public float colorB;
    }
    /// <summary>
    /// Per-cell result read back from the GPU; its three 4-byte fields match the 12-byte stride of
    /// both cell buffers.
    /// </summary>
    private struct CellData
    {
        public float finalY;
        public int buildingID;
        public float buildingBlend;
    }
    /// <summary>
    /// Two slabs join the same cluster when the centres of their boxes in XZ are closer than this
    /// distance.
    /// </summary>
    public float buildingXZThreshold = 5.0f;
    public float blendMargin = 1f;
    public float minBBoxSize = 0.01f;
    /// <summary>
    /// Clusters from the last build; the foundation, grid and colour steps all read this list, so
    /// it must be grouped and filtered before them.
    /// </summary>
    private List<BuildingCluster> localBuildings = new List<BuildingCluster>();
    void Update()
    {
        // The flag is cleared before the build starts, so a build that throws is not retried every
        // frame.
        if (rebuildGround)
        {
            System.DateTime d = System.DateTime.UtcNow;
            rebuildGround = false;
            BuildBuildingSharpGround();
            // Elapsed time is truncated to whole seconds, so a build under one second shows 0.
            int secondsCount = (int)(System.DateTime.UtcNow - d).TotalSeconds;
            // Inserts a comma before each group of three digits counted from the right, e.g.
            // 1234567 becomes 1,234,567.
            string c = System.Text.RegularExpressions.Regex.Replace(secondsCount.ToString(), @"(\d)(?=(\d\d\d)+(?!\d))", @"$1,");
            timer.text = c + " s";
        }
    }
    public void RunCreateGround()
    {
        // The selected option text is read as thousandths of a world unit, e.g. "500" gives a cell
        // size of 0.5; text float.Parse cannot read throws before the flag is set.
        float size = float.Parse(FEMsize.options[FEMsize.value].text.Trim()) / 1000f;
        cellSize = size;
        rebuildGround = true;
    }
    private List<GameObject> FindAllFloorSlabs()
    {
        List<GameObject> slabs = new List<GameObject>();
        // Only active objects are returned; sorting by instance ID fixes the order slabs are
        // visited in, which decides cluster numbering.
        GameObject[] allObjects = FindObjectsByType<GameObject>(FindObjectsInactive.Exclude, FindObjectsSortMode.InstanceID);
        foreach (GameObject go in allObjects)
        {
            // StartsWith with a single string argument compares using the current culture.
            if (go.name.StartsWith(floorSlabPrefix))
                slabs.Add(go);
        }
        return slabs;
    }
    /// <summary>
    /// Objects without a MeshFilter, a mesh or any vertices get a zero-size box at the origin; its
    /// XZ centre at (0,0) can still link it into clusters near the origin.
    /// </summary>
    private BuildingBox ComputeSlabBoundingBox(GameObject go)
    {
        BuildingBox info = new BuildingBox();
        info.SourceObject = go;
        MeshFilter mf = go.GetComponent<MeshFilter>();
        if (mf == null || mf.sharedMesh == null || mf.sharedMesh.vertexCount == 0)
        {
            info.MinX = info.MaxX = 0;
            info.MinY = info.MaxY = 0;
            info.MinZ = info.MaxZ = 0;
            return info;
        }
        // The bounds come from the mesh vertices placed in the world by the object's transform.
        Vector3[] verts = mf.sharedMesh.vertices.Select(go.transform.TransformPoint).ToArray();
        // Starting from the extreme float values lets the first vertex set every bound; the early
        // return above guarantees at least one vertex.
        float minX = float.MaxValue, maxX = float.MinValue;
        float minY = float.MaxValue, maxY = float.MinValue;
        float minZ = float.MaxValue, maxZ = float.MinValue;
        foreach (Vector3 v in verts)
        {
            if (v.x < minX) minX = v.x;
            if (v.x > maxX) maxX = v.x;
            if (v.y < minY) minY = v.y;
            if (v.y > maxY) maxY = v.y;
            if (v.z < minZ) minZ = v.z;
            if (v.z > maxZ) maxZ = v.z;
        }
        info.MinX = minX;
        info.MaxX = maxX;
        info.MinY = minY;
        info.MaxY = maxY;
        info.MinZ = minZ;
        info.MaxZ = maxZ;
        return info;
    }
    /// <summary>
    /// Finds connected groups with a depth-first flood fill: a slab links to any unvisited slab
    /// whose XZ centre lies within buildingXZThreshold, and these links chain. With a threshold of
    /// 5 and centres at x = 0, 4 and 8, all three form one cluster even though the outer two are 8
    /// apart. Each popped slab is compared with every unvisited slab, so cost grows with the square
    /// of the slab count.
    /// </summary>
    private List<BuildingCluster> GroupSlabsIntoBuildings(List<BuildingBox> slabInfos)
    {
        List<BuildingCluster> buildings = new List<BuildingCluster>();
        bool[] visited = new bool[slabInfos.Count];
        int buildingID = 1;
        for (int i = 0; i < slabInfos.Count; i++)
        {
            if (visited[i])
                continue;
            BuildingCluster newBuilding = new BuildingCluster();
            newBuilding.Id = buildingID++;
            // The colour comes from Unity's shared random state, so it changes on every rebuild.
            newBuilding.Color = new Color(Random.value, Random.value, Random.value);
            float globalMinX = float.MaxValue;
            float globalMaxX = float.MinValue;
            float globalMinY = float.MaxValue;
            float globalMaxY = float.MinValue;
            float globalMinZ = float.MaxValue;
            float globalMaxZ = float.MinValue;
            Stack<int> stack = new Stack<int>();
            stack.Push(i);
            // Marking a slab when it is pushed, not when it is popped, keeps it from entering the
            // stack twice.
            visited[i] = true;
            while (stack.Count > 0)
            {
                int idx = stack.Pop();
                BuildingBox slab = slabInfos[idx];
                newBuilding.Boxes.Add(slab);
                if (slab.MinX < globalMinX) globalMinX = slab.MinX;
                if (slab.MaxX > globalMaxX) globalMaxX = slab.MaxX;
                if (slab.MinY < globalMinY) globalMinY = slab.MinY;
                if (slab.MaxY > globalMaxY) globalMaxY = slab.MaxY;
                if (slab.MinZ < globalMinZ) globalMinZ = slab.MinZ;
                if (slab.MaxZ > globalMaxZ) globalMaxZ = slab.MaxZ;
                for (int j = 0; j < slabInfos.Count; j++)
                {
                    if (visited[j])
                        continue;
                    BuildingBox other = slabInfos[j];
                    Vector2 center1 = new Vector2((slab.MinX + slab.MaxX) * 0.5f, (slab.MinZ + slab.MaxZ) * 0.5f);
                    Vector2 center2 = new Vector2((other.MinX + other.MaxX) * 0.5f, (other.MinZ + other.MaxZ) * 0.5f);
                    // Y plays no part in linking, so stacked floors at the same XZ position fall
                    // into one cluster.
                    if (Vector2.Distance(center1, center2) < buildingXZThreshold)
                    {
                        visited[j] = true;
                        stack.Push(j);
                    }
                }
            }
            newBuilding.MinX = globalMinX;
            newBuilding.MaxX = globalMaxX;
            newBuilding.MinY = globalMinY;
            newBuilding.MaxY = globalMaxY;
            newBuilding.MinZ = globalMinZ;
            newBuilding.MaxZ = globalMaxZ;
            buildings.Add(newBuilding);
        }
        return buildings;
    }
    /// <summary>
    /// Keeps a cluster unless both its X and Z extents are below minBBoxSize or its box volume is
    /// at most 1e-6. A cluster of one flat slab with equal MinY and MaxY has zero volume and is
    /// dropped, while several flat slabs at different heights survive.
    /// </summary>
    private void FilterSmallBuildings()
    {
        List<BuildingCluster> filteredBuildings = new List<BuildingCluster>();
        foreach (BuildingCluster b in localBuildings)
        {
            float bw = b.MaxX - b.MinX;
            float bl = b.MaxZ - b.MinZ;
            float bh = b.MaxY - b.MinY;
            float bboxVolume = Mathf.Abs(bw * bl * bh);
            if (!(Mathf.Abs(bw) < minBBoxSize && Mathf.Abs(bl) < minBBoxSize) && bboxVolume > 1E-06)
            {
                filteredBuildings.Add(b);
            }
            else
            {
                Debug.Log(string.Format("filterSmallBuildings: Building {0} skipped: Insufficient XZ extent or zero volume BBox (width={1}, length={2})", b.Id, bw, bl));
            }
        }
        localBuildings = filteredBuildings;
    }
    /// <summary>
    /// Union of all cluster boxes; with an empty list it returns a zero-size box at the origin,
    /// which the caller avoids by returning earlier.
    /// </summary>
    private Bounds ComputeLocalSimBoundingBox()
    {
        bool initialized = false;
        Bounds totalBounds = new Bounds();
        foreach (BuildingCluster b in localBuildings)
        {
            Vector3 bMin = new Vector3(b.MinX, b.MinY, b.MinZ);
            Vector3 bMax = new Vector3(b.MaxX, b.MaxY, b.MaxZ);
            if (!initialized)
            {
                // Seeding from the first cluster's corner instead of a default Bounds keeps the
                // origin out of the union.
                totalBounds = new Bounds(bMin, Vector3.zero);
                totalBounds.Encapsulate(bMax);
                initialized = true;
            }
            else
            {
                totalBounds.Encapsulate(bMin);
                totalBounds.Encapsulate(bMax);
            }
        }
        return totalBounds;
    }
    public float foundationDepth = 10f;
    /// <summary>
    /// Runs only when exactly one cluster remains, and builds a flat quad foundationDepth below the
    /// cluster's lowest point, 1 unit wider on each side. For example, a 10 by 6 cluster with MinY
    /// 0 gets a 12 by 8 quad at y = -10 with the default depth.
    /// </summary>
    private bool CreateFoundationIfSingleBuilding()
    {
        if (localBuildings.Count != 1)
            return false;
        BuildingCluster bld = localBuildings[0];
        float foundationOffsetY = bld.MinY - foundationDepth;
        float foundationLengthX = (bld.MaxX - bld.MinX) + 2f;
        float foundationLengthZ = (bld.MaxZ - bld.MinZ) + 2f;
        if (foundationLengthX < 1f)  foundationLengthX = 20f;
        if (foundationLengthZ < 1f)  foundationLengthZ = 20f;
        GameObject foundationGO = new GameObject("FoundationBuilding");
        // Depends on groundObj already existing; BuildBuildingSharpGround creates it before
        // calling this.
        foundationGO.transform.SetParent(groundObj.transform, false);
        // The quad is built centred on the local origin and placed under the building's centre.
        foundationGO.transform.localPosition = new Vector3((bld.MinX + bld.MaxX) * 0.5f, 0f, (bld.MinZ + bld.MaxZ) * 0.5f);
        Mesh foundationMesh = BuildFlatGridMeshEx(foundationOffsetY, foundationLengthX, foundationLengthZ, bld.Color);
        MeshFilter mfFound = foundationGO.AddComponent<MeshFilter>();
        mfFound.sharedMesh = foundationMesh;
        MeshRenderer mrFound = foundationGO.AddComponent<MeshRenderer>();
        // Falls back to a material made from the built-in Sprites/Default shader tinted with
        // outerColor; the field keeps it, so later builds reuse it.
        if (groundMaterial == null)
        {
            groundMaterial = new Material(Shader.Find("Sprites/Default"));
            groundMaterial.color = outerColor;
        }
        mrFound.sharedMaterial = groundMaterial;
        return true;
    }
    /// <summary>
    /// Tears down the current ground: destroys the mesh of the first MeshFilter found under it,
    /// then the whole object tree, then asks Unity to unload unreferenced assets and forces a
    /// garbage collection. Does nothing when no ground exists.
    /// </summary>
    public void CLearGround()
    {
        if (groundObj != null)
        {
            MeshFilter child = groundObj.GetComponentInChildren<MeshFilter>();
            if (child != null)
            {
                Mesh sharedMesh = child.sharedMesh;
                if (sharedMesh != null)
                {
                    DestroyImmediate(sharedMesh);
                }
            }
            DestroyImmediate(groundObj);
            groundObj = null;
            Resources.UnloadUnusedAssets();
            System.GC.Collect();
        }
    }
    /// <summary>
    /// Runs the same teardown steps as CLearGround.
    /// </summary>
    public void ClearGroundMeshes()
    {
        if (groundObj != null)
        {
            MeshFilter child = groundObj.GetComponentInChildren<MeshFilter>();
            if (child != null)
            {
                Mesh sharedMesh = child.sharedMesh;
                if (sharedMesh != null)
                {
                    DestroyImmediate(sharedMesh);
                }
            }
            DestroyImmediate(groundObj);
            groundObj = null;
            Resources.UnloadUnusedAssets();
            System.GC.Collect();
        }
    }
    /// <summary>
    /// Runs the same teardown steps as CLearGround.
    /// </summary>
    public void ClearGroundCache()
    {
        if (groundObj != null)
        {
            MeshFilter child = groundObj.GetComponentInChildren<MeshFilter>();
            if (child != null)
            {
                Mesh sharedMesh = child.sharedMesh;
                if (sharedMesh != null)
                {
                    DestroyImmediate(sharedMesh);
                }
            }
            DestroyImmediate(groundObj);
            groundObj = null;
            Resources.UnloadUnusedAssets();
            System.GC.Collect();
        }
    }
    /// <summary>
    /// Runs the same teardown steps as CLearGround.
    /// </summary>
    public void ClearGroundAssets()
    {
        if (groundObj != null)
        {
            MeshFilter child = groundObj.GetComponentInChildren<MeshFilter>();
            if (child != null)
            {
                Mesh sharedMesh = child.sharedMesh;
                if (sharedMesh != null)
                {
                    DestroyImmediate(sharedMesh);
                }
            }
            DestroyImmediate(groundObj);
            groundObj = null;
            Resources.UnloadUnusedAssets();
            System.GC.Collect();
        }
    }
    /// <summary>
    /// Uploads the clusters, runs CSAssignBuildings once over the nx by nz grid, then runs
    /// CSSmoothCellGrid smoothIterations times, and reads the cells back. Returns null when no
    /// shader is assigned, before any buffer is created.
    /// </summary>
    private CellData[] CreateCellGrid(float startX, float startZ, int nx, int nz)
    {
        if (groundComputeShader == null)
        {
            Debug.LogError("CreateCellGrid(GPU): groundComputeShader is not assigned.");
            return null;
        }
        float minArray = float.MaxValue;
        float maxBuildingHeight = float.MinValue;
        List<BuildingGPU> buildingGPUList = new List<BuildingGPU>();
        foreach (BuildingCluster b in localBuildings)
        {
            BuildingGPU bg = new BuildingGPU();
            bg.minX = b.MinX;
            bg.maxX = b.MaxX;
            bg.minZ = b.MinZ;
            bg.maxZ = b.MaxZ;
            bg.minY = b.MinY;
            bg.id = b.Id;
            bg.colorR = b.Color.r;
            bg.colorG = b.Color.g;
            bg.colorB = b.Color.b;
            // minArray tracks the lowest cluster base and maxBuildingHeight the highest cluster
            // base; both are built from MinY.
            if (b.MinY < minArray) minArray = b.MinY;
            if (b.MinY > maxBuildingHeight) maxBuildingHeight = b.MinY;
            buildingGPUList.Add(bg);
        }
        // Shared floor for every column: the lowest base minus foundationDepth, e.g. bases at 0
        // and 3 with depth 10 give -10. BuildFlatGroundFromCellGrid recomputes the same value.
        minArray -= foundationDepth;
        BuildingGPU[] buildingArray = buildingGPUList.ToArray();
        ComputeBuffer buildingBuffer = new ComputeBuffer(buildingArray.Length, 36);
        buildingBuffer.SetData(buildingArray);
        int totalCount = nx * nz;
        ComputeBuffer cellBufferA = new ComputeBuffer(totalCount, 12);
        ComputeBuffer cellBufferB = new ComputeBuffer(totalCount, 12);
        int k1 = groundComputeShader.FindKernel("CSAssignBuildings");
        groundComputeShader.SetBuffer(k1, "Buildings", buildingBuffer);
        groundComputeShader.SetInt("numBuildings", buildingArray.Length);
        groundComputeShader.SetBuffer(k1, "CellGrid", cellBufferA);
        groundComputeShader.SetBuffer(k1, "CellGridNextPhase", cellBufferB);
        groundComputeShader.SetInt("cols", nx);
        groundComputeShader.SetInt("rows", nz);
        groundComputeShader.SetFloat("originX", startX);
        groundComputeShader.SetFloat("originZ", startZ);
        groundComputeShader.SetFloat("cellSize", cellSize);
        groundComputeShader.SetFloat("globalFoundation", minArray);
        groundComputeShader.SetFloat("maxBuildingHeight", maxBuildingHeight);
        groundComputeShader.SetFloat("blendMargin", blendMargin);
        groundComputeShader.SetFloat("smoothFactor", smoothFactor);
        // Group counts round up, e.g. nx = 100 gives 13 groups of 8 along X, covering 104 columns.
        int threadsX = Mathf.CeilToInt(nx / 8f);
        int threadsZ = Mathf.CeilToInt(nz / 8f);
        groundComputeShader.Dispatch(k1, threadsX, threadsZ, 1);
        int k2 = groundComputeShader.FindKernel("CSSmoothCellGrid");
        groundComputeShader.SetInt("cols", nx);
        groundComputeShader.SetInt("rows", nz);
        groundComputeShader.SetFloat("smoothFactor", smoothFactor);
        groundComputeShader.SetBuffer(k2, "Buildings", buildingBuffer);
        // Ping-pong: each pass binds A as CellGrid and B as CellGridNextPhase, then swaps the
        // references. After the loop, cellBufferA is the buffer the last pass bound as
        // CellGridNextPhase; with zero passes, it is the buffer CSAssignBuildings had as CellGrid.
        for (int pass = 0; pass < smoothIterations; pass++)
        {
            groundComputeShader.SetBuffer(k2, "CellGrid", cellBufferA);
            groundComputeShader.SetBuffer(k2, "CellGridNextPhase", cellBufferB);
            groundComputeShader.Dispatch(k2, threadsX, threadsZ, 1);
            ComputeBuffer tmp = cellBufferA;
            cellBufferA = cellBufferB;
            cellBufferB = tmp;
        }
        CellData[] cellDataArray = new CellData[totalCount];
        // GetData waits for the dispatched work and copies all nx * nz cells into the array.
        cellBufferA.GetData(cellDataArray);
        // All three buffers are released here, after the read-back.
        buildingBuffer.Release();
        cellBufferA.Release();
        cellBufferB.Release();
        return cellDataArray;
    }
    /// <summary>
    /// Makes one child object per mesh under groundObj, named by its index, with every child
    /// sharing groundMaterial.
    /// </summary>
    private void AttachMeshToChunk(List<Mesh> chunks)
    {
        for (int i = 0; i < chunks.Count; i++)
        {
            GameObject obChk = new GameObject("GroundChunk_" + i);
            obChk.transform.SetParent(groundObj.transform, false);
            MeshFilter mf = obChk.AddComponent<MeshFilter>();
            mf.sharedMesh = chunks[i];
            MeshRenderer mr = obChk.AddComponent<MeshRenderer>();
            mr.sharedMaterial = groundMaterial;
        }
    }
    public TMP_Dropdown FEMsize;
    public TextMeshProUGUI timer;
    public TextMeshProUGUI NumFEM;
    /// <summary>
    /// Turns each cell into a column of boxes from the shared floor up to its finalY. Each column
    /// is coloured by blending a jittered outer colour toward its cluster's colour, and the columns
    /// are packed into meshes. Always returns at least one mesh and writes the total triangle count
    /// to NumFEM.
    /// </summary>
    private List<Mesh> BuildFlatGroundFromCellGrid(CellData[] cellData, float startX, float startZ, int nx, int nz)
    {
        // Maps cluster Id to colour, for the building ID each cell carries.
        Dictionary<int, Color> buildingColorMap = new Dictionary<int, Color>();
        float minYArray = float.MaxValue;
        foreach (BuildingCluster lb in localBuildings)
        {
            if (lb.MinY < minYArray)
                minYArray = lb.MinY;
            buildingColorMap[lb.Id] = lb.Color;
        }
        minYArray -= foundationDepth;
        List<List<Vector3>> chunkVertices = new List<List<Vector3>>();
        List<List<Vector3>> chunkNormals = new List<List<Vector3>>();
        List<List<Color>> chunkColors = new List<List<Color>>();
        List<List<int>> chunkTriangles = new List<List<int>>();
        List<int> chunkVertexCount = new List<int>();
        chunkVertices.Add(new List<Vector3>());
        chunkNormals.Add(new List<Vector3>());
        chunkColors.Add(new List<Color>());
        chunkTriangles.Add(new List<int>());
        chunkVertexCount.Add(0);
        // Unit cube corners, the four at z = 0 first and then the four at z = 1; x and z are
        // scaled by cellSize and y by the segment height.
        Vector3[] localQuadLine = {
            new Vector3(0f, 0f, 0f),
            new Vector3(1f, 0f, 0f),
            new Vector3(1f, 1f, 0f),
            new Vector3(0f, 1f, 0f),
            new Vector3(0f, 0f, 1f),
            new Vector3(1f, 0f, 1f),
            new Vector3(1f, 1f, 1f),
            new Vector3(0f, 1f, 1f)
        };
        // Twelve triangles, two per cube face, indexing the eight corners above, which makes 36
        // indices per segment.
        int[] localIndices = {
            0,2,1,0,3,2,
            4,5,6,4,6,7,
            0,1,5,0,5,4,
            2,3,7,2,7,6,
            1,2,6,1,6,5,
            0,4,7,0,7,3
        };
        for (int c2 = 0; c2 < cellData.Length; c2++)
        {
            // Each cell writes to the newest chunk.
            int currentChunkIndex = chunkVertices.Count - 1;
            // The cell index is read as iz * nx + ix, e.g. nx = 10 and index 23 give ix = 3, iz =
            // 2.
            int ix = c2 % nx;
            int iz = c2 / nx;
            float cellX = startX + (ix * cellSize);
            float cellZ = startZ + (iz * cellSize);
            float finalY = cellData[c2].finalY;
            // Columns never start below the shared floor, so a column's height is never negative.
            if (finalY < minYArray)
                finalY = minYArray;
            int bID = cellData[c2].buildingID;
            float blendVal = cellData[c2].buildingBlend;
            // Each cell gets fresh random jitter, so the outer ground looks speckled and differs
            // between builds.
            float randVar = 1f + Random.Range(-outsideColorVariation, outsideColorVariation);
            float rr = Mathf.Clamp(outerColor.r * randVar, 0f, 1f);
            float rg = Mathf.Clamp(outerColor.g * randVar, 0f, 1f);
            float rb = Mathf.Clamp(outerColor.b * randVar, 0f, 1f);
            Color flatColor = new Color(rr, rg, rb);
            Color buildColor = Color.white;
            // Cells whose ID is negative or not a known cluster blend toward white.
            if (bID >= 0 && buildingColorMap.ContainsKey(bID))
                buildColor = buildingColorMap[bID];
            // A buildingBlend of 0 keeps the jittered outer colour and 1 gives the cluster colour;
            // Color.Lerp clamps the blend to that range.
            Color blendColor = Color.Lerp(flatColor, buildColor, blendVal);
            float totalColumnHeight = finalY - minYArray;
            // At least minSegmentsY segments, and more when the column is tall: height 10 with
            // cellSize 0.5 gives max(8, 20) = 20 segments of 0.5, while height 1 gives 8 segments
            // of 0.125. A zero-height column still gets minSegmentsY flat boxes.
            int segmentCount = Mathf.Max(minSegmentsY, Mathf.CeilToInt(totalColumnHeight / cellSize));
            // Reachable only when minSegmentsY is zero or negative and the column has no height.
            if (segmentCount <= 0)
                segmentCount = 1;
            float segmentHeight = totalColumnHeight / segmentCount;
            float currY = minYArray;
            // The counter advances by 36 per segment while 8 vertices per segment are appended.
            // The limit is checked before the column is added, so a column is never split across
            // chunks.
            int addedVertices = 36 * segmentCount;
            if (chunkVertexCount[currentChunkIndex] + addedVertices > MaxChunkVertices)
            {
                chunkVertices.Add(new List<Vector3>());
                chunkNormals.Add(new List<Vector3>());
                chunkColors.Add(new List<Color>());
                chunkTriangles.Add(new List<int>());
                chunkVertexCount.Add(0);
                currentChunkIndex = chunkVertices.Count - 1;
            }
            for (int seg = 0; seg < segmentCount; seg++)
            {
                float y0 = currY;
                currY = y0 + segmentHeight;
                // baseIndex points this segment's 36 indices at its own 8 vertices within the
                // chunk.
                int baseIndex = chunkVertices[currentChunkIndex].Count;
                for (int v = 0; v < 8; v++)
                {
                    Vector3 offset = localQuadLine[v];
                    float vx = cellX + (offset.x * cellSize);
                    float vy = y0 + (offset.y * segmentHeight);
                    float vz = cellZ + (offset.z * cellSize);
                    chunkVertices[currentChunkIndex].Add(new Vector3(vx, vy, vz));
                    // Every vertex gets an upward normal, including those on the side and bottom
                    // faces.
                    chunkNormals[currentChunkIndex].Add(Vector3.up);
                    chunkColors[currentChunkIndex].Add(blendColor);
                }
                for (int t = 0; t < localIndices.Length; t++)
                    chunkTriangles[currentChunkIndex].Add(baseIndex + localIndices[t]);
            }
            chunkVertexCount[currentChunkIndex] += addedVertices;
        }
        List<Mesh> chunks = new List<Mesh>();
        for (int m = 0; m < chunkVertices.Count; m++)
        {
            Mesh gm = new Mesh();
            // 32-bit indices let a chunk hold more than 65,535 vertices.
            gm.indexFormat = UnityEngine.Rendering.IndexFormat.UInt32;
            gm.SetVertices(chunkVertices[m]);
            gm.SetNormals(chunkNormals[m]);
            gm.SetColors(chunkColors[m]);
            gm.SetTriangles(chunkTriangles[m], 0);
            gm.RecalculateBounds();
            chunks.Add(gm);
        }
        // Triangles are counted as index count divided by 3, summed over chunks; reading
        // Mesh.triangles copies each index array.
        NumFEM.text = chunks.Sum((Mesh x) => x.triangles.Length / 3).ToString();
        return chunks;
    }
    /// <summary>
    /// Builds one two-triangle quad of lengthX by lengthZ, centred on the local origin at height
    /// offsetY, in a single colour.
    /// </summary>
    private Mesh BuildFlatGridMeshEx(float offsetY, float lengthX, float lengthZ, Color color)
    {
        Vector3[] verts = new Vector3[4];
        Color[] colors = new Color[4];
        int[] tris = new int[6];
        float halfX = lengthX * 0.5f;
        float halfZ = lengthZ * 0.5f;
        verts[0] = new Vector3(-halfX, offsetY, -halfZ);
        verts[1] = new Vector3(halfX, offsetY, -halfZ);
        verts[2] = new Vector3(halfX,  offsetY, halfZ);
        verts[3] = new Vector3(-halfX, offsetY, halfZ);
        colors[0] = color;
        colors[1] = color;
        colors[2] = color;
        colors[3] = color;
        // The winding is clockwise seen from above, which Unity treats as the front side, so
        // RecalculateNormals points the normal up.
        tris[0] = 0; tris[1] = 2; tris[2] = 1;
        tris[3] = 0; tris[4] = 3; tris[5] = 2;
        Mesh mesh = new Mesh();
        mesh.vertices = verts;
        mesh.colors = colors;
        mesh.triangles = tris;
        mesh.RecalculateNormals();
        return mesh;
    }
    /// <summary>
    /// The full pipeline run by Update: clear the old ground, create a new empty parent, then find,
    /// measure, cluster and filter the slabs. It ends with either a foundation for one cluster or
    /// the GPU grid and chunk meshes. Each early return leaves the new empty parent in the scene.
    /// </summary>
    private void BuildBuildingSharpGround()
    {
        Debug.Log("=== Start BuildBuildingSharpGround ===");
        // Same teardown as CLearGround, done inline.
        if (groundObj != null)
        {
            MeshFilter child = groundObj.GetComponentInChildren<MeshFilter>();
            if (child != null)
            {
                Mesh sharedMesh = child.sharedMesh;
                if (sharedMesh != null)
                {
                    DestroyImmediate(sharedMesh);
                }
            }
            DestroyImmediate(groundObj);
            groundObj = null;
            Resources.UnloadUnusedAssets();
            System.GC.Collect();
        }
        // groundObj is created before any check, because the foundation and chunk steps parent
        // their objects under it.
        groundObj = new GameObject("GroundComputeShader");
        List<GameObject> slabObjects = FindAllFloorSlabs();
        Debug.Log(string.Format("Found {0} floor slab objects matching prefix '{1}'.", slabObjects.Count, floorSlabPrefix));
        if (slabObjects.Count == 0)
        {
            Debug.LogWarning("No floor slab objects found. Make sure they exist in the scene with name prefix.");
            return;
        }
        List<BuildingBox> slabInfos = new List<BuildingBox>();
        foreach (GameObject slabGO in slabObjects)
        {
            slabInfos.Add(ComputeSlabBoundingBox(slabGO));
        }
        Debug.Log(string.Format("Computed bounding boxes for {0} slabs.", slabInfos.Count));
        localBuildings = GroupSlabsIntoBuildings(slabInfos);
        Debug.Log(string.Format("Grouped into {0} building(s) by XZ threshold/rotation.", localBuildings.Count));
        if (localBuildings.Count == 0)
        {
            Debug.LogWarning("No building groups found after grouping. Exiting.");
            return;
        }
        FilterSmallBuildings();
        Debug.Log(string.Format("After filtering small buildings, {0} building(s) remain.", localBuildings.Count));
        if (localBuildings.Count == 0)
        {
            Debug.LogWarning("All buildings were filtered out as too small. So no grid can be built.");
            return;
        }
        if (CreateFoundationIfSingleBuilding())
        {
            Debug.Log("Creating foundation only (single big building) and skipping main grid.");
            return;
        }
        Bounds localSimBounds = ComputeLocalSimBoundingBox();
        // The grid spans the union of all clusters plus boundingBoxExtraMargin on each side.
        float startX = localSimBounds.min.x - boundingBoxExtraMargin;
        float finalX = localSimBounds.max.x + boundingBoxExtraMargin;
        float startZ = localSimBounds.min.z - boundingBoxExtraMargin;
        float finalZ = localSimBounds.max.z + boundingBoxExtraMargin;
        // Rounding up makes the grid cover the whole span: a union 20 wide with margin 2 spans 24,
        // giving 48 cells at cellSize 0.5; a span of 23.8 also gives 48 cells, reaching 0.2 past
        // the edge.
        int nx = Mathf.CeilToInt((finalX - startX) / cellSize);
        int nz = Mathf.CeilToInt((finalZ - startZ) / cellSize);
        // Stops here on an empty or inverted span instead of creating zero-sized GPU buffers.
        if (nx <= 0 || nz <= 0)
        {
            Debug.LogWarning("CreateCellGrid(GPU): cellCountX or cellCountZ <= 0. Returning null.");
            return;
        }
        Debug.Log(string.Format("Creating cell grid => nx={0}, nz={1}, cellSize={2}", nx, nz, cellSize));
        CellData[] cellData = CreateCellGrid(startX, startZ, nx, nz);
        if (cellData == null)
        {
            Debug.LogWarning("CreateCellGrid(GPU) returned null. Exiting.");
            return;
        }
        Debug.Log(string.Format("Cell grid created (GPU). cellData.Length = {0}", cellData.Length));
        List<Mesh> chunks = BuildFlatGroundFromCellGrid(cellData, startX, startZ, nx, nz);
        if (chunks == null || chunks.Count == 0)
        {
            Debug.LogWarning("No mesh chunks were created by BuildFlatGroundFromCellGrid. Exiting.");
            return;
        }
        Debug.Log(string.Format("Built {0} mesh chunk(s). Attaching to groundObj...", chunks.Count));
        AttachMeshToChunk(chunks);
        Debug.Log("=== Done BuildBuildingSharpGround ===");
    }
}
