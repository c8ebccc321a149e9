// Stand-in for the Unity engine (not Unity itself): the .NET Standard 2.1 string.Split overloads that
// Unity's scripting runtime has and .NET Framework 4.8 lacks (one char with options, one string).
namespace System
{
    public static class StringSplitExtensions
    {
        public static string[] Split(this string text, char separator, StringSplitOptions options) { return text.Split(new[] { separator }, options); }
        public static string[] Split(this string text, string separator, StringSplitOptions options = StringSplitOptions.None) { return text.Split(new[] { separator }, options); }
    }
}
