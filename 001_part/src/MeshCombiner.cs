/*
 * Merges a list of wall objects into one new mesh object and names it with a length summary. It
 * first sums lengths per thickness from each object's scale. It then lays every mesh's vertices
 * and indices end to end with per-object offsets and bakes the vertices into world space relative
 * to targetPosition. These pass through two compute kernels, and the results are read back into a
 * single UInt32-indexed mesh. The new object sits at targetPosition, so the baked vertices land
 * where the walls were, and the source objects are destroyed only after the read-back.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class MeshCombiner : MonoBehaviour
{
    // Ссылка на наш Compute Shader (мы привяжем его в Инспекторе).
    public ComputeShader wallMergeShader;
    // Материал для финального объединенного меша. Можете задать ваш шейдер арматуры или стандартный.
    public Material wallRebarMat;

    /// <summary>
    /// Вызывает слияние на GPU. 
    /// На входе получает список объектов стен (только активные),
    /// их исходные меши уже лежат в MeshFilter на этих объектах.
    /// Возвращает новый объект-слитный, колайдер и т.д.
    /// </summary>
    public GameObject MergeWallMeshes(List<GameObject> wallList, Vector3 targetPosition, GameObject targetParent)
    {
        // Null or empty input returns null before any buffer is created.
        if (wallList == null || wallList.Count == 0)
            return null;

        // CKO collects (thickness, length) pairs and yPlus the distinct thicknesses used to group
        // them in the name string.
        List<(float, float)> CKO = new List<(float, float)>();
        HashSet<float> yPlus = new HashSet<float>();

        foreach (var obj in wallList)
        {
            var mf = obj ? obj.GetComponent<MeshFilter>() : null;
            if (mf != null && mf.sharedMesh != null)
            {
                float xPlus = obj.transform.localScale.x;
                float Rebar = obj.transform.localScale.y;
                float zPlus = obj.transform.localScale.z;
                // Meshes whose name starts with "SnartAi" have their length doubled.
                int tipLBB = mf.sharedMesh.name.StartsWith("SnartAi") ? 2 : 1;
                // A pair is added only when a horizontal scale exceeds scale.y, checking x before
                // z; objects where neither exceeds y add nothing to the summary, though their
                // meshes are still merged.
                if (xPlus > Rebar)
                {
                    CKO.Add((Rebar, xPlus * tipLBB));
                    yPlus.Add(Rebar);
                }

                else if (zPlus > Rebar)
                {
                    CKO.Add((Rebar, zPlus * tipLBB));
                    yPlus.Add(Rebar);
                }
            }
        }
        // For each distinct y, the lengths of pairs whose y is approximately equal are summed.
        // Scales (3, 0.2, 0.1) and (0.1, 0.2, 2) give one entry with 5, producing "Тіл 0.2 шт. 5
        // м.п;". The string always ends with ';' and becomes the new object's name.
        string tetsut = string.Join(";", yPlus.Select(d =>
        {
            var jointsByY = CKO.Where(m => Mathf.Approximately(m.Item1, d));
            return $"Тіл {d} шт. {jointsByY.Sum(m => m.Item2)} м.п";
        })) + ";";
        // ----------------------------------
        // 1) Определяем сумму вершин и индексов
        // ----------------------------------
        int count = wallList.Count;

        // Массивы для вершин
        MeshFilter[] meshFilters = new MeshFilter[count];
        // Null entries keep a null MeshFilter, so every array below stays aligned with wallList by
        // index.
        for (int i = 0; i < count; i++)
            meshFilters[i] = wallList[i] ? wallList[i].GetComponent<MeshFilter>() : null;

        int[] vertexCounts = new int[count];
        int[] indexCounts = new int[count];
        int[] vertexOffsets = new int[count];
        int[] indexOffsets = new int[count];

        int totalVertices = 0;
        int totalIndices = 0;

        // Offsets are running totals: meshes with 4 and 6 vertices get vertex offsets 0 and 4 and
        // a total of 10. Objects without a mesh keep zero counts and offsets and are skipped at
        // dispatch. Only submesh 0 is read.
        for (int i = 0; i < count; i++)
        {
            if (meshFilters[i] != null && meshFilters[i].sharedMesh != null)
            {
                vertexOffsets[i] = totalVertices;
                indexOffsets[i] = totalIndices;

                vertexCounts[i] = meshFilters[i].sharedMesh.vertexCount;
                indexCounts[i] = meshFilters[i].sharedMesh.GetIndices(0).Length;

                totalVertices += vertexCounts[i];
                totalIndices += indexCounts[i];
            }
        }

        // ----------------------------------
        // 2) Подготовка CPU-массивов (копия вершин, нормали, цвета, индексов) в мировых координатах
        // ----------------------------------
        // Готовим массив структуры
        var allVerticesData = new List<WallVertexData>(totalVertices);

        // Плоский массив всех индексов
        var allIndices = new List<int>(totalIndices);

        for (int i = 0; i < count; i++)
        {
            MeshFilter m = meshFilters[i];
            if (m != null && m.sharedMesh != null)
            {
                Mesh mesh = m.sharedMesh;
                Vector3[] verts = mesh.vertices;
                Vector3[] normals = mesh.normals;
                // Missing normals are recalculated on the shared mesh itself, which changes it for
                // every object that uses it.
                if (normals == null || normals.Length == 0)
                {
                    mesh.RecalculateNormals();
                    normals = mesh.normals;
                }
                // Vertex colors are used only when there is one per vertex; otherwise every vertex
                // gets the renderer's material color.
                Color[] colors = (mesh.colors != null && mesh.colors.Length == mesh.vertexCount)
                    ? mesh.colors
                    : System.Linq.Enumerable.Repeat(m.GetComponent<Renderer>().sharedMaterial.color, mesh.vertexCount).ToArray();
                int[] indices = mesh.GetIndices(0);

                // Positions and normals are baked into world space, with positions made relative to
                // targetPosition, so the merged mesh carries no transform from any individual wall.
                var parentMat = wallList[i].transform.localToWorldMatrix; // Для перевода в мировые координаты

                for (int v = 0; v < mesh.vertexCount; v++)
                {
                    var worldP = parentMat.MultiplyPoint3x4(verts[v]) - targetPosition;
                    var worldN = parentMat.MultiplyVector(normals[v]);
                    var col = colors[v];

                    allVerticesData.Add(new WallVertexData
                    {
                        position = worldP,
                        normal = worldN,
                        color = col
                    });
                }
                // Индексы сохраняем в том же порядке, что и вершины
                allIndices.AddRange(indices);
            }
        }

        // ----------------------------------
        // 3) Создаем GPU-буферы
        // ----------------------------------
        ComputeBuffer inputVertexBuffer = new ComputeBuffer(totalVertices, sizeof(float)*10);
        ComputeBuffer inputIndexBuffer = new ComputeBuffer(totalIndices, sizeof(int));
        ComputeBuffer vertexOffsetBuffer = new ComputeBuffer(count, sizeof(int));
        ComputeBuffer indexOffsetBuffer = new ComputeBuffer(count, sizeof(int));

        // The 10-float stride equals WallVertexData's layout of two Vector3s and one Color, so the
        // struct, this stride and the shader's element type must change together.
        ComputeBuffer outputVertexBuffer = new ComputeBuffer(totalVertices, sizeof(float)*10);
        ComputeBuffer outputIndexBuffer = new ComputeBuffer(totalIndices, sizeof(int));

        // Загружаем данные в буферы
        inputVertexBuffer.SetData(allVerticesData);
        inputIndexBuffer.SetData(allIndices);
        vertexOffsetBuffer.SetData(vertexOffsets);
        indexOffsetBuffer.SetData(indexOffsets);

        // ----------------------------------
        // 4) Выполняем шейдер (два DispatchCompute для вершин и индексов)
        // ----------------------------------
        // Компьютный шейдер содержит два кернела:
        //  - MergeVerticesKernel
        //  - MergeIndicesKernel

        int kernelVertex = wallMergeShader.FindKernel("MergeVerticesKernel");
        int kernelIndex = wallMergeShader.FindKernel("MergeIndicesKernel");

        // Привязываем буферы и offset-массивы
        wallMergeShader.SetBuffer(kernelVertex, "InputVertices", inputVertexBuffer);
        wallMergeShader.SetBuffer(kernelVertex, "OutputVertices", outputVertexBuffer);
        wallMergeShader.SetBuffer(kernelVertex, "VertexOffsets", vertexOffsetBuffer);

        wallMergeShader.SetBuffer(kernelIndex, "InputIndices", inputIndexBuffer);
        wallMergeShader.SetBuffer(kernelIndex, "OutputIndices", outputIndexBuffer);
        wallMergeShader.SetBuffer(kernelIndex, "IndexOffsets", indexOffsetBuffer);

        // Параметры
        // Задаём кол-во элементов
        for (int i = 0; i < count; i++)
        {
            // Objects without a mesh have zero counts and are skipped.
            if (vertexCounts[i] == 0 && indexCounts[i] == 0)
                continue;

            // These values are set before each object's dispatches and apply to them, so every
            // object's kernels see their own counts and offsets.
            wallMergeShader.SetInt("objectIndex", i);
            wallMergeShader.SetInt("NumOfVertices", vertexCounts[i]);
            wallMergeShader.SetInt("NumOfIndices", indexCounts[i]);
            wallMergeShader.SetInt("VertexOffset", vertexOffsets[i]);
            wallMergeShader.SetInt("IndexOffset", indexOffsets[i]);

            // Диспатч по вершинам
            if (vertexCounts[i] > 0)
            {
                // Group counts round up to cover every element: 300 vertices give 3 groups, or 384
                // threads, so the last group has threads past the object's count.
                int groups = Mathf.CeilToInt(vertexCounts[i] / 128f);
                wallMergeShader.Dispatch(kernelVertex, groups, 1, 1);
            }
            // Диспатч по индексам
            if (indexCounts[i] > 0)
            {
                int groups = Mathf.CeilToInt(indexCounts[i] / 128f);
                wallMergeShader.Dispatch(kernelIndex, groups, 1, 1);
            }
        }

        // ----------------------------------
        // 5) Считываем результат
        // ----------------------------------
        WallVertexData[] outVertices = new WallVertexData[totalVertices];
        int[] outIndices = new int[totalIndices];

        // GetData waits for the GPU work to finish, so the arrays hold the results of every
        // dispatch above.
        outputVertexBuffer.GetData(outVertices);
        outputIndexBuffer.GetData(outIndices);

        // Освобождаем временные буферы
        inputVertexBuffer.Release();
        inputIndexBuffer.Release();
        vertexOffsetBuffer.Release();
        indexOffsetBuffer.Release();
        outputVertexBuffer.Release();
        outputIndexBuffer.Release();

        // ----------------------------------
        // 6) Формируем итоговый Mesh
        // ----------------------------------
        Vector3[] combinedVerts = new Vector3[totalVertices];
        Vector3[] combinedNormals = new Vector3[totalVertices];
        Color[] combinedColors = new Color[totalVertices];

        for (int i = 0; i < totalVertices; i++)
        {
            combinedVerts[i] = outVertices[i].position;
            combinedNormals[i] = outVertices[i].normal;
            combinedColors[i] = outVertices[i].color;
        }

        // Собираем объединённый меш
        Mesh combinedMesh = new Mesh();
        // 32-bit indices let a merged mesh exceed 65,535 vertices, which the default 16-bit format
        // cannot address.
        combinedMesh.indexFormat = UnityEngine.Rendering.IndexFormat.UInt32;
        combinedMesh.SetVertices(combinedVerts);
        combinedMesh.SetNormals(combinedNormals);
        combinedMesh.SetColors(combinedColors);
        combinedMesh.SetIndices(outIndices, MeshTopology.Triangles, 0, true);
        combinedMesh.RecalculateBounds();
        

        // Создаем новый объект в сцене
        GameObject newWall = new GameObject(tetsut);
        // Because vertices were stored relative to targetPosition, placing the object there
        // restores their world positions; SetParent with true keeps that world position.
        newWall.transform.position = targetPosition;
        if (targetParent != null)
        {
            newWall.transform.SetParent(targetParent.transform, true);
        }

        var mf2 = newWall.AddComponent<MeshFilter>();
        mf2.sharedMesh = combinedMesh;

        var mr2 = newWall.AddComponent<MeshRenderer>();
        mr2.sharedMaterial = wallRebarMat;

        var col2 = newWall.AddComponent<BoxCollider>();

        // Теперь удаляем исходные объекты
        foreach (var obj in wallList)
        {
            // Destroy takes effect at the end of the frame, so the source objects still exist
            // until then.
            if (obj != null)
            {
                var mf = obj.GetComponent<MeshFilter>();
                if (mf != null && mf.mesh != null)
                {
                    Destroy(mf.mesh);
                }

                Destroy(obj);
            }
        }

        return newWall;
    }

    // Структура для передачи вершинных данных в буфер
    struct WallVertexData
    {
        /// <summary>
        /// Field order and types must match the 10-float buffer stride and the shader's vertex
        /// layout.
        /// </summary>
        public Vector3 position;
        public Vector3 normal;
        public Color color;
    }
}
