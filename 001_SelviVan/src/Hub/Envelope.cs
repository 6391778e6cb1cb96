using System.Text.Json.Nodes;

namespace SelviVan.Hub;

/// <summary>
/// What can be read of a sealed hub reply without opening it: its session token, and base64url
/// signature bytes.
/// </summary>
public static class Envelope
{
    public const string Token = "token";

    /// <summary>The session token the envelope carries; empty when it carries none.</summary>
    public static string TokenOf(JsonObject envelope) =>
        envelope[Token] is JsonValue v && v.TryGetValue<string>(out var s) ? s : "";

    /// <summary>Base64url (RFC 4648 §5, padding optional) to bytes.</summary>
    public static byte[] FromB64Url(string text)
    {
        var s = text.Trim().Replace('-', '+').Replace('_', '/');
        return Convert.FromBase64String(s.PadRight(s.Length + (4 - s.Length % 4) % 4, '='));
    }
}
