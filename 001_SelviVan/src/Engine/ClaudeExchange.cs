using System.IO;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using SelviVan.Plan;
using SelviVan.Workspace;

namespace SelviVan.Engine;

/// <summary>
/// Buồng trao đổi giữa hai tác nhân: <b>SelviVan</b> (xương sống) và <b>Claude</b> (bộ não) —
/// hai chiều: tiến độ (SelviVan → Claude) và hỏi/đáp quyết định (Claude → SelviVan).
///
/// Thư mục: là thư mục kênh thì buồng nằm ngay trong kênh; còn không (kiểm thử/dựng lập)
/// thì nằm trong thư mục ẩn của <c>folder</c>.
///
/// • Tiến độ — mỗi dòng một đối tượng JSON (thời gian, bước, thông điệp), SelviVan ghi nối.
/// • Hỏi/đáp — bên hỏi ghi file câu hỏi rồi chờ; SelviVan hỏi người rồi ghi file trả lời theo mã
///   câu hỏi; bên hỏi thấy câu trả lời thì xoá nó và trả về.
/// • Xong — <c>MarkDone</c>.
///
/// Quá hạn mà chưa thấy trả lời thì trả về đối tượng báo hết giờ.
/// </summary>
public static class ClaudeExchange
{
    /// <summary>Thời gian chờ mặc định cho một lần chờ trả lời.</summary>
    public static readonly TimeSpan WaitLimit = TimeSpan.FromSeconds(50);

    /// <summary>Số tiến độ gần nhất giữ lại khi hiện ra user.</summary>
    public const int MaxProgressShown = 8;

    /// <summary>
    /// No byte-order mark, so the other side reads the JSON files without a leading marker
    /// character.
    /// </summary>
    private static readonly UTF8Encoding Utf8 = new(false);

    /// <summary>Thư mục trao đổi của kênh.</summary>
    public static string DirOf(string folder)
    {
        // Trailing separators are stripped so a path ending in a slash still finds the manifest
        // file inside it.
        string root = Path.GetFullPath(folder).TrimEnd('\\', '/');
        return IsChannel(root)
            ? Path.Combine(root, ChannelPaths.ExchangeDir)
            : Path.Combine(root, ChannelPaths.HiddenDir, ChannelPaths.ExchangeDir);
    }

    /// <summary>Phiên Claude — trong kênh thì nằm ở gốc kênh.</summary>
    public static string SessionFile(string folder)
    {
        string root = Path.GetFullPath(folder).TrimEnd('\\', '/');
        return IsChannel(root)
            ? Path.Combine(root, ChannelPaths.SessionFile)
            : Path.Combine(root, ChannelPaths.HiddenDir, ChannelPaths.SessionFile);
    }

    /// <summary>Thư mục kênh (có file kê khai) hay là thư mục thường?</summary>
    public static bool IsChannel(string folder) =>
        File.Exists(Path.Combine(folder, ChannelPaths.ManifestFile));

    /// <summary>
    /// All exchange files sit under DirOf, so they follow the same channel-or-hidden-folder choice.
    /// </summary>
    private static string Progress(string folder) => Path.Combine(DirOf(folder), ChannelPaths.ProgressFile);
    private static string AskFile(string folder)  => Path.Combine(DirOf(folder), ChannelPaths.AskFile);
    /// <summary>
    /// The question id is part of the answer file name, so each question has its own answer file
    /// and a stale answer cannot satisfy a newer question.
    /// </summary>
    private static string AnswerFile(string folder, string id) => Path.Combine(DirOf(folder), ChannelPaths.AnswerPrefix + id + ChannelPaths.Ext);
    private static string DoneFile(string folder) => Path.Combine(DirOf(folder), ChannelPaths.DoneFile);

    /// <summary>Xác thực thư mục kênh trong lệnh CLI: trả về đường dẫn đầy đủ hoặc ném lỗi.</summary>
    public static string CheckFolder(string folder)
    {
        if (string.IsNullOrWhiteSpace(folder))
            throw new InvalidOperationException("thiếu --folder <thư mục kênh>");
        // Quotes are trimmed because a shell can pass the folder argument with its surrounding
        // quotes still on it.
        string f = Path.GetFullPath(folder.Trim().Trim('"'));
        if (!Directory.Exists(f))
            throw new InvalidOperationException("thư mục kênh không tồn tại: " + f);
        return f;
    }

    // ───────────────────────────────────────── phiên Claude của kênh ──

    /// <summary>Đọc file phiên — null nếu chưa có hoặc không đọc nổi.</summary>
    public static ClaudeSessionInfo? ReadSession(string folder)
    {
        string f = SessionFile(folder);
        if (!File.Exists(f)) return null;
        // A damaged or half-written session file counts the same as a missing one, so the caller
        // starts a fresh session.
        try { return PlanJson.Deserialize<ClaudeSessionInfo>(File.ReadAllText(f)); }
        catch (Exception ex) when (ex is JsonException or InvalidDataException or IOException) { return null; }
    }

    /// <summary>Ghi file phiên để lần sau tự tiếp nối.</summary>
    public static void WriteSession(string folder, ClaudeSessionInfo s)
    {
        string f = SessionFile(folder);
        Directory.CreateDirectory(Path.GetDirectoryName(f)!);
        File.WriteAllText(f, PlanJson.Serialize(s, true), Utf8);
    }

    // ─────────────────────────────────────────────── tiến độ (SelviVan → Claude) ──

    /// <summary>Bắt đầu một lần nghiệp vụ trong buồng trao đổi — dọn mọi file còn sót (giữ tiến độ nếu cần).</summary>
    public static void Begin(string folder, bool keepProgress)
    {
        string dir = DirOf(folder);
        Directory.CreateDirectory(dir);
        // Clears stale questions, answers and the done flag from an earlier run, because a
        // leftover done file would make IsDone true straight away.
        foreach (string left in Directory.EnumerateFiles(dir))
            if (!(keepProgress && left.EndsWith(ChannelPaths.ProgressFile, StringComparison.OrdinalIgnoreCase)))
                File.Delete(left);
    }

    /// <summary>Thêm một dòng tiến độ.</summary>
    public static void AddProgress(string folder, string buoc, string thongDiep)
    {
        // Line breaks are flattened to spaces because the progress file holds one JSON object per
        // line and a raw newline would split a record.
        string msg = (thongDiep ?? "").Replace('\r', ' ').Replace('\n', ' ').Trim();
        // Caps the message at 200 characters, so a 250-character message is stored as its first
        // 200 characters plus an ellipsis.
        if (msg.Length > 200) msg = msg[..200] + "…";
        Directory.CreateDirectory(DirOf(folder));
        var o = new JsonObject
        {
            [ChannelPaths.PTime] = DateTime.Now.ToString(PlanJson.DateTimeFormat),
            [ChannelPaths.PStep] = (buoc ?? "").Trim(),
            [ChannelPaths.PMsg]  = msg,
        };
        // This is an append, not a temp-file swap, so a reader can catch a half-written last line;
        // ReadProgress skips lines that do not parse.
        File.AppendAllText(Progress(folder), o.ToJsonString(null) + "\n", Utf8);
    }

    /// <summary>Đánh dấu nghiệp vụ đã xong.</summary>
    public static void MarkDone(string folder, string buoc)
    {
        Directory.CreateDirectory(DirOf(folder));
        File.WriteAllText(DoneFile(folder), new JsonObject { [ChannelPaths.PTime] = DateTime.Now.ToString(PlanJson.DateTimeFormat), [ChannelPaths.PStep] = buoc ?? "" }.ToJsonString(null), Utf8);
    }

    /// <summary>Chờ tới khi có trả lời hoặc hết hạn; câu hỏi chưa có (hoặc khác) thì ghi mới.</summary>
    public static async Task<JsonObject> WaitAsync(string folder, string loai, string? cauHoi,
        IReadOnlyList<string>? luaChon, TimeSpan limit, CancellationToken ct)
    {
        Directory.CreateDirectory(DirOf(folder));
        var ask = PendingAsk(folder);
        // An existing question is reused only when it has the same type, so a repeated wait keeps
        // its id and still finds the answer. For the note type the question text must also match.
        if (ask is null || ask.Loai != loai || loai == ChannelPaths.AskNote && ask.Question != cauHoi)
        {
            ask = new ClaudeAsk(NewId(), loai, cauHoi, luaChon ?? Array.Empty<string>(), DateTime.Now);
            var o = new JsonObject
            {
                [ChannelPaths.AId]   = ask.Id,
                [ChannelPaths.ALoai] = loai,
                [ChannelPaths.PTime] = ask.Timestamp.ToString(PlanJson.DateTimeFormat),
            };
            if (cauHoi is not null) o[ChannelPaths.ACQuestion] = cauHoi;
            o[ChannelPaths.AChoices] = new JsonArray(ask.LuaChon.Select(static c => JsonValue.Create(c)!).ToArray());
            // Written through a temp file and a rename, so the other side never sees a
            // half-written question.
            WriteRaw(AskFile(folder), o.ToJsonString(null));
        }

        string answer = AnswerFile(folder, ask.Id);
        // The deadline uses UTC so that a local clock change does not stretch or shorten the wait.
        DateTime deadline = DateTime.UtcNow + limit;
        while (true)
        {
            if (File.Exists(answer))
            {
                try
                {
                    JsonObject trl = PlanJson.ParseObject(File.ReadAllText(answer));
                    // The answer file is consumed here, so each answer is returned only once.
                    File.Delete(answer);
                    // The question file is removed only if it still holds this id, so a newer
                    // question written in the meantime is kept.
                    if (PendingAsk(folder)?.Id == ask.Id) File.Delete(AskFile(folder));
                    return trl;
                }
                catch (IOException) { /* file đang bận: thử lại lượt sau */ }
            }
            if (DateTime.UtcNow >= deadline)
                return new JsonObject { [ChannelPaths.AnsTimeout] = true };
            // Polls every 300 ms. If ct is cancelled, Task.Delay throws instead of returning a
            // timeout object.
            await Task.Delay(300, ct);
        }
    }

    /// <summary>Tiến độ ghi đến giờ — trả về rỗng nếu chưa có file.</summary>
    public static IReadOnlyList<ProgressLine> ReadProgress(string folder)
    {
        string f = Progress(folder);
        if (!File.Exists(f)) return Array.Empty<ProgressLine>();
        var list = new List<ProgressLine>();
        string text;
        try { text = File.ReadAllText(f); } catch (IOException) { return Array.Empty<ProgressLine>(); }
        // Empty and whitespace-only lines are dropped, which also absorbs a trailing newline or a
        // CRLF ending.
        foreach (string raw in text.Split('\n', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
        {
            try
            {
                var o = PlanJson.ParseObject(raw);
                list.Add(new ProgressLine(
                    DateTime.TryParse(PlanDoc.Str(o, ChannelPaths.PTime), out var t) ? t : DateTime.Now,
                    PlanDoc.Str(o, ChannelPaths.PStep) ?? "",
                    PlanDoc.Str(o, ChannelPaths.PMsg)  ?? ""));
            }
            catch (Exception ex) when (ex is JsonException or InvalidDataException) { /* dòng lỗi: bỏ qua */ }
        }
        return list;
    }

    /// <summary>Câu hỏi đang chờ trả lời — null nếu không có hoặc đọc lỗi.</summary>
    public static ClaudeAsk? PendingAsk(string folder)
    {
        string f = AskFile(folder);
        if (!File.Exists(f)) return null;
        try
        {
            var o = PlanJson.ParseObject(File.ReadAllText(f));
            var choices = (o[ChannelPaths.AChoices] as JsonArray) ?? new JsonArray();
            // Null or empty choices are filtered out, so the list only holds real options.
            var list = choices.Select(static n => n?.GetValue<string>() ?? "").Where(static c => c.Length > 0).ToList();
            return new ClaudeAsk(
                PlanDoc.Str(o, ChannelPaths.AId) ?? "",
                PlanDoc.Str(o, ChannelPaths.ALoai) ?? "",
                PlanDoc.Str(o, ChannelPaths.ACQuestion),
                list,
                DateTime.TryParse(PlanDoc.Str(o, ChannelPaths.PTime), out var t) ? t : DateTime.Now);
        }
        catch (Exception ex) when (ex is JsonException or InvalidDataException or IOException) { return null; }
    }

    /// <summary>SelviVan ghi câu trả lời cho <paramref name="id"/> — lệnh đang chờ sẽ thấy.</summary>
    public static void Answer(string folder, string id, JsonObject answer) =>
        WriteRaw(AnswerFile(folder, id), answer.ToJsonString(null));

    /// <summary>Đã có trả lời cho <paramref name="id"/> chưa.</summary>
    public static bool HasAnswer(string folder, string id) => File.Exists(AnswerFile(folder, id));

    /// <summary>Claude báo xong chưa.</summary>
    public static bool IsDone(string folder) => File.Exists(DoneFile(folder));

    /// <summary>Ghi UTF‑8 không BOM, qua file tạm rồi đổi tên — Claude đọc lúc nào cũng thấy file nguyên vẹn.</summary>
    private static void WriteRaw(string path, string text)
    {
        string tmp = path + ChannelPaths.SaveTmp;
        // The temp file sits next to the target, so the move is a rename within one folder.
        File.WriteAllText(tmp, text, Utf8);
        File.Move(tmp, path, overwrite: true);
    }

    /// <summary>Mã ngắn, đủ duy nhất giữa hai lệnh phát cách nhau; làm tên file trả lời.</summary>
    private static string NewId() => Guid.NewGuid().ToString("N")[..10];
}
