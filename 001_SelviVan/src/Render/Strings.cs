namespace SelviVan.Render;

/// <summary>Short texts shared by the render and voice files.</summary>
public static class Strings
{
    public const string Lufs = "LUFS";
    public const string DbTruePeak = "dBTP";
    public const string VoiceInUse = "Giọng này đang được dùng, không xoá được.";
    /// <summary>The file name an index entry without one stands for.</summary>
    public const string Narration = "narration.mp3";
}
