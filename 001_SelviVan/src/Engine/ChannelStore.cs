/*
 * Finds, loads, creates and saves channels, each a folder under the engine's channels directory
 * that counts as a channel only when it holds kenh.json. Channel derives its subfolder and
 * manifest paths from Dir and carries the parsed manifest as Data, which callers edit and then
 * persist with Save. List and OfEpisode both go through TryLoad, which turns an unreadable
 * manifest into null. Create takes the folder name from Sanitize and a separate ASCII code from
 * CodeOf, kept unique among loaded channels.
 */
using System.Text.Json.Nodes;
using SelviVan.Plan;
using SelviVan.Store;

namespace SelviVan.Engine;

/// <summary>A channel — a folder holding its episodes, mascots, fonts and its kenh.json.</summary>
public sealed record Channel(string Dir, string Code, string Name, JsonObject Data) {
    /// <summary>
    /// All paths derive from Dir; these folder names match the ones Create makes.
    /// </summary>
    public string EpisodesDir => Path.Combine(Dir, "episodes");

    public string MascotDir => Path.Combine(Dir, "sources");
    public string FontsDir => Path.Combine(Dir, "fonts");
    public string ManifestFile => Path.Combine(Dir, ChannelStore.FileName);

    public string EpisodeDir(string slug) => Path.Combine(EpisodesDir, slug);
}

/// <summary>Channels live under <c>channels\*\kenh.json</c>. A folder without
/// <c>kenh.json</c> is not a channel.</summary>
public static class ChannelStore {
    public const string FileName = "kenh.json";
    /// <summary>
    /// Written into every new manifest by Create; TryLoad does not check it.
    /// </summary>
    public const string Schema = "ixtavel-kenh/1";
    /// <summary>The rig code when a picture's name gives none.</summary>
    public const string FallbackRigCode = "pose";

    /// <summary>ASCII slug for a channel name: "Sổ tay Lịch sử" → "so-tay-lich-su".</summary>
    public static string CodeOf(string name) {
        // đ and Đ are replaced by hand because FormD does not split them into a base letter and a
        // mark. Other accented letters decompose, and their marks are dropped below.
        string folded = name.Replace('đ', 'd').Replace('Đ', 'D')
            .Normalize(System.Text.NormalizationForm.FormD);
        var sb = new System.Text.StringBuilder();
        foreach (char c in folded) {
            if (System.Globalization.CharUnicodeInfo.GetUnicodeCategory(c)
                == System.Globalization.UnicodeCategory.NonSpacingMark) { continue; }
            // Any run of other characters becomes a single hyphen, never a leading one, and
            // trailing hyphens are trimmed. For example, "  Đà Nẵng!!" gives "da-nang".
            if (char.IsAsciiLetterOrDigit(c)) { sb.Append(char.ToLowerInvariant(c)); }
            else if (sb.Length > 0 && sb[^1] != '-') { sb.Append('-'); }
        }
        string slug = sb.ToString().Trim('-');
        // A name with no ASCII letter or digit left yields "kenh".
        return slug.Length == 0 ? "kenh" : slug;
    }

    static string Sanitize(string name) {
        char[] bad = Path.GetInvalidFileNameChars();
        // Characters invalid in a file name become spaces, then outer spaces and dots are trimmed;
        // an empty result throws.
        string n = new string(name.Trim().Select(c => bad.Contains(c) ? ' ' : c).ToArray()).Trim(' ', '.');
        if (n.Length == 0) { throw new InvalidDataException("Tên kênh không hợp lệ."); }
        return n;
    }

    /// <summary>The channels under the engine folder, in name order.</summary>
    public static IReadOnlyList<Channel> List(EngineContext engine) {
        // A folder without a loadable kenh.json is skipped, because TryLoad returns null for it.
        if (!Directory.Exists(engine.ChannelsDir)) { return Array.Empty<Channel>(); }
        var all = new List<Channel>();
        foreach (string childDir in Directory.EnumerateDirectories(engine.ChannelsDir)) {
            Channel? channel = TryLoad(childDir);
            if (channel is not null) { all.Add(channel); }
        }
        return all.OrderBy(c => c.Name, StringComparer.CurrentCultureIgnoreCase).ToList();
    }

    public static Channel? TryLoad(string dir) {
        // Trailing separators are removed so Path.GetFileName returns the folder name rather than
        // an empty string.
        dir = Path.GetFullPath(dir).TrimEnd('\\', '/');
        string file = Path.Combine(dir, FileName);
        if (!File.Exists(file)) { return null; }
        try {
            JsonObject data = PlanJson.ParseObject(File.ReadAllText(file));
            // A missing "ma" falls back to the slug of the folder name, and a missing "ten" falls
            // back to the folder name itself.
            return new Channel(
                dir,
                PlanDoc.Str(data, "ma") ?? CodeOf(Path.GetFileName(dir)),
                PlanDoc.Str(data, "ten") ?? Path.GetFileName(dir),
                data);
        } catch (Exception ex) when (ex is IOException or System.Text.Json.JsonException or InvalidDataException) {
            // Only I/O, JSON and InvalidDataException failures become null; other exceptions
            // propagate.
            return null;
        }
    }

    public static Channel Create(EngineContext engine, string name) {
        string dir = Path.GetFullPath(Path.Combine(engine.ChannelsDir, Sanitize(name)));
        // An existing folder without kenh.json is reused rather than rejected.
        if (Directory.Exists(dir) && File.Exists(Path.Combine(dir, FileName))) {
            throw new InvalidOperationException($"Đã có kênh “{name.Trim()}”.");
        }

        string slug = CodeOf(name);
        var taken = List(engine).Select(c => c.Code).ToHashSet(StringComparer.OrdinalIgnoreCase);
        // Codes are compared case-insensitively against loaded channels; a taken "so-tay" is
        // retried as "so-tay-2", "so-tay-3" and so on.
        for (int n = 2; taken.Contains(slug); n++) { slug = $"{CodeOf(name)}-{n}"; }

        Directory.CreateDirectory(Path.Combine(dir, "episodes"));
        Directory.CreateDirectory(Path.Combine(dir, "sources"));
        Directory.CreateDirectory(Path.Combine(dir, "fonts"));

        var data = new JsonObject {
            ["schema"] = Schema,
            ["ma"] = slug,
            ["ten"] = name.Trim(),
        };
        var channel = new Channel(dir, slug, name.Trim(), data);
        // Writing the manifest is what makes the new folder count as a channel.
        Save(channel);
        return channel;
    }

    public static void Save(Channel channel) {
        SafeFile.WriteAtomic(channel.ManifestFile, PlanJson.Write(channel.Data, pretty: true));
    }

    /// <summary>The channel responsible for an episode folder, found by walking up
    /// (episodes live at <c>channels\&lt;ma-kenh&gt;\episodes\&lt;slug&gt;</c>).</summary>
    public static Channel? OfEpisode(string episode) {
        string? dir = Path.GetFullPath(episode).TrimEnd('\\', '/');
        // The walk starts at the episode folder itself and ends at the root, whose Parent is null.
        // The first folder holding kenh.json decides the result; if it fails to load, the result
        // is null without searching further up.
        for (var d = new DirectoryInfo(dir); d is not null; d = d.Parent!) {
            if (File.Exists(Path.Combine(d.FullName, FileName))) { return TryLoad(d.FullName); }
        }
        return null;
    }
}
