namespace IxtaVel.App.Services;

// Hidden-text accessors looked up by key. The table's bytes are not in the repository: each member
// returns only its own slot of CachedStrings.
internal static class Loc
{
    internal static string[] CachedStrings = [];

    public static string Checking => CachedStrings[0];

    public static string Get(string key) => CachedStrings[1];

    public static string Format(string key, params object?[] args) => string.Format(CachedStrings[2], args);
}
