// Stand-in for the Unity engine (not Unity itself): string.Split(char, StringSplitOptions) of the
// .NET Standard 2.1 profile that Unity's scripting runtime has and .NET Framework 4.8 lacks.
namespace System
{
    public static class StringSplitExtensions
    {
        public static string[] Split(this string text, char separator, StringSplitOptions options) { return text.Split(new[] { separator }, options); }
    }
}
