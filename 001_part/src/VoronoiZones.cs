using System.Collections.Generic;
using TMPro;
using UnityEngine;

public class VoronoiZones : MonoBehaviour
{
    public ComputeShader voronoiComputeShader; // Voronoi 图的计算着色器

    public GameObject visPlane; // 用于可视化的平面对象
    public List<List<Vector3>> ListWallsPilons; // 板隔墙和承台的坐标
    public List<Vector3> ListPoint; // 离散点列表
    public float PointYCoordinate; // 离散点的 Y 坐标
    public int InnerLoopBatchCount = 64; // 内循环批量处理的数量
    public float SiteExpandLimit = 10f; // 点的扩展限制
    public float ResolutionScale = 10f; // 输出分辨率的缩放比例

    public float TextOffsetY = 0.1f; // 文本在 Y 轴上的偏移量

    public float TextFontSize = 4f; // 文本字体大小

    private int[] areaLabels; // 每个像素的区域标签数组
    private Color[] pixelToRender; // 每个像素的颜色数组
    private MeshRenderer meshRenderer; // 用于可视化的 MeshRenderer
    private Material mat; // 用于可视化的材质
    private Texture2D tex; // 用于 Voronoi 图的纹理

    private Bounds bounds; // 边界框
    private Vector2Int resolution; // 输出分辨率

    private Dictionary<int, float> idToArea; // 每个区域的面积

    private Dictionary<int, Vector3> SitesWorldPos; // 每个区域内点的坐标之和

    public List<float> allZoneAreas; // 保存每个点选值区域的面积
    public List<float> AreasText; // 文本显示的面积列表

    private int kernel; // 计算着色器的内核 ID

    private ComputeBuffer areaLabelsBuffer;
    private ComputeBuffer sitesBuffer;
    private ComputeBuffer pixelToRenderBuffer;

    /// <summary>
    /// The point's x and z are mapped linearly onto the label texture and clamped to the edge, so
    /// points outside the bounds take the label of the nearest border pixel.
    /// </summary>
    int ClosestSiteByComputeShader(Vector3 point)
    {
        // 转换为 UV 坐标并找到所属的像素（将 3D 坐标映射到 2D 纹理的像素中）
        int x = Mathf.Clamp(Mathf.RoundToInt((point.x - bounds.min.x) / bounds.size.x * resolution.x), 0, resolution.x - 1);
        int z = Mathf.Clamp(Mathf.RoundToInt((point.z - bounds.min.z) / bounds.size.z * resolution.y), 0, resolution.y - 1);

        // Labels are stored row-major with z as the row, so the index is z times the width plus x.
        return areaLabels[z * resolution.x + x]; // 返回对应像素的区域标签
    }

    /// <summary>
    /// Each zone's area is the count of its texels times the area of one texel. The label sits at
    /// the mean of the ListPoint entries that fall in the zone, so zones that hold no points get
    /// no text.
    /// </summary>
    void CreateTextInEachZone()
    {
        idToArea = new Dictionary<int, float>();
        SitesWorldPos = new Dictionary<int, Vector3>();

        foreach (Vector3 pointPosition in ListPoint)
        {
            int idf = ClosestSiteByComputeShader(pointPosition);

            if (!idToArea.ContainsKey(idf))
            {
                idToArea[idf] = 0;
                SitesWorldPos[idf] = Vector3.zero;
            }

            // Count and position sum grow together, so the later division always has a count of at
            // least 1.
            idToArea[idf] += 1;
            SitesWorldPos[idf] += pointPosition;
        }

        Dictionary<int, int> texelCounts = new Dictionary<int, int>();
        foreach (int label in areaLabels) { texelCounts[label] = texelCounts.TryGetValue(label, out int n) ? n + 1 : 1; }

        foreach (int id in SitesWorldPos.Keys)
        {
            Vector3 areaCenter = SitesWorldPos[id] / idToArea[id];
            float Area = texelCounts[id] * (bounds.size.x / resolution.x) * (bounds.size.z / resolution.y);

            string TextString = Area.ToString() + "㎡";

            GameObject go = new GameObject("TARAREA_" + Area)
            {
                transform =
                {
                    position = areaCenter + new Vector3(0, TextOffsetY, 0),
                    rotation = Quaternion.Euler(90, 0, 0)
                }
            };
            go.transform.SetParent(meshRenderer.transform);


            // 添加 TextMeshPro 组件
            TextMeshPro textMesh = go.AddComponent<TextMeshPro>();
            textMesh.text = TextString;
            textMesh.fontSize = TextFontSize;
            textMesh.alignment = TextAlignmentOptions.Center;
            textMesh.color = Color.black;
            textMesh.enableAutoSizing = false;

            // 给 TextMeshPro 分配在图像上的空间，避免超出边界
            textMesh.rectTransform.sizeDelta = new Vector2(10, 10);

            // 设置排序顺序为可视化平面之上
            textMesh.sortingOrder = 1;
        }
    }

    /// <summary>
    /// Must run after ListPoint is filled. A zero-length sites buffer cannot be created when the
    /// list is empty.
    /// </summary>
    public void GenerateVoronoi()
    {
        bounds = new Bounds(Vector3.zero, new Vector3(100, 0, 100)); // 定义边界框的范围
        // A 100 x 100 box at a ResolutionScale of 10 gives a 1000 x 1000 texture.
        resolution = new Vector2Int(Mathf.CeilToInt(bounds.size.x * ResolutionScale),
            Mathf.CeilToInt(bounds.size.z * ResolutionScale)); // 计算输出分辨率

        if (visPlane == null) // 如果没有指定可视化平面，创建一个新的平面
        {
            visPlane = GameObject.CreatePrimitive(PrimitiveType.Plane);
        }

        visPlane.name = "VisPlane 3333333333"; // 设置平面名称
        meshRenderer = visPlane.GetComponent<MeshRenderer>(); // 获取 MeshRenderer
        meshRenderer.transform.position = bounds.center; // 设置平面位置
        meshRenderer.transform.rotation = Quaternion.Euler(0, 0, 0); // 设置平面旋转

        // Unity's plane primitive is 10 units across, so scaling by extents / 5 makes it match the
        // bounds size. For example, an extent of 50 gives a scale of 10, which is 100 units.
        Vector3 scale = new Vector3(bounds.extents.x, 1, bounds.extents.z) / 5f; // 设置平面缩放
        meshRenderer.transform.localScale = scale;

        // mat is still unassigned at this point on the first call, because it is created a few
        // lines below.
        meshRenderer.GetComponent<MeshRenderer>().sharedMaterial = mat; // 设置材质

        areaLabels = new int[resolution.x * resolution.y]; // 初始化区域标签数组
        pixelToRender = new Color[resolution.x * resolution.y]; // 初始化像素颜色数组
        tex = new Texture2D(resolution.x, resolution.y, TextureFormat.RGBA32, false); // 创建纹理
        mat = new Material(Shader.Find("Unlit/VoronoiDiagram")); // 加载材质
        meshRenderer.sharedMaterial = mat; // 设置材质
        meshRenderer.GetComponent<MeshRenderer>().material.mainTexture = tex; // 将纹理应用到材质

        // 创建 ComputeBuffer，用于在 GPU 和 CPU 之间传递数据
        areaLabelsBuffer = new ComputeBuffer(areaLabels.Length, sizeof(int)); // 存储区域标签
        sitesBuffer = new ComputeBuffer(ListPoint.Count, sizeof(float) * 3); // 存储离散点位置
        pixelToRenderBuffer = new ComputeBuffer(pixelToRender.Length, sizeof(float) * 4); // 存储像素颜色

        // 启动计算着色器，计算 Voronoi 图
        areaLabelsBuffer.SetData(areaLabels);
        sitesBuffer.SetData(ListPoint.ToArray());
        pixelToRenderBuffer.SetData(pixelToRender);

        kernel = voronoiComputeShader.FindKernel("CSMain");
        voronoiComputeShader.SetBuffer(kernel, "areaLabels", areaLabelsBuffer); // 设置区域标签缓冲区
        voronoiComputeShader.SetBuffer(kernel, "sites", sitesBuffer); // 设置离散点缓冲区
        voronoiComputeShader.SetBuffer(kernel, "pixelToRender", pixelToRenderBuffer); // 设置像素颜色缓冲区
        voronoiComputeShader.SetInt("resolutionWidth", resolution.x); // 设置分辨率宽度
        voronoiComputeShader.SetInt("resolutionHeight", resolution.y); // 设置分辨率高度

        // Thread groups are width / 8 by height / 8, so when the resolution is not a multiple of 8
        // the remainder pixels are not dispatched.
        voronoiComputeShader.Dispatch(kernel, resolution.x / 8, resolution.y / 8, 1); // 启动计算着色器

        // 从 GPU 获取计算结果
        areaLabelsBuffer.GetData(areaLabels);
        pixelToRenderBuffer.GetData(pixelToRender);

        // 将计算结果渲染到纹理并显示到平面上
        tex.SetPixels(pixelToRender);
        tex.Apply();

        // 释放 ComputeBuffer 资源
        areaLabelsBuffer.Release();
        sitesBuffer.Release();
        pixelToRenderBuffer.Release();

        CreateTextInEachZone(); // 统计每个区域的面积并在中心点显示文本
    }
}
