using SelviVan;
using SelviVan.Engine;
using SelviVan.Store;
using SelviVan.Wire;

namespace IxtaVel.App.Services;

/// <summary>
/// The claude-steps path's progress, judged by the artifact each step leaves in the
/// episode folder.
/// </summary>
public static class ClaudeSteps
{
    /// <summary>The predicate that tells whether a step of an episode folder is done.</summary>
    public static Func<bool> DoneOf(string buoc, string folder) => buoc switch
    {
        // The script is the artifact
        CStep.HoaKich => () => File.Exists(EpisodeSteps.WrittenScript(folder)),

        // A translation is two files; neither alone counts
        CStep.CanhChinh => () => File.Exists(Path.Combine(folder, Wiring.CayBang, Wiring.TranslationJson))
            && File.Exists(Path.Combine(folder, Wiring.CayBang, Wiring.TranslationHash)),

        // The segmentation is one file in the step's own folder
        CStep.PhanToi => () => File.Exists(Path.Combine(folder, Wiring.CayBang, CStep.PhanToi, Wiring.PhaneToi)),

        // The unified render: the track on disk
        CStep.GiaoVoi => () => File.Exists(Path.Combine(folder, Wiring.CayBang, CStep.GiaoVoi, Wiring.TrackWav)),

        // The voice steps ask the channel's own record
        CStep.OngTieng or CStep.DocTieng => () => ChannelStore.TryLoad(folder) is { } channel
            && VoiceSteps.Done(channel, buoc),

        // At least one packaged clip is the mark
        CStep.ChopHinh => () => Directory.Exists(Path.Combine(folder, Wiring.CayBang, CStep.ChopHinh))
            && Directory.EnumerateFiles(Path.Combine(folder, Wiring.CayBang, CStep.ChopHinh), Wiring.SecondClipPattern).Any(),

        // Any other step never reads as done
        _ => NeverDone,
    };

    /// <summary>
    /// Steps without their own artifact check share this predicate, so an unrecognised step name
    /// gives a check that never reads as done rather than throwing. Each predicate from DoneOf
    /// re-reads the disk every time it is called, so the answer follows files as they appear or
    /// vanish.
    /// </summary>
    private static bool NeverDone() => false;
}
