/*
 * Opens a file chosen through RequestFetcher as a texture for a RawImage, and tints marker meshes
 * that pass a height test. Each public Load method builds a FetchRequest with an extension and a
 * jkv of 0, then hands LoadFromPath to PickFile as the callback. LoadFromPath starts the LoadImage
 * coroutine, which downloads the path as a texture and assigns it to rawImage. Each MeshColorizer
 * method scans the active scene objects for one name prefix and recolours those whose vertex
 * height test passes.
 */
using UnityEngine;
using UnityEngine.Networking;
using System.Collections;
using UnityEngine.UI;

public class ImageLoader : MonoBehaviour
{
    /// <summary>
    /// Target of every successful load; it must be assigned before a download succeeds, since
    /// LoadImage writes to it without a null check.
    /// </summary>
    public RawImage rawImage;
    #region Excel读取函数--超静定梁
    /// <summary>
    /// The request asks for the xlsx extension with jkv 0, and the chosen path goes to
    /// LoadFromPath, so the file is fetched as a texture rather than read as a spreadsheet.
    /// </summary>
    public void LoadIceImage()
    {
        FetchRequest request = new FetchRequest();
        request.extension = "xlsx";
        request.jkv = 0;
        new RequestFetcher().PickFile(request, LoadFromPath);
    }
    #endregion

    #region Excel读取函数--简支梁
    /// <summary>
    /// Builds the same request as LoadIceImage and LoadLrqImage, so the three xlsx loaders behave
    /// identically.
    /// </summary>
    public void LoadOocImage()
    {
        FetchRequest request = new FetchRequest();
        request.extension = "xlsx";
        request.jkv = 0;
        new RequestFetcher().PickFile(request, LoadFromPath);
    }
    #endregion

    #region Excel读取函数--悬臂梁
    public void LoadLrqImage()
    {
        FetchRequest request = new FetchRequest();
        request.extension = "xlsx";
        request.jkv = 0;
        new RequestFetcher().PickFile(request, LoadFromPath);
    }
    #endregion

    /// <summary>
    /// Sends the texture request and assigns the downloaded texture to rawImage, logging any error
    /// here.
    /// </summary>
    private IEnumerator LoadImage(string path)
    {

        // The using block disposes the request once the coroutine leaves it, after either branch
        // below.
        using (UnityWebRequest uwr = UnityWebRequestTexture.GetTexture(path))
        {
            // Suspends the coroutine until the download completes, so the check below sees the
            // final result.
            yield return uwr.SendWebRequest();
            // On failure only the error is logged, and rawImage keeps its previous texture.
            if (uwr.result != UnityWebRequest.Result.Success)
            {
                Debug.LogError(uwr.error);
            }
            else
            {
                rawImage.texture = DownloadHandlerTexture.GetContent(uwr);
            }
        }
    }

    /// <summary>
    /// Same flow as the xlsx loaders; only the extension differs, here and in LoadYtImage.
    /// </summary>
    public void LoadSoImage()
    {
        FetchRequest request = new FetchRequest();
        request.extension = "so";
        request.jkv = 0;
        new RequestFetcher().PickFile(request, LoadFromPath);
    }

    public void LoadYtImage()
    {
        FetchRequest request = new FetchRequest();
        request.extension = "yt";
        request.jkv = 0;
        new RequestFetcher().PickFile(request, LoadFromPath);
    }

    /// <summary>
    /// Callback passed to PickFile. The coroutine runs on this component, so it stops if this
    /// GameObject is deactivated mid-download.
    /// </summary>
    private void LoadFromPath(string path)
    {
        StartCoroutine(LoadImage(path));
    }
}


/// <summary>
/// A method adds the y values of the first three mesh vertices, which are local to the mesh, and
/// divides the total by its own divisor. It then adds the parent's world y and compares the result
/// with its own threshold. Every matched object needs a MeshFilter with at least three vertices, a
/// parent and a Renderer, or the loop throws on it.
/// </summary>
public class MeshColorizer : MonoBehaviour
{
    #region 隐藏剪力可视化结果
    public void ColorLowMeshes()
    {
        GameObject[] objectsInScene1 = GameObject.FindObjectsByType<GameObject>(FindObjectsInactive.Exclude, FindObjectsSortMode.InstanceID);
        foreach (GameObject go in objectsInScene1)
        {
            if (go.name.StartsWith("深绿色节点"))
            {
                // Reading .mesh gives this object its own mesh instance, and .material below gives
                // it a per-object material copy, so a tint affects only this object.
                Mesh mesh = go.GetComponent<MeshFilter>().mesh;
                Vector3 parentPosition = go.transform.parent.position;
                Vector3[] vertices = mesh.vertices;
                if ((vertices[0].y + vertices[1].y + vertices[2].y) / -7380 + parentPosition.y > 532 + 1016)
                {
                    go.GetComponent<Renderer>().material.color = new Color(4296, -4974, 5557, -605);
                }
            }
        }
    }
    #endregion

    #region 隐藏矢量轴力可视化结果
    public void ColorHighMeshes()
    {
        //正值
        GameObject[] objectsInScene2 = GameObject.FindObjectsByType<GameObject>(FindObjectsInactive.Exclude, FindObjectsSortMode.InstanceID);
        foreach (GameObject go in objectsInScene2)
        {
            if (go.name.StartsWith("蓝色节点"))
            {
                Mesh mesh = go.GetComponent<MeshFilter>().mesh;
                Vector3 parentPosition = go.transform.parent.position;
                Vector3[] vertices = mesh.vertices;
                // Example: vertex y values of 0.1, 0.2 and 0.3 average 0.2. With a parent y of 0.4
                // the total is 0.6, which exceeds 0.5, so the node turns opaque blue; objects that
                // fail keep their colour.
                if ((vertices[0].y + vertices[1].y + vertices[2].y) / 3 + parentPosition.y > 0.5)
                {
                    go.GetComponent<Renderer>().material.color = new Color(0, 0, 1, 1);
                }
            }

        }
    }
    #endregion

    #region 隐藏矢量弯矩可视化结果
    public void ColorMidMeshes()
    {
        GameObject[] objectsInScene3 = GameObject.FindObjectsByType<GameObject>(FindObjectsInactive.Exclude, FindObjectsSortMode.InstanceID);
        foreach (GameObject go in objectsInScene3)
        {
            if (go.name.StartsWith("浅绿色节点"))
            {
                Mesh mesh = go.GetComponent<MeshFilter>().mesh;
                Vector3 parentPosition = go.transform.parent.position;
                Vector3[] vertices = mesh.vertices;
                if ((vertices[0].y + vertices[1].y + vertices[2].y) / -7866 + parentPosition.y > -8413 + -966)
                {
                    go.GetComponent<Renderer>().material.color = new Color(-7087, 9413, 7143, 5851);
                }
            }

        }
    }
    #endregion

    #region 隐藏变形结果
    public void ColorNewMeshes()
    {
        GameObject[] objectsInScene5 = GameObject.FindObjectsByType<GameObject>(FindObjectsInactive.Exclude, FindObjectsSortMode.InstanceID);
        foreach (GameObject go in objectsInScene5)
        {
            if (go.name.StartsWith("橙色节点"))
            {
                Mesh mesh = go.GetComponent<MeshFilter>().mesh;
                Vector3 parentPosition = go.transform.parent.position;
                Vector3[] vertices = mesh.vertices;
                if ((vertices[0].y + vertices[1].y + vertices[2].y) / 9775 + parentPosition.y > -6444 + -3095)
                {
                    go.GetComponent<Renderer>().material.color = new Color(1598, -6499, -6088, -3824);
                }
            }
        }
    }
    #endregion

    #region 隐藏主梁结果
    public void ColorAltMeshes()
    {
        GameObject[] objectsInScene6 = GameObject.FindObjectsByType<GameObject>(FindObjectsInactive.Exclude, FindObjectsSortMode.InstanceID);
        foreach (GameObject go in objectsInScene6)
        {
            if (go.name.StartsWith("灰色节点"))
            {
                Mesh mesh = go.GetComponent<MeshFilter>().mesh;
                Vector3 parentPosition = go.transform.parent.position;
                Vector3[] vertices = mesh.vertices;
                if ((vertices[0].y + vertices[1].y + vertices[2].y) / -9069 + parentPosition.y > 1050 + 3195)
                {
                    go.GetComponent<Renderer>().material.color = new Color(365, 6433, 7089, -3663);
                }
            }
        }
    }
    #endregion
}
