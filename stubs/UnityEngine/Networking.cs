// Stand-in for the Unity engine (not Unity itself): UnityWebRequest doing real HTTP with System.Net (local
// files read from disk),
// and JsonUtility handing on to Newtonsoft.Json. SendWebRequest completes the request at once; the
// coroutine that yields it resumes in the next frame.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using Newtonsoft.Json;

namespace UnityEngine
{
    public static class JsonUtility
    {
        /// <summary>
        /// Newtonsoft also writes public properties. Unity's JsonUtility serializes fields only.
        /// </summary>
        public static string ToJson(object obj) { return JsonConvert.SerializeObject(obj); }
        public static T FromJson<T>(string json) { return JsonConvert.DeserializeObject<T>(json); }
    }
}

namespace UnityEngine.Networking
{
    public class UnityWebRequestAsyncOperation : YieldInstruction
    {
        /// <summary>
        /// Always true, because SendWebRequest in this stub finishes the request before returning.
        /// In Unity it stays false until the transfer ends.
        /// </summary>
        public bool isDone { get { return true; } }
    }

    public class UploadHandler : IDisposable
    {
        internal byte[] payload;
        public void Dispose() { }
    }
    public class UploadHandlerRaw : UploadHandler
    {
        public UploadHandlerRaw(byte[] data) { payload = data; }
    }

    public class DownloadHandler : IDisposable
    {
        internal byte[] bytes = new byte[0];
        public byte[] data { get { return bytes; } }
        public string text { get { return Encoding.UTF8.GetString(bytes); } }
        internal virtual void Receive(byte[] received) { bytes = received; }
        internal virtual void Abort() { }
        public void Dispose() { }
    }
    public class DownloadHandlerBuffer : DownloadHandler { }
    public class DownloadHandlerFile : DownloadHandler
    {
        readonly string path;
        public bool removeFileOnAbort;
        public DownloadHandlerFile(string path) { this.path = path; }
        internal override void Receive(byte[] received) { bytes = received; File.WriteAllBytes(path, received); }
        internal override void Abort() { if (removeFileOnAbort && File.Exists(path)) File.Delete(path); }
    }

    public class UnityWebRequest : IDisposable
    {
        public enum Result { InProgress, Success, ConnectionError, ProtocolError, DataProcessingError }

        public string url, method = "GET";
        public UploadHandler uploadHandler;
        public DownloadHandler downloadHandler;
        public int timeout;
        public Result result { get; private set; }
        public string error { get; private set; }
        public long responseCode { get; private set; }
        readonly Dictionary<string, string> requestHeaders = new Dictionary<string, string>();
        WebHeaderCollection responseHeaders;

        public UnityWebRequest(string url) { this.url = url; }
        public UnityWebRequest(string url, string method) { this.url = url; this.method = method; }

        /// <summary>
        /// No Content-Type header is set in this stub. Unity sets application/x-www-form-urlencoded
        /// for this request.
        /// </summary>
        public static UnityWebRequest PostWwwForm(string uri, string form)
        {
            return new UnityWebRequest(uri, "POST")
            {
                uploadHandler = new UploadHandlerRaw(Encoding.UTF8.GetBytes(form)),
                downloadHandler = new DownloadHandlerBuffer()
            };
        }

        public void SetRequestHeader(string name, string value) { requestHeaders[name] = value; }
        public string GetResponseHeader(string name) { return responseHeaders == null ? null : responseHeaders[name]; }

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            try
            {
                if (!url.StartsWith("http", StringComparison.OrdinalIgnoreCase))
                {
                    // A local file (a file:// URI or a path) is read for GET only; any other method
                    // fails as an unreachable server does.
                    if (method != "GET") throw new WebException("Cannot " + method + " to a local file: " + url);
                    downloadHandler?.Receive(File.ReadAllBytes(url.StartsWith("file:", StringComparison.OrdinalIgnoreCase) ? new Uri(url).LocalPath : url));
                    result = Result.Success;
                    return new UnityWebRequestAsyncOperation();
                }
                var http = (HttpWebRequest)WebRequest.Create(url);
                http.Method = method;
                if (timeout > 0) http.Timeout = timeout * 1000;
                foreach (var h in requestHeaders)
                    if (h.Key.Equals("Content-Type", StringComparison.OrdinalIgnoreCase)) http.ContentType = h.Value; else http.Headers[h.Key] = h.Value;
                if (uploadHandler != null && uploadHandler.payload != null)
                    using (var body = http.GetRequestStream()) body.Write(uploadHandler.payload, 0, uploadHandler.payload.Length);
                HttpWebResponse response;
                try { response = (HttpWebResponse)http.GetResponse(); }
                catch (WebException ex) when (ex.Response is HttpWebResponse failed) { response = failed; }
                using (response)
                using (var stream = response.GetResponseStream())
                using (var buffer = new MemoryStream())
                {
                    stream.CopyTo(buffer);
                    responseCode = (long)response.StatusCode;
                    responseHeaders = response.Headers;
                    if (responseCode >= 400) { result = Result.ProtocolError; error = "HTTP/1.1 " + responseCode + " " + response.StatusDescription; }
                    else result = Result.Success;
                    downloadHandler?.Receive(buffer.ToArray());
                }
            }
            catch (Exception ex)
            {
                result = Result.ConnectionError;
                error = ex.Message;
                downloadHandler?.Abort();
            }
            return new UnityWebRequestAsyncOperation();
        }

        public void Dispose() { }
    }
}
