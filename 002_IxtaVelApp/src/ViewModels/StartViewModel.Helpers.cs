using System.Globalization;
using System.IO;
using System.Text.Json.Nodes;
using SelviVan.Store;
using CommunityToolkit.Mvvm.ComponentModel;

namespace IxtaVel.App.ViewModels;

// The start page's members that its other parts call but did not declare.
public sealed partial class StartViewModel : ObservableObject
{
    /// <summary>The trial's cut point, kept in the episode folder of the render run.</summary>
    private const string CutPointFile = "trial-cut.json";

    /// <summary>
    /// The start page's first run, from the app's start-up: the step is worked out at once, then
    /// Claude Code is checked, which works it out again.
    /// </summary>
    public async Task BeginAsync()
    {
        Recompute();
        await CheckClaudeAsync();
    }

    /// <summary>
    /// The full build from a voice: the voice becomes the episode's own (unless it already is), then
    /// the episode is built from it in the render folder.
    /// </summary>
    private async Task RunFullBuildAsync(string runtime, string root, string finalVoice, string voicePath, CancellationToken ct, bool replacing)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(finalVoice)!);
        if (!Path.GetFullPath(voicePath).Equals(Path.GetFullPath(finalVoice), StringComparison.OrdinalIgnoreCase))
            File.Copy(voicePath, finalVoice, true);
        await BuildVoiceAsync(root, runtime, finalVoice, ct, replacing);
    }

    /// <summary>The episode's folder as the render run sees it.</summary>
    private static string EpisodeDir(string runtime, string name) => Path.Combine(Episodes.SamplesDir(runtime), name);

    /// <summary>Writes where the trial voice was cut, in seconds, into the episode folder.</summary>
    private static void SaveCutPoint(string dir, double at)
    {
        Directory.CreateDirectory(dir);
        File.WriteAllText(Path.Combine(dir, CutPointFile), new JsonObject { ["at"] = Math.Round(at, 3) }.ToJsonString());
    }

    /// <summary>A number as a tool's command line takes it: a point for the decimals, whatever the machine's culture.</summary>
    private static string Invariant(double value) => value.ToString("0.###", CultureInfo.InvariantCulture);

    /// <summary>The whisper words of an episode: the heard-marker the transcription leaves in the render folder.</summary>
    private static string TranscriptFile(string outDir, string project) => BuildStages.HeardFile(outDir, project);

    /// <summary>Offers the name of the picked file as the new channel's name, when none is typed yet.</summary>
    private void SuggestChannelName(string name)
    {
        if (string.IsNullOrWhiteSpace(ChannelName)) ChannelName = name.Trim();
    }
}
