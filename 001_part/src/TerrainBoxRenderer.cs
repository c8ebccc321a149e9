/*
 * Draws a square grid of boxes whose heights are driven on the GPU, without a GameObject per box.
 * Start builds one cube mesh, an indirect-args buffer for terrainSize squared instances, and a
 * buffer of per-box position and Y scale laid out on a grid centred on the origin. Every Update
 * first dispatches the UpdateTerrainCS kernel with the level time, noise settings, scroll offset
 * and that buffer. It then issues a single DrawMeshInstancedIndirect call, with the material given
 * the same buffer. Both buffers are released in OnDestroy.
 */
using UnityEngine;
using System;// --------------------------- ТЕРРАИН --------------------------- //

public class TerrainBoxRenderer : MonoBehaviour
{
    [Tooltip("Материал, использующий наш кастомный шейдер (BoxTerrainShaderLit).")]
    public Material cubeMaterial;

    [Tooltip("Compute Shader, который будет вычислять pos.y для каждого бокса.")]
    public ComputeShader terrainComputeShader;

    [Tooltip("Количество боксов по X и Z.")]
    public int terrainSize = 100;

    [Tooltip("Ширина/длина одного бокса в плоскости XZ.")]
    public float boxSize = 1f;

    [Tooltip("Фиксированная высота каждого бокса (например, 50 метров).")]
    public float boxHeight = 50f;

    [Tooltip("Скорость прокрутки ландшафта.")]
    public float scrollSpeed = 1f;

    [Tooltip("Ось, по которой 'прокручивается' ландшафт.")]
    public MovementAxis movementAxis;

    [Tooltip("Максимальное смещение боксов по Y (амплитуда шума).")]
    public float heightScale = 10f;

    [Tooltip("Скалирование времени для шумовой функции (определяет частоту волн).")]
    public float timeScale = 0.1f;

    // --- Внутренние переменные ---
    private Mesh cubeMesh;

    // Основной буфер с данными (позиция + размер по Y) 
    private ComputeBuffer boxDataBuffer;

    // Буфер для DrawMeshInstancedIndirect (args)
    private ComputeBuffer argsBuffer;

    // Индекс ядра в compute shader
    private int kernelIndex;
    
    // Размер (в нитях) одного "чанка" по X и Z
    private const int groupThreads = 8;

    // Структура для хранения данных бокса (pos + scaleY)
    struct BoxData
    {
        /// <summary>
        /// pos followed by scaleY gives four floats per element, matching the sizeof(float) * 4
        /// stride used when the buffer is created.
        /// </summary>
        public Vector3 pos;
        public float scaleY;
    }

    /// <summary>
    /// Order matters here: CreateArgsBuffer reads cubeMesh for its index count, so the mesh is
    /// built first. Otherwise args[0] would fall back to 0.
    /// </summary>
    void Start()
    {
        // 1) Создаём куб
        cubeMesh = CreateCubeMesh();

        // 2) Создаём args-буфер
        CreateArgsBuffer();

        // 3) Создаём boxDataBuffer (pos.xyz + scaleY) и заполняем начальными значениями
        CreateBoxDataBuffer();

        // 4) Найдём ядро, которое вычисляет позицию/скейл по времени
        kernelIndex = terrainComputeShader.FindKernel("UpdateTerrainCS");

        // 5) Устанавливаем в шейдер фиксированную высоту бокса
        cubeMaterial.SetFloat("_BoxHeight", boxHeight);
    }

    void Update()
    {
        // 1) Каждый кадр запускаем compute shader, обновляем boxDataBuffer
        RunComputeShader();

        // 2) Рисуем инстансы
        DrawTerrain();
    }

    // ------------------ СОЗДАНИЕ ГЕОМЕТРИИ КУБА ------------------ //
    Mesh CreateCubeMesh()
    {
        Mesh mesh = new Mesh();
        mesh.name = "BoxMesh";

        // There are four vertices per face, 24 in all, rather than 8 shared corners, so each face
        // carries its own flat normal. The unit cube is centred on the origin.
        Vector3[] vertices = new Vector3[]
        {
            new Vector3(-0.5f, -0.5f, +0.5f),
            new Vector3(+0.5f, -0.5f, +0.5f),
            new Vector3(+0.5f, +0.5f, +0.5f),
            new Vector3(-0.5f, +0.5f, +0.5f),
            new Vector3(+0.5f, -0.5f, -0.5f),
            new Vector3(-0.5f, -0.5f, -0.5f),
            new Vector3(-0.5f, +0.5f, -0.5f),
            new Vector3(+0.5f, +0.5f, -0.5f),
            new Vector3(-0.5f, -0.5f, -0.5f),
            new Vector3(-0.5f, -0.5f, +0.5f),
            new Vector3(-0.5f, +0.5f, +0.5f),
            new Vector3(-0.5f, +0.5f, -0.5f),
            new Vector3(+0.5f, -0.5f, +0.5f),
            new Vector3(+0.5f, -0.5f, -0.5f),
            new Vector3(+0.5f, +0.5f, -0.5f),
            new Vector3(+0.5f, +0.5f, +0.5f),
            new Vector3(-0.5f, +0.5f, +0.5f),
            new Vector3(+0.5f, +0.5f, +0.5f),
            new Vector3(+0.5f, +0.5f, -0.5f),
            new Vector3(-0.5f, +0.5f, -0.5f),
            new Vector3(-0.5f, -0.5f, -0.5f),
            new Vector3(+0.5f, -0.5f, -0.5f),
            new Vector3(+0.5f, -0.5f, +0.5f),
            new Vector3(-0.5f, -0.5f, +0.5f)
        };

        // Each row is one face drawn as two triangles over its four vertices, with indices offset
        // by 4 per face.
        int[] triangles = new int[]
        {
            0, 1, 2, 0, 2, 3,
            4, 5, 6, 4, 6, 7,
            8, 9, 10, 8, 10, 11,
            12, 13, 14, 12, 14, 15,
            16, 17, 18, 16, 18, 19,
            20, 21, 22, 20, 22, 23
        };

        // Each group of four normals lines up with the face its vertices lie on; for example,
        // vertices 0 to 3 all have z = +0.5 and get forward.
        Vector3[] normals = new Vector3[]
        {
            Vector3.forward, Vector3.forward, Vector3.forward, Vector3.forward,
            Vector3.back, Vector3.back, Vector3.back, Vector3.back,
            Vector3.left, Vector3.left, Vector3.left, Vector3.left,
            Vector3.right, Vector3.right, Vector3.right, Vector3.right,
            Vector3.up, Vector3.up, Vector3.up, Vector3.up,
            Vector3.down, Vector3.down, Vector3.down, Vector3.down
        };

        Vector2[] uvs = new Vector2[vertices.Length];
        for (int i = 0; i < uvs.Length; i++)
        {
            // UVs project top-down from x and z, so on the front, back and side faces one
            // coordinate stays constant.
            uvs[i] = new Vector2(vertices[i].x, vertices[i].z);
        }

        mesh.vertices = vertices;
        mesh.triangles = triangles;
        mesh.normals = normals;
        mesh.uv = uvs;
        mesh.RecalculateBounds();
        return mesh;
    }

    // ------------------ ARGS-БУФЕР ДЛЯ INDIRECT ------------------ //
    void CreateArgsBuffer()
    {
        if (argsBuffer != null) { argsBuffer.Release(); }

        // The five uints follow the indirect-args layout: indices per instance, instance count,
        // start index, base vertex and start instance. With this 36-index cube and terrainSize
        // 100, the first two are 36 and 10,000.
        uint[] args = new uint[5];
        args[0] = (cubeMesh != null) ? cubeMesh.GetIndexCount(0) : 0;
        args[1] = (uint)(terrainSize * terrainSize);
        args[2] = (cubeMesh != null) ? cubeMesh.GetIndexStart(0) : 0;
        args[3] = (cubeMesh != null) ? cubeMesh.GetBaseVertex(0) : 0;
        args[4] = 0;

        argsBuffer = new ComputeBuffer(1, args.Length * sizeof(uint), ComputeBufferType.IndirectArguments);
        argsBuffer.SetData(args);
    }

    // ------------------ СОЗДАНИЕ И ИНИЦИАЛИЗАЦИЯ boxDataBuffer ------------------ //
    void CreateBoxDataBuffer()
    {
        if (boxDataBuffer != null) boxDataBuffer.Release();

        // Размер полного набора боксов
        BoxData[] boxData = new BoxData[terrainSize * terrainSize];

        // Subtracting half the grid width centres the grid on X and Z: with 100 boxes of size 1, x
        // runs from -50 to 49.
        float offset = terrainSize * boxSize * 0.5f;

        // Заполняем массив исходными позициями, чтобы вершина
        // оказалась на уровне Y=0 (куб растянется вверх от 0)
        int idx = 0;
        // z is the outer loop and x the inner one, so a box's flat index is z * terrainSize + x.
        for (int z = 0; z < terrainSize; z++)
        {
            for (int x = 0; x < terrainSize; x++)
            {
                float px = x * boxSize - offset;
                float pz = z * boxSize - offset;

                boxData[idx].pos = new Vector3(px, 0f, pz);
                boxData[idx].scaleY = 1f;

                idx++;
            }
        }

        // Создаём буфер
        boxDataBuffer = new ComputeBuffer(boxData.Length, sizeof(float) * 4);
        boxDataBuffer.SetData(boxData);
    }

    // ------------------ ВЫПОЛНЕНИЕ COMPUTE SHADER ------------------ //
    void RunComputeShader()
    {
        // Передаём в шейдер время
        terrainComputeShader.SetFloat("_TimeSinceLevelLoad", Time.timeSinceLevelLoad);

        // Параметры шума
        terrainComputeShader.SetFloat("_TimeScale", timeScale);
        terrainComputeShader.SetFloat("_HeightScale", heightScale);

        // Определяем смещение (для горизонтальной «прокрутки»)
        float xOffset = 0.0f;
        float zOffset = 0.0f;
        if (movementAxis == MovementAxis.X)
            xOffset = Time.timeSinceLevelLoad * scrollSpeed;
        else
            zOffset = Time.timeSinceLevelLoad * scrollSpeed;

        terrainComputeShader.SetFloat("_MoveOffsetX", xOffset);
        terrainComputeShader.SetFloat("_MoveOffsetZ", zOffset);

        // Для корректного доступа в шейдере — gridSize
        terrainComputeShader.SetInt("_GridSize", terrainSize);

        // Привязываем буфер и запускаем
        terrainComputeShader.SetBuffer(kernelIndex, "_BoxDataBuffer", boxDataBuffer);

        // (terrainSize / 8) округляем вверх
        int threadGroups = Mathf.CeilToInt(terrainSize / (float)groupThreads);
        terrainComputeShader.Dispatch(kernelIndex, threadGroups, threadGroups, 1);
    }

    // ------------------ ОТРИСОВКА ------------------ //
    void DrawTerrain()
    {
        // The material gets the same buffer that was handed to the kernel this frame, so the
        // per-box data is never read back to the CPU.
        cubeMaterial.SetBuffer("_BoxDataBuffer", boxDataBuffer);
        cubeMaterial.SetFloat("_BoxHeight", boxHeight);

        // These bounds are used for culling. The height is doubled so they reach from -(boxHeight
        // + heightScale) to +(boxHeight + heightScale) around the world origin; for example, 50 +
        // 10 gives -60 to 60.
        float maxPossibleY = boxHeight + heightScale;

        Bounds bounds = new Bounds(
            Vector3.zero,
            new Vector3(
                terrainSize * boxSize,
                maxPossibleY * 2f,
                terrainSize * boxSize
            )
        );

        // A single call draws every instance, and the instance count comes from argsBuffer at
        // offset 0 rather than from a CPU-side number. Shadows are cast and received, and light
        // probes are off.
        Graphics.DrawMeshInstancedIndirect(
            cubeMesh, 
            0, 
            cubeMaterial, 
            bounds, 
            argsBuffer,
            0, 
            null, 
            UnityEngine.Rendering.ShadowCastingMode.On,
            true, 
            0, 
            null, 
            UnityEngine.Rendering.LightProbeUsage.Off 
        );
    }

    // ------------------ ОЧИСТКА ------------------ //
    void OnDestroy()
    {
        // Both buffers hold GPU memory that is only released here.
        if (boxDataBuffer != null) boxDataBuffer.Release();
        if (argsBuffer != null) argsBuffer.Release();
    }
}
