using System.Text.Json.Nodes;

namespace SelviVan.Hub;

/// <summary>
/// Where the hub is, and what opens what it seals. The address is a setting
/// (<see cref="HubEnv"/>); the hub's keys are not part of this build.
/// </summary>
public sealed class HubConfig(string baseUrl)
{
    public const string HubEnv = "IXTAVEL_HUB";
    const string DefaultUrl = "http://127.0.0.1:8790";

    /// <summary>Read from the setting on each use, so a changed setting takes effect.</summary>
    public static HubConfig Current =>
        new(Environment.GetEnvironmentVariable(HubEnv) is { Length: > 0 } url ? url : DefaultUrl);

    public string BaseUrl { get; } = baseUrl;

    /// <summary>The page where a plan is bought, when the licence names none.</summary>
    public static string BuyPage => Current.BaseUrl.TrimEnd('/') + "/buy";

    /// <summary>
    /// The key release manifests must verify under. No release key is part of this build: this is
    /// a valid P-256 point whose x is SHA-256("IxtaVel: no release key"), so no private key for it
    /// is known and every signature is refused.
    /// </summary>
    public const string ReleasePublicKeyPem = """
        -----BEGIN PUBLIC KEY-----
        MFkwEwYHKoZIzj0CAQYIKoZIzj0DAQcDQgAEm9+WY4dAwUFj+3kYamWcg9lyIHng
        QcXo/Cz7lVUPLycMwkCILAimNc8h1JD8ZVhw9EKDCdCydPBx6kx3tdrIhQ==
        -----END PUBLIC KEY-----
        """;

    /// <summary>
    /// The contents of a sealed envelope (session, ticket, plan), or null when it does not open.
    /// Envelopes are sealed with the hub's key, which this build does not hold, so none opens.
    /// </summary>
    public JsonObject? Open(JsonObject envelope) => null;
}
