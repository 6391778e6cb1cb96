/*
 * Provides three static helpers. SafeFile reads files with retries while another process holds
 * them, and writes by filling a unique temp file and then moving it over the target. GfxRequest
 * loads a plan, selects the cues and timed words that fall inside one scene, and writes a text
 * request file for that scene. NewEpisode validates a slug and extracts the spoken section of a
 * markdown script. It copies the script and voice into an episode folder, then runs the build
 * steps. RunAsync calls Prepare, which calls SpokenPart, and FromVoiceAsync only forwards to
 * RunAsync.
 */
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using SelviVan.Plan;
using Resources;

namespace SelviVan.Store;

/// <summary>Đọc/ghi file atomic: ghi <c>.tmp</c> rồi <c>replace</c> + lưu bản cũ — không bao giờ cắt cụt.</summary>
public static class SafeFile
{
    /// <summary>
    /// Opening with ReadWrite|Delete sharing lets the read succeed while a writer still has the
    /// file open. A failed open sleeps 15 ms and loops again. With the default of 40, a locked file
    /// gets up to 41 opens, roughly 600 ms of waiting, before the exception escapes.
    /// </summary>
    public static string ReadAllText(string path, int attempts = 40)
    {
        for (int n = 0; ; n++)
        {
            try
            {
                using FileStream s = new(path, FileMode.Open, FileAccess.Read,
                    FileShare.ReadWrite | FileShare.Delete);
                using StreamReader r = new(s, Encoding.UTF8);
                return r.ReadToEnd();
            }
            catch (IOException) when (n < attempts && File.Exists(path) || n < 3)
            { Thread.Sleep(15); }
            // Không cầm được (vẫn bị giữ) → thử tiếp; hết lượt mới ném.
            catch (UnauthorizedAccessException) when (n < attempts) { Thread.Sleep(15); }
        }
    }

    /// <summary>
    /// The text is written in full to a temp sibling before the target is touched. The target is
    /// then replaced in one move, so a reader sees either the old content or the new content.
    /// </summary>
    public static void WriteAtomic(string path, string text, string? keepPrevious = null)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        // The process id plus six characters of a fresh Guid keep concurrent writers apart.
        // CreateNew throws instead of reusing a leftover file with the same name.
        string tmp = $"{path}{StringTable.CachedText168()}{Environment.ProcessId}{StringTable.CachedText168()}{Guid.NewGuid().ToString(StringTable.CachedText244())[..6]}{StringTable.CachedText245()}";
        using (FileStream s = new(tmp, FileMode.CreateNew, FileAccess.Write, FileShare.None))
        using (StreamWriter w = new(s, new UTF8Encoding(false)))
        {
            w.Write(text);
            w.Flush();
            // Flush(true) pushes OS buffers to disk before the rename, so the move never publishes
            // content that is still only in memory.
            s.Flush(true);
        }
        for (int n = 0; ; n++)
        {
            try
            {
                // The backup copy is taken inside the retry loop, just before the move, so
                // keepPrevious holds the exact content being replaced.
                if (keepPrevious is not null && File.Exists(path))
                    File.Copy(path, keepPrevious, overwrite: true);
                File.Move(tmp, path, overwrite: true);
                return;
            }
            catch (Exception ex) when ((ex is IOException or UnauthorizedAccessException) && n < 50)
            {
                Thread.Sleep(20);
            }
        }
    }
}

/// <summary>Tạo file yêu cầu đồ họa cho một cảnh: các cue, các từ kèm thời điểm trong cảnh.</summary>
public static class GfxRequest
{
    /// <summary>
    /// Throws InvalidDataException when the scene id is not in the plan. The file is written
    /// directly, not through SafeFile, and replaces any earlier request for the same scene.
    /// </summary>
    public static string Write(PlanStore store, string sceneId)
    {
        PlanDoc doc = store.Load();
        JsonObject scene = doc.FindScene(sceneId)
            ?? throw new InvalidDataException(StringTable.CachedText159() + sceneId + StringTable.CachedText160());
        double start = PlanDoc.Start(scene), end = PlanDoc.End(scene);
        // Lấy cả cue/từ bắt đầu sớm tối đa 60ms trước cảnh.
        List<Cue> cues = store.Cues.Where(c => c.Start >= start - 0.06 && c.Start < end).ToList();
        StringBuilder words = new();
        // Offsets are relative to the scene start, so a word at 11.97 in that scene is written
        // with offset −0.03.
        foreach (Syllable w in store.Words.Where(c => c.Start >= start - 0.06 && c.Start < end))
            words.Append(w.Text).Append(StringTable.CachedText246())
                .Append((w.Start - start).ToString(StringTable.CachedText164())).Append(StringTable.CachedText121());

        StringBuilder sb = new();
        sb.AppendLine(StringTable.CachedText247() + sceneId + StringTable.CachedText162() + doc.Slug);
        sb.AppendLine();
        sb.AppendLine(StringTable.CachedText163() + (end - start).ToString(StringTable.CachedText164()) + StringTable.CachedText165()
            + ((PlanDoc.Str(scene, StringTable.CachedText166()) ?? StringTable.CachedText167()) + StringTable.CachedText248()
               + (PlanDoc.Str(scene[StringTable.CachedText249()], StringTable.CachedText250()) ?? StringTable.CachedText251())) + StringTable.CachedText168());
        sb.AppendLine();
        sb.AppendLine(StringTable.CachedText169());
        foreach (Cue c in cues)
            sb.AppendLine(StringTable.CachedText170() + c.Index + StringTable.CachedText171() + c.Text);
        sb.AppendLine();
        sb.AppendLine(StringTable.CachedText252());
        // Trim removes only leading and trailing whitespace from the joined word list.
        sb.AppendLine(words.ToString().Trim());
        sb.AppendLine();
        sb.AppendLine(StringTable.CachedText253());
        sb.AppendLine(StringTable.CachedText254() + doc.Slug + StringTable.CachedText255() + sceneId
            + StringTable.CachedText256() + sceneId + StringTable.CachedText257() + sceneId + StringTable.CachedText258());
        sb.AppendLine();
        sb.AppendLine(StringTable.CachedText259());
        sb.AppendLine(StringTable.CachedText260());
        sb.AppendLine(StringTable.CachedText261());
        sb.AppendLine(StringTable.CachedText262());
        sb.AppendLine(StringTable.CachedText263());
        sb.AppendLine(StringTable.CachedText264() + doc.Slug + StringTable.CachedText265());

        // Requests go into a subfolder of the store directory, one file per scene id, created if
        // needed.
        string dir = Path.Combine(store.Paths.Dir, StringTable.CachedText266());
        Directory.CreateDirectory(dir);
        string file = Path.Combine(dir, sceneId + StringTable.CachedText183());
        File.WriteAllText(file, sb.ToString(), new UTF8Encoding(false));
        return file;
    }
}

/// <summary>Tạo tập mới: tách phần lời giữa hai marker, chép script + voice vào thư mục tập rồi chạy các khâu.</summary>
public static partial class NewEpisode
{
    /// <summary>
    /// Accepts lowercase letter/digit groups joined by single hyphens. "tap-12" passes, while
    /// "Tap_12", "a--b" and "-a" are rejected.
    /// </summary>
    [System.Text.RegularExpressions.GeneratedRegex("^[a-z0-9]+(-[a-z0-9]+)*$")]
    private static partial System.Text.RegularExpressions.Regex SlugRe();
    /// <summary>
    /// \b stops "## KHỐI AB" from matching. Because the match runs to the end of the line, the
    /// spoken text starts after the heading.
    /// </summary>
    [System.Text.RegularExpressions.GeneratedRegex("^## KHỐI A\\b.*$", System.Text.RegularExpressions.RegexOptions.Multiline)]
    private static partial System.Text.RegularExpressions.Regex MarkerA();
    /// <summary>
    /// The first B heading after A ends the section. Without one, everything after A is taken.
    /// </summary>
    [System.Text.RegularExpressions.GeneratedRegex("^## KHỐI B\\b", System.Text.RegularExpressions.RegexOptions.Multiline)]
    private static partial System.Text.RegularExpressions.Regex MarkerB();

    /// <summary>Phần lời: sau dòng marker A, trước marker B (nếu có), cắt khoảng trắng rồi nối thêm phần đuôi.</summary>
    public static string SpokenPart(string markdown)
    {
        // The Replace runs before the markers are matched, so matching works on the replaced text.
        string txt = markdown.Replace(StringTable.CachedText67(), StringTable.CachedText66());
        var m = MarkerA().Match(txt);
        if (!m.Success) throw new InvalidDataException(StringTable.CachedText267());
        string after = txt[(m.Index + m.Length)..];
        var n = MarkerB().Match(after);
        // For "## KHỐI A\nHello\n## KHỐI B", this yields "Hello" before the suffix is appended. An
        // A heading followed directly by B throws on the next line.
        string spoken = (n.Success ? after[..n.Index] : after).Trim();
        if (spoken.Length == 0) throw new InvalidDataException(StringTable.CachedText268());
        return spoken + StringTable.CachedText70();
    }

    /// <summary>Tạo tập từ script đã có trong thư mục tập và một file voice.</summary>
    public static async Task<string> FromVoiceAsync(string renderDir, string root, string voice,
        Action<string>? onLine, CancellationToken ct, bool replaceVoice = false)
    {
        // The slug is the folder name of root, and the episode's own script is the source. The
        // copy loop later skips any source that resolves to its destination path.
        string script = EpisodeSteps.ScriptFile(root);
        if (!File.Exists(script)) throw new InvalidOperationException(StringTable.CachedText1963());
        return await RunAsync(renderDir, Path.GetFileName(root), script, voice, onLine, ct, replaceVoice);
    }

    /// <summary>
    /// Tạo thư mục tập: chép script + voice, ghi phần lời.
    /// Không ghi đè file đã tồn tại với nội dung khác.
    /// </summary>
    public static string Prepare(string renderDir, string slug, string script, string voice, bool replaceVoice = false)
    {
        // All checks, including SpokenPart below, run before anything is created, so bad input
        // leaves the disk unchanged.
        if (!SlugRe().IsMatch(slug))
            throw new InvalidDataException(StringTable.CachedText269() + slug + StringTable.CachedText270());
        if (!File.Exists(script)) throw new FileNotFoundException(StringTable.CachedText271() + script);
        if (!File.Exists(voice)) throw new FileNotFoundException(StringTable.CachedText272() + voice);
        // By default the folder is derived from renderDir. In customer mode, an active channel
        // supplies its own episode folder instead.
        string dir = Path.GetFullPath(Path.Combine(renderDir, StringTable.CachedText189(), StringTable.CachedText190(), slug));
        if (Engine.EngineContext.Current.IsCustomer)
        {
            var chCustomer = Engine.ActiveChannel.Get(Engine.EngineContext.Current);
            if (chCustomer is not null)
                dir = chCustomer.EpisodeDir(slug);
        }
        string episode = Path.Combine(dir, StringTable.CachedText201());
        string scriptFile = Path.Combine(episode, StringTable.CachedText202());
        string voiceFile = Path.Combine(episode, StringTable.CachedText203());
        string episodeMd = Path.Combine(episode, StringTable.CachedText236());
        string spoken = SpokenPart(File.ReadAllText(script, Encoding.UTF8));

        // **Hai file nguồn kiểm tra TRƯỚC, chép SAU** — hỏng giữa chừng không để lại tập đã chép được một nửa.
        foreach (var (src, dst) in replaceVoice
            ? [(script, scriptFile)]
            : new[] { (script, scriptFile), (voice, voiceFile) })
        {
            if (File.Exists(dst) && !File.ReadAllBytes(src).SequenceEqual(File.ReadAllBytes(dst)))
                throw new InvalidOperationException(StringTable.CachedText273() + slug + StringTable.CachedText274()
                    + Path.GetFileName(dst) + StringTable.CachedText275());
        }

        Directory.CreateDirectory(episode);
        // Both files are always copied, except where source and destination are the same path,
        // which avoids copying a file onto itself.
        foreach (var (src, dst) in new[] { (script, scriptFile), (voice, voiceFile) })
            if (!Path.GetFullPath(src).Equals(Path.GetFullPath(dst), StringComparison.OrdinalIgnoreCase))
                File.Copy(src, dst, overwrite: true);
        File.WriteAllText(episodeMd, spoken, new UTF8Encoding(false));
        // Returns the episode root, not the inner subfolder holding the copied files.
        return dir;
    }

    /// <summary>
    /// Tạo tập từ script + voice: chuẩn bị thư mục, chạy các khâu chưa xong, lấy khung rồi ghi vào kho kế hoạch của tập.
    /// </summary>
    public static async Task<string> RunAsync(string renderDir, string slug, string script, string voice,
        Action<string>? onLine, CancellationToken ct, bool replaceVoice = false)
    {
        string episodeDir = Prepare(renderDir, slug, script, voice, replaceVoice);
        onLine?.Invoke(StringTable.CachedText1964());
        Serilog.Log.Information(StringTable.CachedText1965(), Path.Combine(episodeDir, StringTable.CachedText201()));
        // Outside customer mode, one Node tool handles the whole build, and none of the stage
        // bookkeeping below applies.
        if (!Engine.EngineContext.Current.IsCustomer)
        {
            await Processes.NodeTool.RunAsync(
                Processes.NodeTool.CreateToolStartInfo(renderDir, StringTable.CachedText1966(), slug),
                onLine, ct);
            return episodeDir;
        }

        // Customer mode needs the channel that owns the episode folder and throws without it.
        var ch = Engine.ChannelStore.OfEpisode(episodeDir)
            ?? throw new InvalidOperationException(StringTable.CachedText1967());
        var stages = BuildStages.ForVoice(renderDir, episodeDir);
        await RunStep(StringTable.CachedText156(), StringTable.CachedText1968(), StringTable.CachedText1969(), slug);
        await RunStep(StringTable.CachedText1970(), StringTable.CachedText1971(), StringTable.CachedText1972(), slug);
        await RunStep(StringTable.CachedText788(), StringTable.CachedText1973(), StringTable.CachedText1974(), slug);
        await RunStep(StringTable.CachedText1975(), StringTable.CachedText138(), StringTable.CachedText1976(), slug);

        string khungFile = Path.Combine(renderDir, StringTable.CachedText308(), StringTable.CachedText1632(), slug + StringTable.CachedText1977());
        // The frame is fetched again when its stage is unmarked or the file is gone. The path
        // returned by KhungAsync replaces the default one.
        if (!stages.Done(StringTable.CachedText1978()) || !File.Exists(khungFile))
        {
            onLine?.Invoke(StringTable.CachedText1979());
            khungFile = await Hub.PlanClient.KhungAsync(renderDir, ch, slug, onLine, ct);
            stages.Mark(StringTable.CachedText1978());
        }

        // Unlike the other steps, this one gets a path relative to renderDir rather than the slug.
        await RunStep(StringTable.CachedText1494(), StringTable.CachedText142(), StringTable.CachedText1980(),
            Path.Combine(StringTable.CachedText308(), StringTable.CachedText764(), slug, StringTable.CachedText766()));
        await RunStep(StringTable.CachedText1981(), StringTable.CachedText144(), StringTable.CachedText1982(), slug);

        // An existing plan is replaced and a missing one is created. The store is disposed before
        // the final mark, so that mark records only a completed write.
        using (var store = PlanStore.Open(episodeDir, null, renderDir))
        {
            if (store.Exists)
                store.Replace(khungFile, StringTable.CachedText192(), StringTable.CachedText1983());
            else
                store.Create(khungFile, StringTable.CachedText192());
        }

        stages.Mark(StringTable.CachedText1961());
        onLine?.Invoke(StringTable.CachedText1984());
        return episodeDir;

        // A step is marked only after its tool returns normally. A failed or cancelled step
        // therefore runs again on the next call, while finished ones are skipped.
        async Task RunStep(string key, string label, string tool, params string[] args)
        {
            if (stages.Done(key)) return;
            onLine?.Invoke(StringTable.CachedText2615() + label);
            await Processes.NodeTool.RunAsync(Processes.NodeTool.CreateToolStartInfo(renderDir, tool, args), onLine, ct);
            stages.Mark(key);
        }
    }
}
