namespace SelviVan.Store;

/// <summary>Folder names and keys of the render project and episode files.</summary>
public static class Layout
{
    /// <summary>The render project's public folder, which plan file paths are relative to.</summary>
    public const string Public = "content";
    /// <summary>The plan's object naming its public files (subtitles, narration, syllables).</summary>
    public const string PublicKeys = "files";
    /// <summary>The syllable file's key in that object, and the array in the file.</summary>
    public const string Words = "words";
    public const string Text = "text";
    /// <summary>A syllable's start in seconds.</summary>
    public const string Start = "start";
    /// <summary>The number of the cue a syllable belongs to.</summary>
    public const string Cue = "cue";

    public static class Dir
    {
        public const string Assets = "assets";
        public const string Photos = "photos";
    }

    public static class Sep
    {
        public const string Ext = ".";
    }
}

/// <summary>The photo download's messages.</summary>
public static class Msg
{
    public static class Say
    {
        public const string PhotoNoName = "Ảnh cần một tên tệp.";
        public const string PhotoBadUrl = "Địa chỉ ảnh phải là http hoặc https.";
        public const string PhotoTooBig = "Ảnh quá 40 MB.";
        public const string PhotoNotImage = "Tệp tải về không phải ảnh.";
    }

    public static class Fmt
    {
        public static string PhotoNoAssets(string folder) => $"Tập không có thư mục {folder}.";
        public static string PhotoStatus(int status) => $"Máy chủ ảnh trả về mã {status}.";
    }
}

/// <summary>The voice library's folder, index keys and units.</summary>
public static class Props
{
    public const string VoiceDir = "voices";
    public const string VoiceIndex = "voices.json";
    public const string VoiceSecondsUnit = " giây";
    public const string VoiceMinutesUnit = " phút";
    public const string VoiceMinSecondsUnit = " phút ";
    /// <summary>The kind of the episode's own recording.</summary>
    public const string VoiceRecording = "ghi-am";
    public const string VoiceExtension = ".mp3";
    public const string VoicesKey = "voices";
    public const string VoiceFileKey = "file";
    public const string VoiceKindKey = "kind";
    /// <summary>The kind an index entry without one counts as.</summary>
    public const string VoiceNarration = "doc";
    public const string VoiceOriginKey = "origin";
    public const string AtKey = "at";
    public const string VoiceSecondsKey = "seconds";
    public const string InstantFormat = "yyyy-MM-ddTHH:mm:ss";
}

/// <summary>How the program names itself to web servers.</summary>
public static class AppMeta
{
    public const string UserAgent = "IxtaVel/1.0";
}

/// <summary>Where step requests and publish dossiers go, and the sample voice's kind.</summary>
public static class FileStore
{
    public const string RoleRequests = "requests";
    public const string RoleDossier = "publish";
    public const string VoiceSample = "giong-mau";
}

/// <summary>The kind of a voice remade from a sample.</summary>
public static class SpeechProfileStore
{
    public const string RemarkOne = "tu-mau";
}
