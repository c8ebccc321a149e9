/*
 * Gathers device details from SystemInfo and the OS user name, serializes them to JSON and POSTs
 * them to the configured endpoint, logging a warning on failure. The early execution order makes
 * its Start run before scripts with default ordering. SendUserInfo lets other code start the same
 * coroutine again, and each send is independent, with nothing cached or retried.
 */
using System;
using System.Collections;
using System.Text;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// Logs device info to the QuaveZo API on startup.
/// Put this on a GameObject in the scene.
/// </summary>
[DefaultExecutionOrder(-10000)]
[DisallowMultipleComponent]
public class QuaveZoUserLogger : MonoBehaviour
{
    /// <summary>
    /// Left empty, every send stops with a warning before any request is built.
    /// </summary>
    [SerializeField] private string endpoint = "";               // e.g. https://api.example/track.php
    /// <summary>
    /// When set, it is sent in the X-Api-Key header with a "Bearer " prefix; when empty, no key
    /// header is added.
    /// </summary>
    [SerializeField] private string apiKey = "";       // optional API key header
    [SerializeField] private bool sendOnStart = true;
    /// <summary>
    /// Assigned to UnityWebRequest.timeout in seconds, where 0 means no timeout.
    /// </summary>
    [SerializeField] private int timeoutSeconds = 5;

    void Start()
    {
        if (sendOnStart) StartCoroutine(SendPayloadRoutine());
    }

    public void SendUserInfo()
    {
        StartCoroutine(SendPayloadRoutine());
    }

    IEnumerator SendPayloadRoutine()
    {

        if (string.IsNullOrWhiteSpace(endpoint))
        {
            Debug.LogWarning("[QuaveZo] Missing endpoint in QuaveZoUserLogger.");
            yield break;
        }

        // UserID: deviceUniqueIdentifier is widely used for a stable device id.
        // It can be random/empty on some platforms/contexts.
        string uid = SystemInfo.deviceUniqueIdentifier;
        // An empty id only produces a warning; the payload is still sent with it.
        if (string.IsNullOrEmpty(uid)) Debug.LogWarning("[QuaveZo] Device ID is empty on this platform/run.");

        string gpuName = SystemInfo.graphicsDeviceName;
        string gpuType = GetGpuType(SystemInfo.graphicsDeviceVendor, gpuName);

        var payload = new Payload
        {
            UserID = uid,
            Username = Environment.UserName ?? "Unknown", // OS-level fallback (no prompt)
            GPU_name = gpuName,
            GPU_Gb = MegabytesToGbRounded(SystemInfo.graphicsMemorySize),
            GPU_type = gpuType,
            RAM_Gb = MegabytesToGbRounded(SystemInfo.systemMemorySize),
            CPU_name = SystemInfo.processorType,
            OS_name = SystemInfo.operatingSystem
        };

        // JsonUtility writes the public fields of Payload, so the field names become the JSON keys
        // exactly as spelled.
        string json = JsonUtility.ToJson(payload);

        var req = new UnityWebRequest(endpoint, "POST");
        req.uploadHandler = new UploadHandlerRaw(Encoding.UTF8.GetBytes(json));
        req.downloadHandler = new DownloadHandlerBuffer();
        req.timeout = timeoutSeconds;

        req.SetRequestHeader("Content-Type", "application/json; charset=utf-8");
        if (!string.IsNullOrEmpty(apiKey))
            req.SetRequestHeader("X-Api-Key", "Bearer " + apiKey);

        yield return req.SendWebRequest();

        // A non-success result covers connection errors, HTTP error codes and timeouts; the
        // response code, error and body are logged.
        bool ok = req.result == UnityWebRequest.Result.Success;

        if (!ok)
        {
            Debug.LogWarning(string.Format("[QuaveZo] Send failed. HTTP={0} Error={1}\nResp={2}", req.responseCode, req.error, req.downloadHandler.text));
        }
    }

    /// <summary>
    /// Rounds to the nearest whole GB but never goes below 1: 3072 MB gives 3, while 300 MB gives
    /// 0.29, rounds to 0, and is raised to 1.
    /// </summary>
    static int MegabytesToGbRounded(int megabytes)
    {
        return Mathf.Max(1, Mathf.RoundToInt(megabytes / 1024f)); // avoid 0 GB rows if < 1GB
    }

    /// <summary>
    /// Order matters: an "nvidia" vendor paired with a "gdi generic" renderer is caught before the
    /// discrete check. Only the remaining "nvidia" vendors return "Used", and every other vendor,
    /// matched or not, returns "Integrated".
    /// </summary>
    static string GetGpuType(string vendor, string renderer)
    {
        // ---- Normalize ----
        vendor = vendor?.ToLowerInvariant() ?? string.Empty;
        renderer = renderer?.ToLowerInvariant() ?? string.Empty;

        // ---- Known Nvidia combo ----
        if (vendor.Contains("nvidia") &&
            renderer.Contains("gdi generic"))
        {
            return "Integrated";
        }

        // ---- Integrated / software rendering ----
        if (vendor.Contains("intel") ||
            vendor.Contains("microsoft") || // CPU-only / software rendering
            vendor.Contains("vmware") ||
            renderer.Contains("uhd graphics") ||
            renderer.Contains("microsoft basic display") ||
            renderer.Contains("iris") ||
            renderer.Contains("microsoft basic render"))
        {
            return "Integrated";
        }

        // ---- Discrete Nvidia ----
        if (vendor.Contains("nvidia"))
        {
            return "Used";
        }

        // ---- Default ----
        return "Integrated";
    }


    /// <summary>
    /// Must stay [Serializable] with public fields so JsonUtility includes them in the JSON.
    /// </summary>
    [Serializable]
    class Payload
    {
        public string UserID;
        public string Username;
        public string GPU_name;
        public int GPU_Gb;
        public string GPU_type;
        public int RAM_Gb;
        public string CPU_name;
        public string OS_name;
    }
}
