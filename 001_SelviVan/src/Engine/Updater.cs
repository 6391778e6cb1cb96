using System.Diagnostics;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;
using SelviVan.Hub;
using SelviVan.Plan;

namespace SelviVan.Engine;

/// <summary>
/// An update, as the release manifest describes it.
/// </summary>
public sealed record UpdateInfo(
    string Version, string Date, string Notes, string Url, string Sha256, long Size, string Minimum);

/// <summary>
/// Fetching, verifying and applying an update, as the GUI drives it. The downloaded bytes
/// must match the manifest's checksum before they are run.
/// </summary>
public static class Updater
{
    /// <summary>
    /// Either string failing to parse gives false. A one-part string such as "2" does not parse.
    /// Missing components compare as lower, so 1.2.0 counts as newer than 1.2.
    /// </summary>
    public static bool IsNewer(string version, string current) =>
        Version.TryParse(version, out var v) && Version.TryParse(current, out var c) && v > c;

    /// <summary>
    /// Reads the release manifest. When a release public key is given, the manifest must
    /// verify under it; without one the manifest is read as it stands.
    /// </summary>
    public static UpdateInfo Parse(string json, string releasePublicKeyPem)
    {
        var o = PlanJson.ParseObject(json);
        if (o["type"]?.GetValue<string>() != UpdateManifest.Type)
            throw new InvalidDataException("The update manifest describes another file.");
        // A signature is required in every case, even when no key is given to check it against.
        var signatureB64 = PlanDoc.Str(o, "signature") ?? throw new InvalidDataException("The update manifest is unsigned.");

        if (!string.IsNullOrEmpty(releasePublicKeyPem))
        {
            using var key = ECDsa.Create(ECCurve.NamedCurves.nistP256);
            key.ImportFromPem(releasePublicKeyPem);
            // The signature is base64url. It is checked over the canonical bytes with SHA-256.
            if (!key.VerifyData(CanonicalBytes(o), Envelope.FromB64Url(signatureB64), HashAlgorithmName.SHA256))
                throw new InvalidDataException("The update manifest's signature does not verify — the file was edited, or was signed by another key.");
        }

        return new UpdateInfo(
            PlanDoc.Str(o, "version") ?? "",
            PlanDoc.Str(o, "date") ?? "",
            PlanDoc.Str(o, "notes") ?? "",
            PlanDoc.Str(o, "url") ?? "",
            PlanDoc.Str(o, "sha256") ?? "",
            (long)(o["size"]?.GetValue<double>() ?? 0),
            PlanDoc.Str(o, "minimum") ?? UpdateManifest.MinimumAny);
    }

    /// <summary>
    /// What the release key signed into a manifest: the same JSON rendered without its own
    /// signature, top-level keys in ordinal order.
    /// </summary>
    public static byte[] CanonicalBytes(JsonObject o)
    {
        var copy = new JsonObject();
        // Only top-level keys are sorted. Nested objects keep their own order, so the signer must
        // render them the same way.
        foreach (var kv in o.OrderBy(kv => kv.Key, StringComparer.Ordinal))
            if (kv.Key != "signature")
                copy[kv.Key] = kv.Value?.DeepClone();
        return Encoding.UTF8.GetBytes(PlanJson.Write(copy, false));
    }

    /// <summary>
    /// Downloads the installer into the machine directory and checks its checksum.
    /// A file a previous attempt left behind is used only if its checksum matches.
    /// </summary>
    public static async Task<string> DownloadAsync(
        EngineContext engine, UpdateInfo info, Action<double, string>? progress, CancellationToken ct)
    {
        var dir = Path.Combine(engine.MachineDir, "updates");
        Directory.CreateDirectory(dir);
        // The file name comes from the version, so a retry of the same release finds the earlier
        // download.
        var file = Path.Combine(dir, $"SelviVan-Setup-{info.Version}.exe");
        if (!File.Exists(file))
            await SetupPlan.DownloadAsync(info.Url, file, progress, ct);

        await using var stream = File.OpenRead(file);
        var hex = Convert.ToHexString(await SHA256.HashDataAsync(stream, ct)).ToLowerInvariant();
        // The handle is closed here, before the end of the using scope, so the file can be deleted
        // below.
        stream.Close();
        if (!hex.Equals(info.Sha256, StringComparison.OrdinalIgnoreCase))
        {
            // A mismatching file is removed so the next attempt downloads it afresh instead of
            // reusing it.
            File.Delete(file);
            throw new InvalidDataException("The downloaded installer does not match the release's checksum.");
        }
        return file;
    }

    /// <summary>
    /// Starts the installer; the caller is expected to quit.
    /// </summary>
    public static void RunInstaller(string file)
    {
        // Shell execution lets the system start the installer as it would on its own. Only the
        // process handle is released; nothing waits for the installer to finish.
        Process.Start(new ProcessStartInfo(file, "/SILENT /LAUNCH") { UseShellExecute = true })?.Dispose();
    }
}
