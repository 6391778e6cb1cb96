/*
 * Exposes episode-plan operations as MCP tools for an agent, and returns most results as JSON
 * text. Almost every tool takes an episode folder and first resolves it to a PlanStore through
 * Open, which rejects a blank name or a folder without a plan. open_episode resolves the folder
 * itself so that it can create the first revision when the plan is missing. Most tool bodies run
 * inside Guard, which turns known domain exceptions into McpException messages for the client.
 * Plan changes can go through propose_ops, which records a proposal, or through apply_ops, which
 * writes directly only when the episode's AgentDirect setting is on. Revision numbers let callers
 * detect that the plan changed since they last read it.
 */
using System.ComponentModel;
using System.Text.Json;
using System.Text.Json.Nodes;
using SelviVan.Check;
using SelviVan.Inbox;
using SelviVan.Ops;
using SelviVan.Plan;
using SelviVan.Store;
using ModelContextProtocol;
using ModelContextProtocol.Protocol;
using ModelContextProtocol.Server;

namespace IxtaVel.Mcp;

/// <summary>
/// The tool attribute lets the MCP server discover these static methods; the IxtaVelServer and
/// CancellationToken parameters are supplied by the host rather than read from the client's
/// arguments.
/// </summary>
[McpServerToolType]
public static class IxtaVelTools
{
    /// <summary>
    /// Kept as a const so it can be used inside the Description attributes on every episode
    /// parameter.
    /// </summary>
    private const string EpisodeHelp = "Thư mục tập, ví dụ …\\Tập\\ten-tap";

    /// <summary>
    /// Every JSON reply goes through PlanJson.Options, the same options Ops uses to read incoming
    /// ops, so field naming matches in both directions.
    /// </summary>
    private static string J(object data)
    {
        return JsonSerializer.Serialize(data, PlanJson.Options);
    }

    /// <summary>
    /// Shared entry point for tools that need an existing plan; it fails early with guidance
    /// instead of letting later store calls fail on missing files.
    /// </summary>
    private static PlanStore Open(IxtaVelServer server, string episode)
    {
        if (string.IsNullOrWhiteSpace(episode))
        {
            throw new McpException("""
                Chưa chọn tập. IxtaVel cần biết đang làm việc với tập nào.

                Tôi sẽ dò thư mục hiện tại của terminal, rồi đi lên tới khi gặp
                code\package.json. Nếu trong đó đúng một tập có plan, tôi tự chọn tập đó.
                Muộn lắm thì anh bảo tôi tên thư mục tập, ví dụ 0001-ap-luc-cao.
                """);
        }

        PlanStore store = server.Open(episode);

        if (!store.Exists)
        {
            throw new McpException($"""
                Thư mục tập «{store.Paths.Dir}» chưa có plan.

                Nhớ một điều: plan nằm trong code\public\plans. Thư mục tập chỉ có
                video đã dựng, nên việc sửa một chỉ số luôn diễn ra ở plan trước.

                Khi IxtaVel đã nhận ra đúng tập, tôi cũng tự tạo plan hợp lệ đầu tiên.
                Vẫn phải tìm được snapshot bắt đầu: thường là cùng tiến trình trong
                code\public\plans\<slug>.v6.json.
                """);
        }

        return store;
    }

    /// <summary>
    /// Accepts three argument shapes: a JSON array of ops, a string that holds such an array (for
    /// clients that send arguments as text), or a single op object, which becomes a one-item list.
    /// Any other kind, such as a number or null, yields null and is rejected below. A string that
    /// is not valid JSON raises a JsonException, which is reported as an McpException with the
    /// parser's message.
    /// </summary>
    private static List<Op> Ops(JsonElement ops)
    {
        try
        {
            List<Op> list = ops.ValueKind switch
            {
                JsonValueKind.Array => ops.Deserialize<List<Op>>(PlanJson.Options),
                JsonValueKind.String => JsonSerializer.Deserialize<List<Op>>(ops.GetString()!, PlanJson.Options),
                JsonValueKind.Object => [ops.Deserialize<Op>(PlanJson.Options)!],
                _ => null,
            };
            if (list is null || list.Count == 0)
            {
                throw new McpException("ops phải là một mảng op có tên trường \"op\". Gọi ops_help để xem danh sách.");
            }

            // Each op needs a non-blank Name; one blank name rejects the whole batch before
            // anything reaches the store.
            if (list.Any(o => string.IsNullOrWhiteSpace(o.Name)))
            {
                throw new McpException("Mỗi op phải có tên trường \"op\".");
            }

            return list;
        }
        catch (JsonException ex)
        {
            throw new McpException("ops không phải mảng op hợp lệ: " + ex.Message);
        }
    }

    /// <summary>
    /// Builds the stale-revision message from the revision the caller saw, the current revision and
    /// the diff lines, joined one per line.
    /// </summary>
    private static McpException Stale(StaleRevException ex)
    {
        string why = string.Join("\n", ex.Diff.Lines);
        return new McpException($"""
            LỆCH REV.
            Bạn nhìn rev {ex.Expected}; hiện plan đang ở rev {ex.Current}.

            {why}

            Gọi diff_since({ex.Current}) để biết đầu cuối, rồi đưa op theo cái hiện tại.
            """);
    }

    /// <summary>
    /// Maps store, op and check failures to McpException so the client receives the message text;
    /// exceptions of any other type propagate unchanged. The first matching catch clause wins.
    /// </summary>
    private static T Guard<T>(Func<T> action)
    {
        try
        {
            return action();
        }
        catch (StaleRevException ex)
        {
            throw Stale(ex);
        }
        catch (OpBatchException ex)
        {
            throw new McpException(ex.Message);
        }
        catch (PlanCheckException ex)
        {
            throw new McpException(ex.Message);
        }
        catch (Exception ex) when (ex is KeyNotFoundException or InvalidOperationException or
                                   InvalidDataException or FileNotFoundException)
        {
            throw new McpException(ex.Message);
        }
    }

    /// <summary>
    /// Builds the compact episode view shared by open_episode and get_plan_summary: revision, frame
    /// rate, layout, the AgentDirect flag, pending proposals, unread note count and one row per
    /// scene.
    /// </summary>
    private static string Summary(PlanStore store)
    {
        PlanDoc doc = store.Load();

        var proposals = Proposals.List(store.Paths, true)
            .Select(p => new { p.Id, p.Why, baseRev = p.BaseRev, ops = p.Ops.Count })
            .ToList();
        // Only notes with status Open count as unread.
        int unread = Inbox.Read(store.Paths).Count(x => x.Status == InboxStatus.Open);
        EpisodeSettings settings = EpisodeSettings.Load(store.Paths);

        return J(new
        {
            path = store.Paths.Root,
            episode = doc.Slug,
            rev = doc.Rev,
            fps = doc.Fps,
            layout = doc.Layout,
            agentDirect = settings.AgentDirect,
            proposals,
            unreadNotes = unread,

            scenes = doc.Scenes.Select(s =>
            {
                // Scene bounds are reported both in seconds and as frames converted through
                // doc.FrameOf, so callers can pass the frame values straight to render_frame.
                double start = PlanDoc.Start(s);
                double end = PlanDoc.End(s);
                int first = doc.FrameOf(start);
                int last = doc.FrameOf(end);
                string id = PlanDoc.SceneId(s);
                string type = PlanDoc.Str(s, "type");
                string cell = PlanDoc.Str(s["cell"], "kind");
                // The background is read from cell.bg; when that node is absent or not an object,
                // bg stays null, otherwise it becomes "type:name", e.g. type "plate" and name
                // "sky" give "plate:sky".
                JsonObject background = s["cell"]?["bg"] as JsonObject;
                string bg = background is null
                    ? null
                    : PlanDoc.Str(background, "type") + ":" + PlanDoc.Str(background, "name");
                // Missing texts or chars arrays are treated as empty, so those scenes report empty
                // lists instead of failing.
                List<string> texts = (s["texts"] as JsonArray ?? new JsonArray()).Select(x => PlanDoc.Str(x, "text")).ToList();
                List<string> chars = (s["chars"] as JsonArray ?? new JsonArray()).Select(x => PlanDoc.Str(x, "type")).ToList();
                // Takes the first cue, in Cues order, that starts within the scene; the 0.06 s
                // tolerance admits a cue starting just before the boundary. For a scene from 10.0
                // to 14.0, a cue at 9.96 counts (9.96 ≥ 9.94), while one at 14.0 does not. When no
                // cue matches, firstCue is null.
                string firstCue = store.Cues
                    .FirstOrDefault(c => c.Start >= start - 0.06 && c.Start < end)?.Text;

                return (object)new { id, start, end, first, last, type, cell, bg, texts, chars, firstCue };
            })
            .ToList(),
        });
    }

    [McpServerTool(Name = "open_episode")]
    [Description("Mở tập. Lần đầu: kèm «plan» (tệp plan.json, thường render\\public\\plans\\<slug>.v6.json) để tạo rev 1 trong <tập>\\ixtavel\\. Trả tóm tắt plan. Gọi đầu mỗi lượt làm việc.")]
    public static string OpenEpisode(
        IxtaVelServer server,
        [Description(EpisodeHelp)] string episode,
        [Description("Tệp plan để mở lần đầu (không bắt buộc)")] string? plan = null,
        [Description("Bản dựng đầy đủ của plan đó, để lấy ảnh nhỏ (không bắt buộc)")] string base_video = null) =>
        Guard(() =>
        {
            // Calls server.Open directly instead of the Open helper, because a missing plan is
            // allowed here as long as a plan file is supplied.
            PlanStore store = server.Open(episode);
            if (!store.Exists)
            {
                // Without a plan argument there is nothing to seed rev 1 from, so the call stops
                // with guidance.
                if (string.IsNullOrWhiteSpace(plan))
                {
                    throw new McpException($"""
                        Thư mục tập «{store.Paths.Dir}» chưa có plan nào.

                        Tôi chỉ tự chọn cấu hình của các thư mục hiện có; không tự điền
                        plan mẫu vào tập mới. Is IxtaVel.exe running from your TẬP folder,
                        or are you passing the default Tnnnn-slug VIDEO folder instead of
                        the code-export releaseRoot?
                        """);
                }

                // The ixtavel root may not exist yet for a new episode, so it is created before
                // Create writes rev 1 into it.
                Directory.CreateDirectory(store.Paths.Root);
                // Seeds the store from the given plan file under the author name "Agent", the same
                // name apply_ops uses; base_video is passed through even when null.
                store.Create(plan, "Agent", base_video);
            }

            // Both a newly created and an already existing episode return the same summary shape.
            return Summary(store);
        });

    [McpServerTool(Name = "get_plan_summary")]
    [Description("Tóm tắt plan: rev, các cảnh (mã, giây, frame, bên, loại ô, nền code, chữ, nhân vật, câu đầu), đề xuất đang chờ, thư chưa đọc.")]
    public static string GetPlanSummary(
        IxtaVelServer server,
        [Description(EpisodeHelp)] string episode) =>
        Guard(() => Summary(Open(server, episode)));

    [McpServerTool(Name = "get_scene")]
    [Description("Toàn bộ một cảnh + các câu lời đọc trong cảnh (số câu dùng cho «cue» của op) + danh sách được chọn cho nền, mascot, nhân vật, ảnh.")]
    public static string GetScene(
        IxtaVelServer server,
        [Description(EpisodeHelp)] string episode,
        [Description("Mã cảnh, ví dụ 2-3")] string scene_id) =>
        Guard(() =>
        {
            PlanStore store = Open(server, episode);
            PlanDoc doc = store.Load();
            // An unknown scene id raises KeyNotFoundException, which Guard reports as a client
            // error.
            JsonObject scene = doc.FindScene(scene_id)
                ?? throw new KeyNotFoundException($"Không có cảnh «{scene_id}» trong tập này.");

            double start = PlanDoc.Start(scene);
            double end = PlanDoc.End(scene);
            string bg = PlanDoc.Str(scene["bg"], "type");

            // The file name is the last '/' segment of the background type. When it carries the
            // "anh-gui-" prefix, its first four characters are dropped before it is used to look
            // up mascot choices. When the scene has no background type, plate and file are null.
            string plate = bg?.Split('/').Last();
            string file = plate?.StartsWith("anh-gui-", StringComparison.OrdinalIgnoreCase) == true
                ? plate[4..]
                : plate;

            // Uses the same 0.06 s window as the summary's firstCue. Each cue keeps its Index as
            // order, the number the tool description links to an op's cue argument.
            var cues = store.Cues
                .Where(c => c.Start >= start - 0.06 && c.Start < end)
                .Select(c => new { order = c.Index, time = c.Start, text = c.Text })
                .ToList();

            long rev = doc.Rev;
            int firstFrame = doc.FrameOf(start);
            int lastFrame = doc.FrameOf(end);

            return J(new
            {
                rev,
                firstFrame,
                lastFrame,
                scene,
                cues,
                choices = new
                {
                    backgrounds = store.Choices.Backgrounds.Select(x => new { key = x.Key, name = x.Name }).ToList(),
                    mascot = store.Choices.SameAction(file).Select(x => new { file = x.File, bieuCam = x.Expression}).ToList(),
                    cast = (scene["chars"] as JsonArray ?? new JsonArray()).Select(character =>
                    {
                        string personage = PlanDoc.Str(character, "type");
                        return new
                        {
                            personage,
                            actions = store.Choices.SameCharacter(personage),
                        };
                    }).Where(x => x.personage is not null).DistinctBy(x => x.personage).ToDictionary(x => x.personage, x => x.actions),
                    photos = store.Choices.Images,
                    news = store.Choices.Captures.Select(x => new
                    { id = x.Id, publisher = x.Publisher, title = x.Title }).ToList(),
                },
            });
        });

    [McpServerTool(Name = "diff_since")]
    [Description("Những gì đã đổi từ một rev: dùng khi bị LỆCH REV.")]
    public static string DiffSince(
        IxtaVelServer server,
        [Description(EpisodeHelp)] string episode,
        [Description("Rev đã biết")] long rev) =>
        Guard(() =>
        {
            PlanStore store = Open(server, episode);
            // Reports the revision range and readable change lines, which is how a caller recovers
            // after a stale-revision error.
            DiffResult diff = store.DiffSince(rev);
            return J(new { fromRev = diff.FromRev, toRev = diff.ToRev, lines = diff.Lines });
        });

    [McpServerTool(Name = "validate")]
    [Description("Chạy zod + check-assets trên plan hiện tại (cùng luật với npm run check).")]
    public static string Validate(
        IxtaVelServer server,
        [Description(EpisodeHelp)] string episode) =>
        Guard(() =>
        {
            // Runs the store's checks on the current plan and returns the ok flag, errors and
            // summary. Failures are returned as data, not thrown.
            CheckResult check = Open(server, episode).Validate();
            return J(new { ok = check.Ok, errors = check.Errors, summary = check.Summary });
        });

    [McpServerTool(Name = "propose_ops")]
    [Description("Đề xuất các op kèm lý do: chưa đụng plan, anh Chấp nhận / Từ chối trong IxtaVel. Mặc định dùng cái này. Bị từ chối ngay nếu op sai hoặc làm hỏng luật. Chỉ sửa cảnh anh hỏi.")]
    public static string ProposeOps(
        IxtaVelServer server,
        [Description(EpisodeHelp)] string episode,
        [Description("Mảng op [{\"op\":\"…\",\"args\":{…}}], xem ops_help")] JsonElement ops,
        [Description("Lý do, nói cho anh đọc")] string why,
        [Description("Rev đang nhìn (nên có)")] long? expected_rev = null) =>
        Guard(() =>
        {
            // The reason is checked before the store is opened, so a missing why fails even for an
            // unknown episode.
            if (string.IsNullOrWhiteSpace(why))
            {
                throw new McpException("Thiếu «why» — nói cho anh biết vì sao sửa, anh mới duyệt được.");
            }

            PlanStore store = Open(server, episode);
            // The revision check runs only when expected_rev is given; when it is omitted, no
            // revision check is made here. On a mismatch, the StaleRevException is raised here so
            // Guard turns it into the same stale message that Apply failures produce.
            if (expected_rev is { } expected && store.CurrentRev() != expected)
            {
                throw new StaleRevException(expected, store.CurrentRev(), store.DiffSince(expected));
            }

            // Ops are parsed only after the revision check, so a stale caller is told about the
            // drift before any op errors.
            Proposal proposal = Proposals.Create(store, Ops(ops), why);
            return J(new { id = proposal.Id, baseRev = proposal.BaseRev, texts = proposal.Texts,
                           next = "Đang chờ anh duyệt trong IxtaVel. Gọi proposal_status để xem kết quả." }) ;
        });

    [McpServerTool(Name = "apply_ops")]
    [Description("Sửa thẳng plan: CHỈ khi anh đã bật «Agent được sửa thẳng». Không thì dùng propose_ops. Cần expected_rev.")]
    public static string ApplyOps(
        IxtaVelServer server,
        [Description(EpisodeHelp)] string episode,
        [Description("Mảng op")] JsonElement ops,
        [Description("Rev đang nhìn")] long expected_rev,
        [Description("Lý do")] string? note = null) =>
        Guard(() =>
        {
            PlanStore store = Open(server, episode);
            // The setting is loaded from disk on every call instead of being cached, so switching
            // AgentDirect takes effect on the next call.
            if (!EpisodeSettings.Load(store.Paths).AgentDirect)
            {
                throw new McpException("""
                    Anh chưa bật «Agent được sửa thẳng», và Rev đã phát hành đầu tiên khóa
                    mặc định này. Đừng tự sửa thư mục apps/ và đừng dùng apply_ops.

                    Anh có thể mở khóa trên màn Plan trong IxtaVel.
                    Nếu muốn giữ an toàn, đổi bằng op setting agentDirect-false rồi dùng propose_ops.
                    """);
            }

            // expected_rev is required here and is passed to Apply; any StaleRevException it
            // raises is mapped by Guard.
            ApplyResult result = store.Apply(Ops(ops), "Agent", expected_rev, note);
            return J(new { rev = result.Rev, text = result.Text });
        });

    [McpServerTool(Name = "proposal_status")]
    [Description("Trạng thái các đề xuất (Pending / Accepted / Partial / Rejected).")]
    public static string ProposalStatus(
        IxtaVelServer server,
        [Description(EpisodeHelp)] string episode) =>
        Guard(() => J(Proposals.List(Open(server, episode).Paths, false)
            .Select(p => new { p.Id, status = p.Status.ToString(), p.Why, p.Texts, p.AppliedRev })
            .ToList()));

    [McpServerTool(Name = "render_frame")]
    [Description("Xem một khung hình của plan hiện tại (PNG, dựng từ đúng composition của video). Tự xem trước khi đề xuất.")]
    public static async Task<IList<ContentBlock>> RenderFrame(
        IxtaVelServer server,
        [Description(EpisodeHelp)] string episode,
        [Description("Số frame")] int frame,
        [Description("Tỉ lệ ảnh, mặc định 0,5")] double scale = 0.5,
        CancellationToken ct = default)
    {
        // This tool does not run inside Guard, so only the McpException from Open is
        // client-friendly; other failures propagate as thrown.
        PlanStore store = Open(server, episode);
        // Scale is clamped to 0.1–1.0: 2.0 becomes 1.0 and 0 becomes 0.1. The PNG is read back
        // from disk and returned both as an image and as its path.
        string png = await server.Stills(store).RenderFrameAsync(store, frame, Math.Clamp(scale, 0.1, 1.0), ct);
        byte[] bytes = await File.ReadAllBytesAsync(png, ct);
        return
        [
            ImageContentBlock.FromBytes(bytes, "image/png"),
            new TextContentBlock { Text = png },
        ];
    }

    [McpServerTool(Name = "contact_sheet")]
    [Description("n ảnh trải đều trong một cảnh, ghép thành một tấm.")]
    public static async Task<IList<ContentBlock>> ContactSheet(
        IxtaVelServer server,
        [Description(EpisodeHelp)] string episode,
        [Description("Mã cảnh")] string scene_id,
        [Description("Số ảnh, mặc định 4, tối đa 12")] int n = 4,
        CancellationToken ct = default)
    {
        PlanStore store = Open(server, episode);
        try
        {
            // n is clamped to 1–12: 0 becomes 1 and 20 becomes 12.
            string path = await server.Stills(store).ContactSheetAsync(store, scene_id, Math.Clamp(n, 1, 12), ct);
            return
            [
                ImageContentBlock.FromBytes(await File.ReadAllBytesAsync(path, ct), "image/png"),
                new TextContentBlock { Text = path },
            ];
        }
        catch (KeyNotFoundException ex)
        {
            throw new McpException(ex.Message);
        }
    }

    [McpServerTool(Name = "inbox_read")]
    [Description("Thư anh gửi Claude về từng cảnh: lời, frame, vùng khoanh (tỉ lệ 0–1), ảnh cắt (đường dẫn đầy đủ). Mặc định chỉ thư chưa xử lý.")]
    public static string InboxRead(
        IxtaVelServer server,
        [Description(EpisodeHelp)] string episode,
        [Description("true = cả thư đã xử lý")] bool all = false) =>
        Guard(() =>
        {
            PlanStore store = Open(server, episode);
            // By default only Open notes are listed; all=true includes handled ones. A stored
            // image path is made absolute through Paths.Resolve, while a missing image stays null.
            return J(Inbox.Read(store.Paths)
                .Where(x => all || x.Status == InboxStatus.Open)
                .Select(x => new
                {
                    id = x.Id,
                    scene = x.SceneId,
                    frame = x.Frame,
                    region = x.Region,
                    text = x.Text,
                    image = x.Image is null ? null : store.Paths.Resolve(x.Image),
                    status = x.Status.ToString(),
                    reply = x.Reply,
                    x.Ts,
                })
                .ToList());
        });

    [McpServerTool(Name = "inbox_ack")]
    [Description("Trả lời thư của anh (hiện ở tab Ghi chú & Agent). done=true khi đã xử lý xong.")]
    public static string InboxAck(
        IxtaVelServer server,
        [Description(EpisodeHelp)] string episode,
        [Description("Mã thư")] string id,
        [Description("Lời trả lời, tiếng Việt")] string? reply,
        bool done = false) =>
        Guard(() =>
        {
            // Ack receives the whole store, not just its paths; reply may be null, and done is
            // passed through unchanged.
            InboxItem item = Inbox.Ack(Open(server, episode), id, reply, done);
            return J(new { id = item.Id, status = item.Status.ToString(), reply = item.Reply });
        });

    [McpServerTool(Name = "list_fx2d")]
    [Description("Các kỹ thuật thư viện 2D IxtaVel vẽ được (mã, nhóm, tên, dùng khi nào, trạng thái). «situation» lọc theo tình huống của thư viện, ví dụ «Nhận tin xấu»; bỏ trống = tất cả kèm danh sách tình huống.")]
    public static string ListFx2d(
        IxtaVelServer server,
        [Description(EpisodeHelp)] string episode,
        [Description("tình huống (không bắt buộc)")] string? situation = null) =>
        Guard(() =>
        {
            PlanChoices lib = Open(server, episode).Choices;
            // The filter is a trimmed, case-insensitive substring match against any of an effect's
            // situations, e.g. "tin xấu" matches "Nhận tin xấu". A blank filter returns every
            // effect. The full situation list is returned in both cases.
            IReadOnlyList<FxChoice> shown = string.IsNullOrWhiteSpace(situation)
                ? lib.Fx
                : lib.Fx.Where(f => f.Situations.Any(s => s.Contains(situation.Trim(), StringComparison.CurrentCultureIgnoreCase))).ToList();

            return J(new
            {
                situations = lib.FxSituations,
                fx = shown.Select(f => new { code = f.Code, tab = f.Tab, name = f.Name,
                                             use = f.Use, status = f.Status, kind = f.Kind }).ToList(),
            });
        });

    [McpServerTool(Name = "list_acts")]
    [Description("Các động tác nhân vật phụ làm được (mã, tên, nhóm, tay, đồ vật) và danh sách đồ vật. Dùng với op set_cast_act.")]
    public static string ListActs(
        IxtaVelServer server,
        [Description(EpisodeHelp)] string episode) =>
        Guard(() =>
        {
            // Returns the prop list alongside the acts so a caller can check an act's prop against
            // it.
            PlanChoices lib = Open(server, episode).Choices;
            return J(new
            {
                props = lib.ActProps,
                acts = lib.Acts.Select(a => new { code = a.Code, name = a.Name, tab = a.Tab,
                                                  uses = a.Uses, prop = a.Prop }).ToList(),
            });
        });

    [McpServerTool(Name = "list_gfx_kinds")]
    [Description("Danh mục đồ hoạ code dùng lại được: kiểu, tên, nhóm, dùng khi nào, tham số. Dùng với op set_gfx_kind, set_gfx_params.")]
    public static string ListGfxKinds(
        IxtaVelServer server,
        [Description(EpisodeHelp)] string episode) =>
        Guard(() => J(new
        {
            kinds = Open(server, episode).Choices.GfxKinds.Select(g => new
            {
                g.Kieu, g.Ten, g.Nhom, g.DungKhi, g.ThamSo,
            }).ToList(),
        }));

    [McpServerTool(Name = "list_claims")]
    [Description("Sổ nguồn của tập: khẳng định, cảnh, trạng thái (khop, lech, chuaTim), nguồn chính. Dùng với op set_claim_source.")]
    public static string ListClaims(
        IxtaVelServer server,
        [Description(EpisodeHelp)] string episode) =>
        Guard(() => J(new { claims = Open(server, episode).Choices.Claims }));

    [McpServerTool(Name = "list_real_photos")]
    [Description("Ảnh thật có giấy phép của tập: mã, giấy phép, ghi công, nội dung. Dùng với op set_real_photo.")]
    public static string ListRealPhotos(
        IxtaVelServer server,
        [Description(EpisodeHelp)] string episode) =>
        Guard(() => J(new
        {
            photos = Open(server, episode).Choices.RealPhotos.Select(p => new
            {
                p.Id, license = p.License, credit = p.GhiCong, content = p.NoiDung, scene = p.Scene,
            }).ToList(),
        }));

    [McpServerTool(Name = "ops_help")]
    [Description("Từ vựng op đầy đủ (giống docs\\OPS.md). Chỉ các op này mới được dùng.")]
    public static string OpsHelp() => OpRegistry.Doc();
}
