using SelviVan.Engine;

namespace SelviVan.Workspace;

/// <summary>
/// Folder, file and setting names of the three parts (engine, machine, user) and of the exchange
/// folder Claude and SelviVan share.
/// </summary>
public static class ChannelPaths
{
    // User folder.
    public const string Channels = "channels";
    public const string Workspace = "workspace";
    public const string LogsDir = "logs";

    // Machine folder. Ffmpeg sits where FfmpegLocator also looks (%LOCALAPPDATA%\SelviVan\bin).
    public const string Runtime = "runtime";
    public const string Whisper = "whisper";
    public const string Ffmpeg = "bin";
    public const string RunDir = "run";
    public const string UserDirFile = "user-dir.txt";
    public const string ActiveFile = "active-channel.txt";

    // Engine folder.
    public const string Tools = "tools";
    public const string FolderProject = "project";
    public const string Samples = "samples";
    /// <summary>The engine folder beside the program, the one holding engine.json.</summary>
    public const string EngineFolder = "SelviVan";
    public const string HomeFolder = "SelviVan";

    // Settings that override the three parts.
    public const string EnvEngineDir = "SELVIVAN_ENGINE";
    public const string EnvHome = "SELVIVAN_HOME";
    public const string EnvUserDir = "SELVIVAN_USER";

    /// <summary>Under a render folder: the files the local engine server proxies.</summary>
    public const string WorkDir = "content";

    // Exchange folder (ClaudeExchange).
    public const string ExchangeDir = "claude";
    public const string HiddenDir = ".ixtavel";
    public const string SessionFile = "claude-session.json";
    /// <summary>A channel folder is one that holds its kenh.json.</summary>
    public const string ManifestFile = ChannelStore.FileName;
    public const string ProgressFile = "progress.jsonl";
    public const string AskFile = "ask.json";
    public const string AnswerPrefix = "answer-";
    public const string Ext = ".json";
    public const string DoneFile = "done.json";
    public const string SaveTmp = ".tmp";

    // Keys of the exchange files.
    public const string PTime = "time";
    public const string PStep = "step";
    public const string PMsg = "msg";
    public const string AId = "id";
    public const string ALoai = "loai";
    public const string ACQuestion = "question";
    public const string AChoices = "choices";
    public const string AnsTimeout = "timeout";
    /// <summary>The ask kind whose question text must match for a pending ask to be reused.</summary>
    public const string AskNote = "hoi";
}
