/*
 * Paints colored points onto a square RenderTexture with a compute kernel and shows the result on
 * a plane spawned from a prefab. RenderPointTexture maps each vertex's x and z into pixel
 * coordinates across the points' bounding box, uploads those coordinates and the colors, and
 * dispatches the kernel. It then hands the texture to Creatdenseintegersurface, which places and
 * scales a plane over the same box and copies the texture into a CPU-readable Texture2D for the
 * plane's material. The RenderTexture is released once the plane holds its copy.
 */
using UnityEngine;

public class DebugPlaneRenderer : MonoBehaviour
{
    public GameObject debugPlanePrefab;
    /// <summary>
    /// A world-space distance that RenderPointTexture converts to pixels, using the larger side of
    /// the bounding box.
    /// </summary>
    public float maxDistance;
    public void RenderPointTexture(Vector3[] vertice_a, Color[] res, GameObject _plane, ComputeShader dainyuuShader, int resolution, string TarName, float PlaneSize, Transform _parent)
    {
        // Each vertex pairs with the color at the same index, so unequal lengths are rejected
        // before any GPU work starts.
        if (vertice_a.Length != res.Length)
        {
            Debug.LogError(AppText.LabelStrings.bip());
            return;
        }
        float minX = float.MaxValue;
        float maxX = float.MinValue;
        float minZ = float.MaxValue;
        float maxZ = float.MinValue;
        foreach (var vertex in vertice_a)
        {
            if (vertex.x < minX) minX = vertex.x;
            if (vertex.x > maxX) maxX = vertex.x;
            if (vertex.z < minZ) minZ = vertex.z;
            if (vertex.z > maxZ) maxZ = vertex.z;
        }
        // A flat extent in x or z is widened to one unit so the divisions below never divide by
        // zero.
        if (Mathf.Approximately(maxX, minX)) maxX = minX + 1f;
        if (Mathf.Approximately(maxZ, minZ)) maxZ = minZ + 1f;
        var uvs = new Vector2[vertice_a.Length];
        float rangeX = maxX - minX;
        float rangeZ = maxZ - minZ;
        // Applies the same units-to-pixels ratio, taken from the larger extent, to maxDistance;
        // e.g. maxDistance 2, extents 10 by 5 and resolution 257 give 2 / 10 * 256 = 51.2 pixels.
        float circleCalLength = maxDistance / Mathf.Max(rangeX, rangeZ) * (resolution - 1);
        for (int i = 0; i < vertice_a.Length; i++)
        {
            // u and v run from 0 to resolution - 1, so the box edges land on the first and last
            // pixels; e.g. an x halfway across with resolution 257 gives u = 128. Each axis uses
            // its own extent, so a non-square box is stretched to fill the square texture.
            float u = (vertice_a[i].x - minX) / (maxX - minX) * (resolution - 1);
            float v = (vertice_a[i].z - minZ) / (maxZ - minZ) * (resolution - 1);
            uvs[i] = new Vector2(u, v);
        }
        RenderTexture renderTexture = new RenderTexture(resolution, resolution, 0, RenderTextureFormat.ARGB32);
        // Random write has to be enabled before Create so that the kernel can write into the
        // texture.
        renderTexture.enableRandomWrite = true;
        renderTexture.Create();
        // The texture is made active briefly so it can be cleared to transparent black; pixels the
        // kernel does not write stay empty.
        RenderTexture.active = renderTexture;
        GL.Clear(true, true, new UnityEngine.Color(0, 0, 0, 0));
        RenderTexture.active = null;
        int xy_data_int = dainyuuShader.FindKernel(AppText.LabelStrings.biq());
        dainyuuShader.SetTexture(xy_data_int, AppText.LabelStrings.bir(), renderTexture);
        dainyuuShader.SetInt(AppText.LabelStrings.bis(), resolution);
        dainyuuShader.SetInt(AppText.LabelStrings.bit(), uvs.Length);
        dainyuuShader.SetFloat(AppText.LabelStrings.biu(), circleCalLength);
        ComputeBuffer resultsBuffer = new ComputeBuffer(uvs.Length, sizeof(float) * 2); // 各要素にfloat[2]が必要
        resultsBuffer.SetData(uvs);
        dainyuuShader.SetBuffer(xy_data_int, AppText.LabelStrings.biv(), resultsBuffer);
        // Color is four floats, which matches the 16-byte stride.
        ComputeBuffer resultBuffer = new ComputeBuffer(res.Length, sizeof(float) * 4);
        resultBuffer.SetData(res);
        dainyuuShader.SetBuffer(xy_data_int, AppText.LabelStrings.biw(), resultBuffer);
        // Uses resolution / 16 groups per axis with integer division; e.g. 256 gives 16 by 16
        // groups and 250 gives 15 by 15.
        dainyuuShader.Dispatch(xy_data_int, resolution / 16, resolution / 16, 1);
        // Must run before the release below, because the plane copies its pixels from
        // renderTexture.
        Creatdenseintegersurface(renderTexture, minX, maxX, minZ, maxZ, PlaneSize, TarName, _parent);
        resultsBuffer.Release();
        resultBuffer.Release();
        renderTexture.Release();
        Destroy(renderTexture);
        renderTexture = null;
    }
    void Creatdenseintegersurface(UnityEngine.RenderTexture renderTexture, float minX, float maxX, float minZ, float maxZ, float _h, string name, Transform parent)
    {
        if (debugPlanePrefab == null)
        {
            Debug.LogError(AppText.LabelStrings.bjb());
            return;
        }
        // The plane is centered on the box at height _h and turned 180 degrees about y.
        Vector3 center = new Vector3((minX + maxX) / 2, _h, (minZ + maxZ) / 2);
        GameObject plane = Instantiate(debugPlanePrefab, center, Quaternion.Euler(0, 180, 0));
        plane.name = name;
        plane.layer = LayerMask.NameToLayer(AppText.LabelStrings.bjc());
        // Dividing by 10 lets a plane that is 10 units across at scale 1, such as Unity's built-in
        // plane, span the box; e.g. a 30 by 20 box gives a scale of 3 by 2.
        float xDis = (maxX - minX) / 10f;
        float zDis = (maxZ - minZ) / 10f;
        plane.transform.localScale = new Vector3(xDis, 1, zDis);
        // By default SetParent keeps the world position, so the plane stays over the box whatever
        // the parent's transform is.
        plane.transform.SetParent(parent.transform);
        Renderer planeRenderer = plane.GetComponent<Renderer>();
        if (planeRenderer != null)
        {
            // Reading .material gives this renderer its own material instance, so changing the
            // texture leaves the prefab's shared material untouched.
            Material mat = planeRenderer.material;
            if (mat == null)
            {
                mat = new Material(Shader.Find(AppText.LabelStrings.vy()));
                planeRenderer.material = mat;
            }
            mat.mainTexture = renderTexture; // RenderTextureをテクスチャとして設定
            // ReadPixels copies from the active render target into a Texture2D, and the material
            // then points at this copy, which outlives the caller's release of the RenderTexture.
            Texture2D readableTexture = new Texture2D(renderTexture.width, renderTexture.height, TextureFormat.RGBA32, false);
            RenderTexture.active = renderTexture;
            readableTexture.ReadPixels(new Rect(0, 0, renderTexture.width, renderTexture.height), 0, 0);
            readableTexture.Apply();
            RenderTexture.active = null;
            mat.mainTexture = readableTexture; // テクスチャをマテリアルに設定
        }
        else Debug.LogError(AppText.LabelStrings.bjd());
    }
}
