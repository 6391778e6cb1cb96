namespace SelviVan.Wire;

/// <summary>Folder and file names the claude-steps leave in an episode folder.</summary>
public static class Wiring
{
    /// <summary>The folder under the episode that holds each step's own folder.</summary>
    public const string CayBang = ".steps";
    /// <summary>The translation and the hash of the script it was made from.</summary>
    public const string TranslationJson = "translation.json";
    public const string TranslationHash = "translation.sha256";
    /// <summary>The segmentation's file.</summary>
    public const string PhaneToi = "segments.json";
    /// <summary>The unified render's track.</summary>
    public const string TrackWav = "track.wav";
    /// <summary>The packaged clips' file pattern.</summary>
    public const string SecondClipPattern = "*.mp4";
}
