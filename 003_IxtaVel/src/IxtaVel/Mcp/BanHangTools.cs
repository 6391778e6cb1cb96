/*
 * Exposes static MCP tools that an agent session calls to fetch step instructions, report finished
 * steps and progress, wait in the app for the user's decisions, run Node-based checks and capture
 * scripts, download photos, and build an episode plan through the server. Each tool finds its
 * working folder from the tap or kenh path. It does this either through
 * ClaudeExchange.CheckFolder, or by taking the full path and locating the render project with
 * RenderLocator. Each tool's catch filter rethrows the matching exceptions as McpException
 * carrying only the original message. Instruction fetching and planning depend on a licensed
 * customer install, and other installs get a local template or an error.
 */
using System.ComponentModel;
using System.Text.Json;
using SelviVan.Engine;
using SelviVan.Hub;
using SelviVan.Plan;
using SelviVan.Store;
using SelviVan.Processes;
using SelviVan.Text;
using Localization;
using ModelContextProtocol;
using ModelContextProtocol.Server;

namespace IxtaVel.Mcp;

[McpServerToolType]
public static class BanHangTools
{
    /// <summary>
    /// Shared Description text for every tap parameter; some tools append a suffix to it, so
    /// editing it changes the help text of all of them at once.
    /// </summary>
    const string DirHint = "Thư mục tập, ví dụ …\\Kênh\\Tên kênh\\Tập\\ten-tap";

    /// <summary>
    /// Keeps only the message text: the original exception type, stack trace and inner exceptions
    /// are not carried into the McpException.
    /// </summary>
    static McpException Wrap(Exception ex) => new(ex.Message);

    /// <summary>
    /// Outside a customer install it returns the local template built from stepName and buoc.
    /// Otherwise it refreshes the licence, checks that the step is allowed, asks the client for the
    /// role by tapId and pulls one string field out of the reply.
    /// </summary>
    static async Task<string> RoleBriefAsync(string buoc, string stepName, string tapId, CancellationToken ct)
    {
        if (!EngineContext.Current.IsCustomer) return RoleBrief.DevTemplate(stepName, buoc);

        var session = LicenseSession.Current;
        await session.RefreshAsync(ct);
        // Channel voice steps only need a licence record (Info non-null). Every other step must
        // also pass WhyNoPlan, whose non-null result is the reason shown to the caller.
        if (VoiceSteps.All.Contains(buoc)) { if (session.Info is null) throw new McpException(StringTable.GetString199()); }
        else if (session.WhyNoPlan() is { } why) throw new McpException(why);

        var role = await session.Client.RoleAsync(buoc, tapId, ct);
        // A role without that field gives null from PlanDoc.Str, which is turned into an error
        // instead of an empty brief.
        return PlanDoc.Str(role, StringTable.GetString200()) ?? throw new McpException(StringTable.GetString201());
    }

    /// <summary>
    /// Loads the voice catalog ahead of time and discards the result. It returns at once for
    /// non-customer installs and when no licence record is loaded.
    /// </summary>
    static async Task WarmVoiceCatalogAsync(CancellationToken ct)
    {
        var ctx = EngineContext.Current;
        if (!ctx.IsCustomer || LicenseSession.Current.Info is null) return;
        await VoiceCatalogStore.GetAsync(ctx, ct);
    }

    [McpServerTool(Name = "lay_vai"), Description(
        "Lấy hướng dẫn của một bước. Gọi trước mỗi bước rồi làm đúng hướng dẫn nhận được. "
        + "buoc: kich-ban, khu-mui, matthan, bando, phan-canh, nguon, anh-that, dien (cần tap); hoc-giong, viet-thu (cần kenh).")]
    public static async Task<string> LayVai(IxtaVelServer server,
        [Description("Tên bước")] string buoc,
        [Description(DirHint)] string? tap = null,
        [Description("Mã cảnh, chỉ cho bước dien")] string? canh = null,
        [Description("Thư mục kênh, ví dụ …\\Kênh\\Tên kênh; chỉ cho hoc-giong, viet-thu")] string? kenh = null,
        CancellationToken ct = default)
    {
        try
        {
            var ctx = EngineContext.Current;
            // This repeats the same licence gate as RoleBriefAsync, but asks the role for canh
            // rather than an episode id; tap and kenh only locate the render project outside an install.
            if (!ctx.IsCustomer) return RoleBrief.DevTemplate(RenderLocator.FindOrThrow(tap ?? kenh), buoc);

            var session = LicenseSession.Current;
            // Refreshing on every call means the checks below see the current licence state, not a
            // cached one.
            await session.RefreshAsync(ct);
            if (VoiceSteps.All.Contains(buoc)) { if (session.Info is null) throw new McpException(StringTable.GetString199()); }
            else if (session.WhyNoPlan() is { } why) throw new McpException(why);

            var role = await session.Client.RoleAsync(buoc, canh, ct);
            return PlanDoc.Str(role, StringTable.GetString200()) ?? throw new McpException(StringTable.GetString201());
        }
        catch (Exception ex) { throw Wrap(ex); }
    }

    /// <summary>
    /// Two modes: a non-blank tep takes precedence and tap is then ignored; otherwise tap and buoc
    /// identify an episode step.
    /// </summary>
    [McpServerTool(Name = "bao_xong"), Description(
        "Báo IxtaVel một bước đã xong, sau khi đã ghi tệp kết quả. "
        + "Bước của tập (kich-ban, phan-tich, nguon, anh-that, matthan, phan-canh, dien, duyet): truyền tap = thư mục tập và buoc. "
        + "Bước giọng kênh (hoc-giong, viet-thu): truyền tep = tệp kết quả đúng như hướng dẫn. "
        + "App tự mở kết quả cho người dùng.")]
    public static string BaoXong(
        [Description("Bước giọng kênh: đường dẫn tệp kết quả, đúng như hướng dẫn")] string? tep = null,
        [Description(DirHint)] string? tap = null,
        [Description("Tên bước")] string? buoc = null)
    {
        // This branch sits outside the try, so its exceptions, including IO errors from the marker
        // write, reach the caller unwrapped.
        if (!string.IsNullOrWhiteSpace(tep))
        {
            var full = Path.GetFullPath(tep);
            // The output path must belong to a channel voice step; an unrelated path yields null
            // and is rejected before anything is written.
            var chKenh = VoiceSteps.OwnerOfOutput(full)
                ?? throw new McpException(StringTable.GetString40());
            if (!File.Exists(full)) throw new McpException(StringTable.GetString41());
            // Writes a marker file beside the output, named by appending a fixed suffix and
            // holding the current local time, before the step is marked done.
            File.WriteAllText(full + StringTable.GetString42(), DateTime.Now.ToString(StringTable.GetString43()));
            ClaudeExchange.MarkDone(chKenh.Dir, buoc);
            return StringTable.GetString44();
        }
        try
        {
            var dir = ClaudeExchange.CheckFolder(tap);
            // That one step is only accepted once its written script file exists. The same string
            // also names the outline's subfolder in ChoDuyetDanY.
            if (buoc == StringTable.GetString45() && !File.Exists(EpisodeSteps.WrittenScript(dir)))
                throw new McpException(StringTable.GetString46());
            ClaudeExchange.MarkDone(dir, buoc);
            return StringTable.GetString47();
        }
        catch (Exception ex) when (ex is InvalidOperationException) { throw Wrap(ex); }
    }

    [McpServerTool(Name = "bao_tien_do"), Description(
        "Ghi một dòng tiến độ lên app IxtaVel (người dùng đọc trong app, không đọc phiên). "
        + "Gọi ở mỗi chặng: đang lấy hướng dẫn, đang tra nguồn (kèm tên nguồn), đang viết phần N, đang tự kiểm. "
        + "thongDiep ngắn, một dòng.")]
    public static string BaoTienDo(
        [Description(DirHint + "; bước giọng kênh: thư mục kênh")] string tap,
        [Description("Chặng, ví dụ dan-y, tra-nguon, viet, khu-mui, tu-kiem")] string buoc,
        [Description("Một dòng ngắn")] string thongDiep)
    {
        // The folder is validated before the progress line is added, so a bad tap adds nothing.
        try { ClaudeExchange.AddProgress(ClaudeExchange.CheckFolder(tap), buoc, thongDiep); return StringTable.GetString48(); }
        catch (Exception ex) when (ex is InvalidOperationException) { throw Wrap(ex); }
    }

    [McpServerTool(Name = "cho_duyet_dan_y"), Description(
        "Đã ghi dàn ý vào <thư mục tập>\\kich-ban\\dan-y.md: app hiện dàn ý cho người dùng duyệt và chờ họ bấm. "
        + "Trả {\"lenh\":\"viet\"} (viết tiếp tầng 2), {\"lenh\":\"sua\",\"gopY\":\"…\"} (sửa dàn ý, ghi lại tệp, gọi lại), "
        + "hoặc {\"lenh\":\"dang-cho\"}: dang-cho thì gọi lại ngay, không nói gì.")]
    public static async Task<string> ChoDuyetDanY(
        [Description(DirHint)] string tap,
        CancellationToken ct = default)
    {
        try
        {
            var dir = ClaudeExchange.CheckFolder(tap);
            // Outline path is <episode>\<step folder>\<outline file>; the tool refuses to wait
            // until the agent has written it.
            var outline = Path.Combine(dir, StringTable.GetString45(), StringTable.GetString172());
            if (!File.Exists(outline)) throw new McpException(StringTable.GetString173());
            // Waits up to ClaudeExchange.WaitLimit with no question and no options. Whatever reply
            // comes back is serialized as JSON for the agent, including the dang-cho value the
            // description tells it to retry on.
            var reply = await ClaudeExchange.WaitAsync(
                dir, StringTable.GetString174(), null, null, ClaudeExchange.WaitLimit, ct);
            return reply.ToJsonString(PlanJson.Options);
        }
        catch (Exception ex) when (ex is InvalidOperationException) { throw Wrap(ex); }
    }

    [McpServerTool(Name = "hoi_khach"), Description(
        "Hỏi người dùng một điều cần họ quyết (nguồn vênh, chi tiết nhạy cảm…). "
        + "App hiện câu hỏi, có nút cho từng lựa chọn hoặc ô nhập, và chờ họ trả lời. "
        + "Trả {\"traLoi\":\"…\"}, hoặc {\"lenh\":\"dang-cho\"}: dang-cho thì gọi lại ngay với đúng câu hỏi đó, không nói gì.")]
    public static async Task<string> HoiKhach(
        [Description(DirHint + "; bước giọng kênh: thư mục kênh")] string tap,
        [Description("Câu hỏi ngắn, rõ")] string cauHoi,
        [Description("Các lựa chọn, nếu có; bỏ trống thì người dùng gõ câu trả lời")] string[]? luaChon = null,
        CancellationToken ct = default)
    {
        try
        {
            string dir = ClaudeExchange.CheckFolder(tap);
            // Blank questions are rejected before anything is shown in the app.
            if (string.IsNullOrWhiteSpace(cauHoi)) throw new McpException(StringTable.GetString178());
            // Options are trimmed and blank entries dropped; for example ["  A ", "", "B"] becomes
            // ["A","B"]. A null array stays null, meaning free-text input, while an all-blank
            // array becomes an empty list.
            var reply = await ClaudeExchange.WaitAsync(
                dir, StringTable.GetString179(), cauHoi.Trim(), luaChon?.Where(s => !string.IsNullOrWhiteSpace(s)).Select(s => s.Trim()).ToList(),
                ClaudeExchange.WaitLimit, ct);
            return reply.ToJsonString(PlanJson.Options);
        }
        catch (Exception ex) when (ex is InvalidOperationException) { throw Wrap(ex); }
    }

    [McpServerTool(Name = "kiem_buoc"), Description(
        "Kiểm kết quả một bước đã ghi ra tệp: matthan (zod), phan-canh (zod), nguon (code so số với lời). "
        + "Trả về lỗi cần sửa, hoặc đạt.")]
    public static async Task<string> KiemBuoc(
        [Description("matthan, phan-canh hoặc nguon")] string buoc,
        [Description(DirHint)] string tap,
        CancellationToken ct = default)
    {
        try
        {
            string dir = Path.GetFullPath(tap);
            string renderDir = RenderLocator.FindOrThrow(dir);
            // Only one buoc value selects the first script; every other value, unknown names
            // included, runs the second check.
            string check = buoc == StringTable.GetString180() ? StringTable.GetString182() : StringTable.GetString181();
            var lois = new List<string>();
            try
            {
                // Passes only the episode folder name to the script. The lines it reports are
                // gathered under a lock so callback invocations cannot corrupt the list.
                string kq = await NodeTool.RunAsync(NodeTool.CreateToolStartInfo(renderDir, check, [Path.GetFileName(dir)]),
                    s => { lock (lois) lois.Add(s); }, ct);
                // An empty output is replaced by a fixed pass message.
                return string.IsNullOrWhiteSpace(kq) ? StringTable.GetString183() : kq;
            }
            catch (InvalidOperationException) when (lois.Count > 0)
            {
                return StringTable.GetString184() + ToolFindings.Of(lois);
            }
        }
        catch (Exception ex) when (ex is InvalidOperationException) { throw Wrap(ex); }
    }

    [McpServerTool(Name = "nguon_trang"), Description(
        "Đọc một trang web: tiêu đề, ngày, các câu nguyên văn có từ khoá. Trang đòi đăng nhập, trả phí, xác minh người thật thì bỏ, không vượt.")]
    public static async Task<string> NguonTrang(
        [Description(DirHint)] string tap,
        [Description("Địa chỉ trang")] string url,
        [Description("Từ khoá cách nhau bằng dấu cách")] string? tu_khoa = null,
        CancellationToken ct = default)
    {
        try
        {
            var dir = Path.GetFullPath(tap);
            var renderDir = RenderLocator.FindOrThrow(dir);
            // Missing keywords fall back to a fixed default, which is then split on spaces with
            // empties dropped; "núi  lửa " gives ["núi","lửa"]. The script receives the folder
            // name, the url, then each keyword.
            var kw = (tu_khoa ?? StringTable.GetString91()).Split(' ', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
            return await NodeTool.RunAsync(NodeTool.CreateToolStartInfo(renderDir, StringTable.GetString197(), [Path.GetFileName(dir), url, .. kw]), ct: ct);
        }
        catch (Exception ex) when (ex is InvalidOperationException) { throw Wrap(ex); }
    }

    [McpServerTool(Name = "tai_anh"), Description(
        "Tải một tệp ảnh (http/https) về ixtavel\\anh-that\\ của tập, dưới tên ten (không cần đuôi). Trả về tên tệp, cỡ ảnh (w, h). "
        + "Phiên của IxtaVel không có lệnh shell: tải ảnh bằng công cụ này.")]
    public static async Task<string> TaiAnh(
        [Description(DirHint)] string tap,
        [Description("Địa chỉ của chính tệp ảnh (fileUrl), không phải trang giới thiệu ảnh")] string url,
        [Description("Tên tệp, ví dụ c03-nui-lua")] string ten,
        CancellationToken ct = default)
    {
        try
        {
            // Returns file name, full path, pixel size, kind and byte count as JSON.
            var f = await PhotoDownload.SaveAsync(tap, url, ten, ct);
            return JsonSerializer.Serialize(new
            {
                tep = Path.GetFileName(f.File),
                duongDan = f.File,
                w = f.Width,
                h = f.Height,
                loai = f.Kind,
                bytes = f.Bytes,
            });
        }
        catch (Exception ex) when (ex is InvalidOperationException or HttpRequestException or TaskCanceledException or IOException)
        { throw new McpException(ex is InvalidOperationException ? ex.Message : StringTable.GetString198() + ex.Message); }
    }

    [McpServerTool(Name = "chup_the"), Description(
        "Chụp các trang báo theo ixtavel\\bao\\sources.json của tập, tạo thẻ nguồn.")]
    public static async Task<string> ChupThe([Description(DirHint)] string tap, CancellationToken ct = default)
    {
        try
        {
            var dir = Path.GetFullPath(tap);
            var renderDir = RenderLocator.FindOrThrow(dir);
            // Unlike ChupPdf, which passes only the folder name, this run puts a fixed first
            // argument before the episode folder name.
            return await NodeTool.RunAsync(NodeTool.CreateToolStartInfo(renderDir, StringTable.GetString176(), [StringTable.GetString177(), Path.GetFileName(dir)]), ct: ct);
        }
        catch (Exception ex) when (ex is InvalidOperationException) { throw Wrap(ex); }
    }

    [McpServerTool(Name = "chup_pdf"), Description("Chụp một trang PDF làm thẻ nguồn.")]
    public static async Task<string> ChupPdf([Description(DirHint)] string tap, CancellationToken ct = default)
    {
        try
        {
            var dir = Path.GetFullPath(tap);
            var renderDir = RenderLocator.FindOrThrow(dir);
            return await NodeTool.RunAsync(NodeTool.CreateToolStartInfo(renderDir, StringTable.GetString175(), [Path.GetFileName(dir)]), ct: ct);
        }
        catch (Exception ex) when (ex is InvalidOperationException) { throw Wrap(ex); }
    }

    [McpServerTool(Name = "lap_plan"), Description(
        "Lập plan của tập từ ixtavel\\phan-canh.json: gửi lên máy chủ, nhận plan có vé dựng, xếp chữ, nạp vào bàn Duyệt. Cần mạng.")]
    public static async Task<string> LapPlan(IxtaVelServer server, [Description(DirHint)] string tap, CancellationToken ct = default)
    {
        try
        {
            var dir = Path.GetFullPath(tap);
            var ctx = EngineContext.Current;
            // Planning is refused outside a customer install; there is no local fallback here.
            if (!ctx.IsCustomer) throw new McpException(StringTable.GetString185());
            // The episode must resolve to a channel, whose runtime is ensured before the server
            // request.
            var channel = (ChannelStore.OfEpisode(dir) ?? throw new McpException(StringTable.GetString186()));
            var plan = await PlanClient.SuKienAsync(ChannelRuntime.Ensure(ctx, channel), channel, Path.GetFileName(dir), ct: ct);
            var store = server.Open(dir);
            // Replaces an existing plan with a reason string or creates a new one; either way the
            // returned revision number is what the tool reports.
            long version = (store.Exists
                ? store.Replace(plan, StringTable.GetString156(), StringTable.GetString117())
                : store.Create(plan, StringTable.GetString156(), null)).Rev;
            // Reloads the store after saving so the scene count reflects what was actually stored.
            return JsonSerializer.Serialize(new { plan = version, canh = store.Load().Scenes.Count() }, PlanJson.Options);
        }
        catch (HubException ex) { throw Wrap(ex); }
        catch (Exception ex) when (ex is InvalidOperationException or InvalidDataException or FileNotFoundException) { throw Wrap(ex); }
    }
}
