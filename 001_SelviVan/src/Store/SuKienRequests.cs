using System.Text;
using SelviVan.Plan;

namespace SelviVan.Store;

/// <summary>
/// Ghi file yêu cầu của từng bước vào thư mục của tập, và hồ sơ publish theo chủ đề.
/// </summary>
public static class SuKienRequests
{
    static string Place(PlanStore store, string name, string body)
    {
        var folder = Path.Combine(store.Paths.Dir, FileStore.RoleRequests);
        Directory.CreateDirectory(folder);
        var path = Path.Combine(folder, name);
        // UTF-8 without a byte-order mark; an existing request file of the same step is
        // overwritten.
        File.WriteAllText(path, body, new UTF8Encoding(false));
        return path;
    }

    /// <summary>
    /// The step name is both the DevFiles key and the file name, e.g. "brief-music" is written as
    /// brief-music.md.
    /// </summary>
    static string Ship(PlanStore store, string step)
        => Place(store, step + ".md",
            RoleBrief.Build(store, step, RoleBrief.DevTemplate(store.RenderDir, step)));

    public static string MatThan(PlanStore store) => Ship(store, "brief-music");
    public static string PhanCanh(PlanStore store) => Ship(store, "brief-lines");
    public static string Nguon(PlanStore store) => Ship(store, "brief-lines-demo");
    public static string AnhThat(PlanStore store) => Ship(store, "demo-music-brief");

    /// <summary>Khung hồ sơ publish cho một chủ đề; không ghi đè file đã có.</summary>
    public static string HoSo(string repo, string topic)
    {
        var dir = Path.Combine(repo, FileStore.RoleDossier);
        Directory.CreateDirectory(dir);
        // Every invalid file-name character becomes '-' and surrounding spaces are trimmed; two
        // topics that differ only in such characters map to the same file.
        var safe = new string(topic.Select(ch =>
            Path.GetInvalidFileNameChars().Contains(ch) ? '-' : ch).ToArray()).Trim();
        var path = Path.Combine(dir, safe + ".md");
        var body = new StringBuilder();
        body.AppendLine($"# Hồ sơ publish: {topic}");
        body.AppendLine();
        foreach (var heading in new[] { "Nguồn", "Claim (đối chiếu số/tên/nhãn)", "Visual rights",
            "Recording", "Đăng ký manifest", "Social", "Verdict" })
        {
            body.AppendLine();
            body.AppendLine($"## {heading}");
            body.AppendLine();
        }
        // An existing dossier is left untouched, and the path is returned either way, so calling
        // this again is harmless.
        if (!File.Exists(path)) File.WriteAllText(path, body.ToString(), new UTF8Encoding(false));
        return path;
    }
}

/// <summary>Một giọng máy: File = tên file giọng + meta; Label = nhãn hiển thị.</summary>
/// <param name="Origin">Nguồn giọng — <see cref="Sample"/> hoặc <see cref="Own"/>;
/// rỗng = không rõ nguồn.</param>
public sealed record VoiceEntry(string File, string Kind, string Origin, DateTime At, double Seconds)
{
    public const string Sample = "giong-mau";
    public const string Own = "cua-ban";
    public const string InUseOnly = "dang-dung";

    /// <summary>Nhãn cho người dùng: nguồn giọng, độ dài và thời điểm ghi.</summary>
    public string Label
    {
        get
        {
            // For RemarkOne an empty Origin falls back to "giọng mẫu"; any Kind not listed is
            // labelled as the user's own voice.
            var srcLabel = Kind switch
            {
                FileStore.VoiceSample => "giọng mẫu",
                SpeechProfileStore.RemarkOne => Origin is { Length: > 0 } o ? $"từ {o}" : "giọng mẫu",
                _ => "giọng của bạn",
            };
            // Empty parts are dropped, so a zero length leaves only the source and time; today's
            // recordings show the time alone.
            return string.Join("  ·  ", new[] { srcLabel, Seconds > 0 ? VoiceLibrary.Duration(Seconds) : null,
                At.ToString(At.Date == DateTime.Today ? "HH:mm" : "dd/MM HH:mm") }.Where(s => !string.IsNullOrEmpty(s)));
        }
    }
}
