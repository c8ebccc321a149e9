using System;

/// <summary>What a file pick asks for: the file extension, and jkv, an option sent with it (0 in every call).</summary>
public class FetchRequest
{
    public string extension;
    public int jkv;
}

/// <summary>
/// Picks a file and hands its path on. The pick is one line of standard input, asked for with the
/// requested extension; an empty line or the end of the input cancels it, and nothing is handed on.
/// </summary>
public class RequestFetcher
{
    public void PickFile(FetchRequest request, Action<string> onPicked)
    {
        Console.WriteLine("Pick a ." + request.extension + " file:");
        string path = Console.In.ReadLine();
        if (!string.IsNullOrWhiteSpace(path))
        {
            onPicked(path.Trim());
        }
    }
}
