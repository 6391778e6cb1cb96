/*
 * Prepares a per-channel working store under engine.RunRoot/channel.Code and returns its render
 * directory. Ensure creates the folders, then links channel folders, the shared runtime modules
 * and the engine source folders into it through Junction. It then copies the engine source files
 * and theme files in, writes the file held in envDich only when it is absent, and writes the
 * tokens and manifest last. Junction keeps a link that already points at its target, replaces a
 * link that points elsewhere, and refuses a real directory, so Ensure can be run again over an
 * existing store.
 */
using System.Diagnostics;
using Resources;

namespace SelviVan.Engine;

/// <summary>Kho làm việc của kênh trong thư mục chạy của engine.</summary>
public static class ChannelRuntime
{
    /// <summary>
    /// Builds the same path that Ensure returns but creates nothing, so callers can locate the
    /// render folder without preparing the store.
    /// </summary>
    public static string RenderDir(EngineContext engine, Channel channel)
        => Path.Combine(engine.RunRoot, channel.Code, StringTable.CachedText890());

    /// <summary>
    /// Engine source subfolders that Ensure links into the remotion folder; any that are missing
    /// from the engine source are skipped.
    /// </summary>
    private static readonly string[] ThuMuc =
        { StringTable.CachedText773(), StringTable.CachedText757(), StringTable.CachedText1650(), StringTable.CachedText778(), StringTable.CachedText1651() };

    /// <summary>Chuẩn bị kho rồi trả thư mục kết xuất của lần chạy.
    /// Trong thư mục đã có thư mục module thì bỏ qua bước trỏ tới runtime.</summary>
    public static string Ensure(EngineContext engine, Channel channel)
    {
        string kho = Path.Combine(engine.RunRoot, channel.Code);
        string render = Path.Combine(kho, StringTable.CachedText890());
        string remotion = Path.Combine(render, StringTable.CachedText308());
        // CreateDirectory also creates render and remotion as parent folders, and does nothing
        // when a folder already exists.
        Directory.CreateDirectory(Path.Combine(remotion, StringTable.CachedText1632()));
        Directory.CreateDirectory(Path.Combine(render, StringTable.CachedText151()));
        Directory.CreateDirectory(Path.Combine(kho, StringTable.CachedText699()));
        Directory.CreateDirectory(Path.Combine(kho, StringTable.CachedText773(), StringTable.CachedText766()));
        Directory.CreateDirectory(channel.EpisodesDir);
        Directory.CreateDirectory(channel.FontsDir);
        Directory.CreateDirectory(Path.Combine(channel.MascotDir, StringTable.CachedText1494()));

        // Junction creates its target first, so none of these links points at a missing folder.
        Junction(Path.Combine(kho, StringTable.CachedText190()), channel.EpisodesDir);
        Junction(Path.Combine(remotion, StringTable.CachedText764()), channel.EpisodesDir);
        Junction(Path.Combine(remotion, StringTable.CachedText1633()), channel.FontsDir);
        Junction(Path.Combine(remotion, StringTable.CachedText1634()), channel.MascotDir);
        Directory.CreateDirectory(Path.Combine(channel.Dir, StringTable.CachedText1635()));
        Junction(Path.Combine(remotion, StringTable.CachedText1636()), Path.Combine(channel.Dir, StringTable.CachedText1635()));
        Junction(Path.Combine(kho, StringTable.CachedText773(), StringTable.CachedText766(), StringTable.CachedText1494()), Path.Combine(channel.MascotDir, StringTable.CachedText1494()));
        string modules = Path.Combine(render, StringTable.CachedText1637());
        // Chưa có thì trỏ tới bản dùng chung trong thư mục runtime.
        if (!Directory.Exists(modules))
            Junction(modules, Path.Combine(engine.RuntimeDir, StringTable.CachedText1638(), StringTable.CachedText1637()));
        // This check runs only after the channel links are made, so a null EngineDir throws with
        // those links already in place.
        string engineSrc = engine.EngineDir ?? throw new InvalidOperationException(StringTable.CachedText1639());
        foreach (string d in ThuMuc)
        {
            string kho_d = Path.Combine(engineSrc, StringTable.CachedText308(), d);
            if (Directory.Exists(kho_d)) Junction(Path.Combine(remotion, d), kho_d);
        }
        // Copies top-level files only and overwrites them each run. The file named by
        // CachedText775 is skipped because it is written below only when it is missing, so an
        // existing per-run copy is kept.
        foreach (string f in Directory.EnumerateFiles(Path.Combine(engineSrc, StringTable.CachedText308())))
            if (!Path.GetFileName(f).Equals(StringTable.CachedText775(), StringComparison.OrdinalIgnoreCase))
                File.Copy(f, Path.Combine(remotion, Path.GetFileName(f)), true);
        string themeGoc = Path.Combine(engineSrc, StringTable.CachedText699());
        if (Directory.Exists(themeGoc))
            foreach (string f in Directory.EnumerateFiles(themeGoc))
                File.Copy(f, Path.Combine(kho, StringTable.CachedText699(), Path.GetFileName(f)), true);
        string envDich = Path.Combine(remotion, StringTable.CachedText775());
        if (!File.Exists(envDich))
            File.WriteAllText(envDich, StringTable.CachedText1640());
        // The tokens and manifest are written after the theme copy, so they overwrite any file of
        // the same name copied from the engine theme folder.
        Theme.WriteTokens(channel, TokensFile(engine, channel));
        File.Copy(channel.ManifestFile, Path.Combine(kho, StringTable.CachedText699(), StringTable.CachedText702()), true);
        return render;
    }

    /// <summary>Tệp token trong kho của kênh, không phải ở gốc kênh.</summary>
    public static string TokensFile(EngineContext engine, Channel channel)
        => Path.Combine(engine.RunRoot, channel.Code, StringTable.CachedText699(), StringTable.CachedText700());

    /// <summary>Dựng junction bằng tiến trình con — junction không cần quyền admin.</summary>
    public static void Junction(string link, string target)
    {
        // Creates the target and the link's parent so the child process is given paths that exist.
        Directory.CreateDirectory(target);
        Directory.CreateDirectory(Path.GetDirectoryName(link)!);
        var hien_tai = new DirectoryInfo(link);  // đọc LinkTarget KHÔNG follow link
        if (hien_tai.Exists)
        {
            // A real directory has no LinkTarget; this throws rather than delete its contents.
            if (hien_tai.LinkTarget is null)
                throw new InvalidOperationException(link + StringTable.CachedText1641());
            // Compares full paths, ignoring a trailing backslash and letter case, so C:\a\ and
            // c:\A count as the same target.
            if (Path.GetFullPath(hien_tai.LinkTarget).TrimEnd('\\').Equals(Path.GetFullPath(target).TrimEnd('\\'), StringComparison.OrdinalIgnoreCase))
                return; // junction đúng — giữ
            // Deletes non-recursively, so only the link itself is removed.
            Directory.Delete(link, false); // junction trỏ sai
        }
        using var p = Process.Start(new ProcessStartInfo(StringTable.CachedText1642())
        {
            UseShellExecute = false, CreateNoWindow = true,
            RedirectStandardOutput = true, RedirectStandardError = true,
            Arguments = $"{StringTable.CachedText1643()} {StringTable.CachedText1644()} {StringTable.CachedText1645()} \"{link}\" \"{target}\"",
        }) ?? throw new InvalidOperationException(StringTable.CachedText1646());
        // Stderr is kept for the error message; stdout is read and discarded.
        string err = p.StandardError.ReadToEnd();
        p.StandardOutput.ReadToEnd();
        p.WaitForExit();
        // Success requires both a zero exit code and the link existing afterwards. The message is
        // trimmed so that an empty stderr leaves no trailing space.
        if (p.ExitCode != 0 || !Directory.Exists(link))
            throw new IOException($"{StringTable.CachedText1647()}{link}{StringTable.CachedText1648()}{target}{StringTable.CachedText1649()}{err}".Trim());
    }
}
