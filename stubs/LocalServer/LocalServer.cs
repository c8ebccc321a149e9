// Stand-in for the program's web services, listening on this machine only (a loopback prefix such as
// http://127.0.0.1:8765/). It prints every request it gets and answers each one with the licence
// server's refusal, {"status":"denied","days":0}: no licence is ever granted here.
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;

public static class LocalServer
{
    public const string Refusal = "{\"status\":\"denied\",\"days\":0}";

    public static HttpListener Start(string prefix)
    {
        var listener = new HttpListener();
        listener.Prefixes.Add(prefix);
        listener.Start();
        new Thread(() => Serve(listener)) { IsBackground = true }.Start();
        return listener;
    }

    static void Serve(HttpListener listener)
    {
        while (listener.IsListening)
        {
            HttpListenerContext context;
            try { context = listener.GetContext(); }
            catch (Exception) { return; }
            string body;
            using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8)) body = reader.ReadToEnd();
            Console.WriteLine("[local server] " + context.Request.HttpMethod + " " + context.Request.Url.AbsolutePath + " " + body);
            byte[] answer = Encoding.UTF8.GetBytes(Refusal);
            context.Response.ContentType = "application/json";
            context.Response.OutputStream.Write(answer, 0, answer.Length);
            context.Response.Close();
        }
    }
}
