using System.Globalization;
using System.Text.RegularExpressions;

namespace SelviVan.Plan;

/// <summary>One subtitle cue: its number in the SRT file, its start in seconds and its text.</summary>
public sealed class Cue
{
    public int Index { get; init; }
    public double Start { get; init; }
    public string Text { get; init; } = "";
}

/// <summary>One spoken syllable with its start in seconds and the number of the cue it belongs to.</summary>
public sealed record Syllable(string Text, double Start, int Cue);

/// <summary>Reads an SRT subtitle file.</summary>
public static partial class CueList
{
    [GeneratedRegex(@"^(\d+):(\d+):(\d+)[,.](\d+)\s*-->")]
    private static partial Regex TimeLine();

    public static IReadOnlyList<Cue> Read(string srtFile)
    {
        var cues = new List<Cue>();
        var blocks = File.ReadAllText(srtFile).Replace("\r\n", "\n").Split("\n\n", StringSplitOptions.RemoveEmptyEntries);
        foreach (var block in blocks)
        {
            var lines = block.Trim('\n', '\uFEFF').Split('\n');
            // A block is its number, a time line and the text; anything else is skipped.
            if (lines.Length < 2 || !int.TryParse(lines[0].Trim(), out var index)) continue;
            var m = TimeLine().Match(lines[1].Trim());
            if (!m.Success) continue;
            double Part(int g) => double.Parse(m.Groups[g].Value, CultureInfo.InvariantCulture);
            var start = Part(1) * 3600 + Part(2) * 60 + Part(3) + Part(4) / Math.Pow(10, m.Groups[4].Value.Length);
            cues.Add(new Cue { Index = index, Start = start, Text = string.Join("\n", lines.Skip(2)).Trim() });
        }
        return cues;
    }
}
