/*
 * Builds the instruction text for one workflow step and joins the step's template files into the
 * text that Build receives. Build loads the plan, starts from the command values (a fixed set for
 * customers, otherwise the repo's commands.json), and lays the channel voice values over them. It
 * then fills the template's {key} placeholders and, depending on the step, wraps the result with
 * header lines, an effects table and a scene schedule. Any step without its own case gets only the
 * filled template.
 */
using System.Text;
using System.Text.Json.Nodes;
using SelviVan.Engine;
using SelviVan.Plan;

namespace SelviVan.Store;

/// <summary>
/// Dựng lời hướng dẫn cho từng bước: template đã điền giá trị tập/kênh, kèm
/// bảng hiệu ứng và lịch cảnh khi bước cần.
/// </summary>
public static class RoleBrief
{
    /// <summary>Nội dung template của một bước: các file trong DevFiles ghép lại.</summary>
    public static string DevTemplate(string renderDir, string step)
    {
        // The templates root is made absolute, and each relative path from DevFiles is resolved
        // under it.
        var docs = Path.GetFullPath(Path.Combine(renderDir, "docs", "claude", "templates"));
        // A step missing from DevFiles throws instead of yielding empty text, and the lookup is
        // case-sensitive.
        if (!DevFiles.TryGetValue(step, out var files))
            throw new InvalidDataException(
                "Bước dựng máy-đọc không xác định được template: " + step + ".");
        // Templates of one step are joined in DevFiles order with a "---" rule between them;
        // slashes become the system's separator.
        return string.Join("\n\n---\n\n", files.Select(path => File.ReadAllText(
            Path.Combine(docs, path.Replace('/', Path.DirectorySeparatorChar)))));
    }

    /// <summary>Bảng hiệu ứng đồ hoạ: mỗi loại một dòng JSON.</summary>
    static string GfxHint(PlanChoices choices)
    {
        var hint = new StringBuilder();
        // Each GfxKinds entry becomes one Markdown bullet holding a one-line JSON object, with its
        // ThamSo joined by single spaces into runCmd, so ["a","b"] gives "a b".
        foreach (var gfx in choices.GfxKinds)
            hint.AppendLine($"  - `{{\"kind\":\"{gfx.Kieu}\",\"group\":\"{gfx.Nhom}\",\"name\":\"{gfx.Ten}\",\"when\":\"{gfx.DungKhi}\",\"runCmd\":\"{string.Join(" ", gfx.ThamSo)}\"}}`");
        return hint.ToString();
    }

    /// <summary>Lịch cảnh: mỗi cảnh kèm độ dài và các câu bắt đầu trong cảnh.</summary>
    static string ScenePlan(PlanStore store, PlanDoc doc)
    {
        var plan = new StringBuilder();
        // Each scene gets one line with its id, its length and the cues that start inside it.
        foreach (var scene in doc.Scenes)
        {
            var start = PlanDoc.Start(scene);
            var end = PlanDoc.End(scene);
            // A cue belongs to a scene when it starts at or after start - 0.06 and before end. For
            // a 10–14.5 s scene, a cue at 9.95 is listed, one at 9.9 is not, and one at 14.5 goes
            // to the next scene. A scene with no cues still gets a line that ends after the colon.
            plan.AppendLine($"- **{PlanDoc.SceneId(scene)}** ({end - start:0.#}s): " +
                string.Join(" / ", store.Cues.Where(cue => cue.Start >= start - 0.06 && cue.Start < end)
                    .Select(cue => $"[{cue.Index}]{cue.Text}")));
        }
        return plan.ToString();
    }

    /// <summary>Giá trị lệnh: khách dùng bộ cố định, còn lại đọc từ commands.json của repo.</summary>
    public static IReadOnlyDictionary<string, string> Commands(string slug, string episode,
        bool customer)
    {
        // Outside customer mode the episode argument is not used and every value comes from the
        // repo file.
        if (!customer) return FromRepo(slug);
        // planRef and stateRef are built from the episode path, so they follow wherever the
        // episode folder is.
        return new Dictionary<string, string>
        {
            ["slug"] = slug,
            ["episode"] = episode,
            ["planRef"] = Path.Combine(episode, "tintuc.plan.json"),
            ["stateRef"] = Path.Combine(episode, "publish-state.json"),
            ["libRef"] = "programs/2026",
            ["shared"] = "thuvien-chung",
            ["assetPub"] = "thuvien-chung",
            ["lcha"] = "hana",
            ["lchaAsset"] = "hana_asset",
            ["central-upload"] = "upload",
            ["central-register"] = "register",
        };
    }

    /// <summary>
    /// Each top-level property of commands.json becomes one key, with every "{slug}" in its value
    /// replaced by the slug. A null value becomes an empty string.
    /// </summary>
    static Dictionary<string, string> FromRepo(string slug)
    {
        var render = RenderLocator.FindOrThrow();
        var path = Path.GetFullPath(Path.Combine(render, "docs", "claude", "templates",
            "execution-cli", "commands.json"));
        var m = new Dictionary<string, string>();
        foreach (var (key, node) in PlanJson.ParseObject(File.ReadAllText(path)))
            m[key] = (node?.GetValue<string>() ?? "").Replace("{slug}", slug, StringComparison.Ordinal);
        return m;
    }

    /// <summary>
    /// Placeholders are replaced literally, one key at a time in enumeration order. A {name} that
    /// has no value stays in the text. A value that itself contains "{other}" is filled again if
    /// "other" comes later in the enumeration.
    /// </summary>
    public static string Fill(string template, IReadOnlyDictionary<string, string> values)
    {
        var result = template;
        foreach (var (key, value) in values)
            result = result.Replace("{" + key + "}", value, StringComparison.Ordinal);
        return result;
    }

    /// <summary>Giá trị kênh theo danh mục giọng đang nạp.</summary>
    public static Dictionary<string, string> ChannelValues(Channel? channel)
        => ChannelValues(channel, VoiceCatalogStore.Cached(EngineContext.Current));

    /// <summary>Giá trị giọng của kênh cùng tên kênh (mặc định "kênh hiện tại").</summary>
    public static Dictionary<string, string> ChannelValues(Channel? channel, VoiceCatalog catalog)
    {
        var values = VoiceProfile.Of(channel).Values(catalog, channel);
        // TEN_KENH is set after the profile values, so it overrides any same key from them. A null
        // channel gets the default label.
        values["TEN_KENH"] = channel?.Name ?? "kênh hiện tại";
        return values;
    }

    /// <summary>
    /// The scene argument is required only by the gfx-demo-plan step, and store.Paths.Root is
    /// passed on as the episode.
    /// </summary>
    public static string Build(PlanStore store, string step, string template,
        string? scene = null)
    {
        var doc = store.Load();
        // Khách: giá trị kênh lấy theo kênh của tập; còn lại dùng giá trị mặc định.
        var engineCtx = EngineContext.Current;
        // The command values are copied first, so the channel overlay below never changes the
        // dictionary that Commands returned.
        var values = new Dictionary<string, string>(
            Commands(doc.Slug, store.Paths.Root, engineCtx.IsCustomer));
        // Channel values are written after the command values and win on any shared key. Outside
        // customer mode a null channel is passed, so the defaults are used.
        foreach (var (key, value) in ChannelValues(engineCtx.IsCustomer
            ? ChannelStore.OfEpisode(store.Paths.Root) : null))
            values[key] = value;
        var hint = new StringBuilder();
        switch (step)
        {
            case "brief-music":
                hint.AppendLine($"开始生成这一集的 **第一步 — 连续背景音乐**：{doc.Slug}");
                hint.AppendLine();
                // {MOOD_HINT} is replaced after Fill, so it takes the effects table and never a
                // value from the dictionary.
                hint.AppendLine(Fill(template, values).Replace("{MOOD_HINT}", GfxHint(store.Choices), StringComparison.Ordinal));
                hint.AppendLine("然后告诉 Khải \"已创建好了。请粘贴到 Claude Cowork 中。\"");
                hint.AppendLine(ScenePlan(store, doc));
                break;
            case "brief-music-demo":
                hint.AppendLine($"开始生成这一集的 **演示背景音乐**：{doc.Slug}");
                hint.AppendLine();
                hint.AppendLine(Fill(template, values).Replace("{MOOD_HINT}", GfxHint(store.Choices), StringComparison.Ordinal));
                hint.AppendLine("然后告诉 Khải \"已创建好了。请粘贴到 Claude Cowork 中。\"");
                hint.AppendLine(ScenePlan(store, doc));
                break;
            // This case prints the effects table as its own block after the instruction line,
            // instead of inserting it through a placeholder.
            case "brief-lines":
                hint.AppendLine($"开始生成这一集的 **第二步 — 完整的歌词和人物**：{doc.Slug}");
                hint.AppendLine();
                hint.AppendLine(Fill(template, values));
                hint.AppendLine("对于歌词，逐行校对/修改歌词内容用的效果，必须完全使用下面的词汇表。");
                hint.AppendLine(GfxHint(store.Choices));
                hint.AppendLine("然后告诉 Khải \"歌词已创建好了。请粘贴到 Claude Cowork 中。\"");
                hint.AppendLine(ScenePlan(store, doc));
                break;
            case "brief-lines-demo":
                hint.AppendLine($"开始生成这一集的 **第二步 — 具有角色锁定语音的歌词、人物剧本和音频测试**：{doc.Slug}");
                hint.AppendLine();
                hint.AppendLine(Fill(template, values));
                hint.AppendLine("然后告诉 Khải \"歌词已创建好了。请粘贴到 Claude Cowork 中。\"");
                hint.AppendLine(ScenePlan(store, doc));
                break;
            // This case adds only a header line and never adds the scene schedule.
            case "demo-music-brief":
                hint.AppendLine($"开始生成这一集的 **背景音乐请求单**：{doc.Slug}");
                hint.AppendLine();
                hint.AppendLine(Fill(template, values));
                break;
            // A missing scene throws before Fill runs, and the text DienRequest.Brief returns is
            // appended as-is, without a trailing newline.
            case "gfx-demo-plan":
                hint.Append(DienRequest.Brief(store,
                    scene ?? throw new InvalidDataException("Bước này cần chỉ rõ cảnh (scene)."),
                    Fill(template, values)));
                break;
            // The remaining DevFiles steps, such as create-demo and register-product, land here
            // along with any unknown step.
            default:
                hint.AppendLine(Fill(template, values));
                break;
        }
        return hint.ToString();
    }

    /// <summary>Bước → danh sách template (đường dẫn tương đối theo thư mục
    /// templates) của bước đó.</summary>
    public static readonly IReadOnlyDictionary<string, string[]> DevFiles =
        new Dictionary<string, string[]>
        {
            ["brief-music"] = new[] { "logics/bgm-prompt-template.md", "logics/gfx-focus-prompt-template.md" },
            ["brief-music-demo"] = new[] { "logics/bgm-demo-prompt-template.md" },
            ["brief-lines"] = new[] { "logics/lyrics-collab-template.md" },
            ["brief-lines-demo"] = new[] { "logics/lyrics-collab-template.md" },
            ["demo-music-brief"] = new[] { "logics/bgm-prompt-template.md" },
            ["gfx-demo-plan"] = new[] { "scripts/13-fileSchema-demo-plan.md" },
            ["create-demo"] = new[] { "scripts/15a-fileSchema-studio-html.md" },
            ["create-demo-studio"] = new[] { "scripts/studio-bundle/41-create-studio-packages.md" },
            ["register-product"] = new[] { "scripts/14ab-fileSchema-book1.md" },
            ["execution-set"] = new[] { "playback-name-set/1-tiktok-shop-gfx-effect-find-keyword.md" },
            ["create-demo-workset"] = new[] { "scripts/15b-workset-templates.md" },
        };
}
