using System.Text.Json.Nodes;
using SelviVan.Plan;
using SelviVan.Workspace;

namespace SelviVan.Engine;

/// <summary>
/// Ba <b>phần</b> tách biệt:
/// <list type="bullet">
///   <item><b>Phiên bản SelviVan</b> (<see cref="EngineDir"/>) — code + mẫu + công cụ; thư mục có file
///         <c>engine.json</c>. Null là chế độ phát triển.</item>
///   <item><b>Máy</b> (<see cref="MachineDir"/>) — runtime, Whisper, ffmpeg, thư mục chạy.</item>
///   <item><b>Người dùng hiện tại</b> (<see cref="UserDir"/>) — kênh, workspace, log.</item>
/// </list>
/// Thư mục người dùng được ghi trong <see cref="UserDirFile"/> ở thư mục máy; biến môi trường ghi đè được
/// cả ba phần.
/// </summary>
public sealed class EngineContext
{
    public const string EngineFile = "engine.json";

    /// <summary>Marks the channel part of a render cache key.</summary>
    public static readonly string HostTag = "-host-";

    /// <summary>Added to a render cache key when the clips carry the trial watermark.</summary>
    public static readonly string WatermarkSalt = "-wm";

    private readonly string? _engineDir;
    private readonly string _machineDir;
    private readonly string _userDir;

    private static EngineContext? _current;

    /// <summary>
    /// In development mode there is no engine folder, so Version and BuildKey keep their default
    /// "0".
    /// </summary>
    private EngineContext(string? engineDir, string machineDir, string userDir)
    {
        _engineDir = engineDir;
        _machineDir = machineDir;
        _userDir = userDir;

        if (engineDir is null) return;
        // A missing or bad engine.json throws here, so Detect fails loudly for a broken install.
        var o = PlanJson.ParseObject(File.ReadAllText(Path.Combine(engineDir, EngineFile)));
        Version  = PlanDoc.Str(o, "version") ?? "0";
        // If there is no buildKey, the version is used instead. This value feeds key derivation,
        // so changing it changes the key for the site package.
        BuildKey = PlanDoc.Str(o, "buildKey") ?? Version;
    }

    /// <summary>Null = chế độ phát triển.</summary>
    public string? EngineDir => _engineDir;
    public bool IsCustomer => _engineDir is not null;

    public string BuildKey { get; } = "0";
    public string Version { get; } = "0";

    public string MachineDir => _machineDir;
    public string UserDir => _userDir;

    /// <summary>Kênh của người dùng hiện tại.</summary>
    public string ChannelsDir => Path.Combine(_userDir, ChannelPaths.Channels);

    /// <summary>Workspace của người dùng hiện tại.</summary>
    public string WorkspaceDir => Path.Combine(_userDir, ChannelPaths.Workspace);

    public string LogsDir => Path.Combine(_userDir, ChannelPaths.LogsDir);

    public string RuntimeDir => Path.Combine(_machineDir, ChannelPaths.Runtime);
    public string NodeModules => Path.Combine(RuntimeDir, "node_modules");
    public string WhisperDir => Path.Combine(_machineDir, ChannelPaths.Whisper);
    public string FfmpegDir => Path.Combine(_machineDir, ChannelPaths.Ffmpeg);
    public string RunRoot => Path.Combine(_machineDir, ChannelPaths.RunDir);
    public string UserDirFile => Path.Combine(_machineDir, ChannelPaths.UserDirFile);

    /// <summary>
    /// Throws in development mode, because only an install has a tools folder.
    /// </summary>
    public string ToolsDir => Path.Combine(EngineDir ?? throw new InvalidOperationException("Tools chỉ có ở bản cài đặt."), ChannelPaths.Tools);

    public string SamplesRoot => Path.GetFullPath(
        Path.Combine(EngineDir ?? throw new InvalidOperationException("Mẫu chỉ có ở bản cài đặt."), ChannelPaths.FolderProject, ChannelPaths.Samples));

    /// <summary>Ngữ cảnh tiến trình này; đặt lại được khi đổi người dùng.</summary>
    public static EngineContext Current
    {
        // Detected lazily on first use. This is not locked, so two threads racing here may each
        // run Detect once.
        get => _current ??= Detect();
        set => _current = value;
    }

    /// <summary>Dò ngữ cảnh: biến môi trường nếu có; không thì bản cài đặt cạnh tệp chạy, thư mục máy
    /// trong LocalApplicationData, thư mục người dùng theo file ghi ở máy hoặc Documents.</summary>
    public static EngineContext Detect(string? baseDir = null)
    {
        // Biến môi trường do khung chủ đặt thì dùng đúng phiên bản đó.
        string? engine = Environment.GetEnvironmentVariable(ChannelPaths.EnvEngineDir);
        // An environment variable always wins. Otherwise a folder next to the executable counts as
        // an install only if it contains engine.json.
        if (string.IsNullOrEmpty(engine))
        {
            var customer = Path.Combine(baseDir ?? AppContext.BaseDirectory, ChannelPaths.EngineFolder);
            engine = File.Exists(Path.Combine(customer, EngineFile)) ? customer : null;
        }

        // Thư mục máy nằm trong %LOCALAPPDATA%, ngoài cây cài đặt.
        string? machine = Environment.GetEnvironmentVariable(ChannelPaths.EnvHome);
        if (string.IsNullOrEmpty(machine))
            machine = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), ChannelPaths.HomeFolder);

        string? user = Environment.GetEnvironmentVariable(ChannelPaths.EnvUserDir);
        if (string.IsNullOrEmpty(user))
        {
            string file = Path.Combine(machine, ChannelPaths.UserDirFile);
            // An empty or whitespace-only user-folder file is treated as absent and falls back to
            // Documents.
            user = File.Exists(file) ? File.ReadAllText(file).Trim() : "";
            if (user.Length == 0)
                user = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), ChannelPaths.HomeFolder);
        }

        // All paths are made absolute, so later Path.Combine calls do not depend on the working
        // directory.
        return new EngineContext(engine, Path.GetFullPath(machine), Path.GetFullPath(user));
    }

    /// <summary>Ghi thư mục người dùng cho máy rồi dò lại ngữ cảnh hiện tại.</summary>
    public void SaveUserDir(string dir)
    {
        Directory.CreateDirectory(_machineDir);
        File.WriteAllText(UserDirFile, Path.GetFullPath(dir));
        // Sets the static current context, not this instance; callers holding this object still
        // see the old UserDir.
        _current = Detect();
    }
}

/// <summary>Kênh đang kích hoạt — lưu theo máy; không nạp được thì lấy kênh đầu tiên của người dùng.</summary>
public static class ActiveChannel
{
    private static string File(EngineContext c) => Path.Combine(c.MachineDir, ChannelPaths.ActiveFile);

    public static Channel? Get(EngineContext engine)
    {
        string f = File(engine);
        if (System.IO.File.Exists(f))
        {
            // Kênh đã ghi không nạp được thì lấy kênh đầu tiên.
            var c = ChannelStore.TryLoad(System.IO.File.ReadAllText(f).Trim());
            if (c is not null) return c;
        }
        return ChannelStore.List(engine).FirstOrDefault();
    }

    public static void Set(EngineContext engine, Channel channel)
    {
        Directory.CreateDirectory(engine.MachineDir);
        // Stores the folder path, not a name, so Get can reload the channel directly.
        System.IO.File.WriteAllText(File(engine), channel.Dir);
    }
}
