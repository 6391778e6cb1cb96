using System.Text;
using System.Text.RegularExpressions;

namespace SelviVan.Engine;

/// <summary>
/// During trial, a plan keeps only the first three minutes of the narration. Before the voice
/// exists the cut is estimated from the script (<see cref="TrialCut.EstimateMinutes"/>); once
/// it exists the real cut is taken from the voice.
/// </summary>
public sealed record VoiceCut(double At, int KeptWords, bool OnSentence, double Gap);

public static class TrialCut
{
    /// <summary>The hard limit: three minutes, measured against the finished voice.</summary>
    public const double MaxSeconds = 180.0;
    public const double MaxMinutes = 3.0;
    /// <summary>Speech, in syllables per minute — the unit the minutes are estimated in.</summary>
    public const int SyllablesPerMinute = 300;
    /// <summary>The most characters the voice is given at once.</summary>
    public const int VoiceMaxChars = 4200;
    /// <summary>Seconds of fade-out at the end of the kept sentence.</summary>
    public const double FadeSeconds = 0.3;
    /// <summary>The shortest pause after a word that counts as a breath.</summary>
    public const double MinGapSeconds = 0.3;

    /// <summary>
    /// Splits a script into sentences: after sentence punctuation and at line breaks.
    /// </summary>
    private static readonly Regex SentenceBreaks = new(@"(?<=[.!?…])\s+|\n+");

    /// <summary>A character that is neither whitespace nor punctuation — i.e. a word or numeral.</summary>
    private static readonly Regex SpokenChar = new(@"[\p{L}\p{N}]");

    /// <summary>A sentence-final punctuation mark, with any closing quotes.</summary>
    private static readonly Regex SentenceEnd = new(@"[.!?…][""”’)\]]*$");

    /// <summary>
    /// The script's sentences, trimmed. Blank lines dissolve.
    /// </summary>
    public static IReadOnlyList<string> Sentences(string text) =>
        SentenceBreaks.Split(text.Replace("\r\n", "\n"))
            .Select(s => s.Trim())
            .Where(s => s.Length > 0)
            .ToList();

    /// <summary>
    /// Speech, counted as the whitespace-separated pieces that hold a letter or a numeral.
    /// </summary>
    public static int Syllables(string text) =>
        text.Split((char[]?)null, StringSplitOptions.RemoveEmptyEntries).Count(s => SpokenChar.IsMatch(s));

    /// <summary>Minutes of speech, estimated from its syllables.</summary>
    public static double EstimateMinutes(string spoken) => Syllables(spoken) / (double)SyllablesPerMinute;

    /// <summary>What survives the three minutes, estimated from the script alone, which is
    /// all there is before the voice exists.</summary>
    public static ScriptCut CutScript(string spoken, double maxMinutes = MaxMinutes, int? maxChars = null)
    {
        var sentences = Sentences(spoken);
        var budgetSyllables = maxMinutes * SyllablesPerMinute;

        var kept = new List<string>();
        var syllables = 0;
        var chars = 0;
        foreach (var s in sentences)
        {
            var n = Syllables(s);
            // Stop before the sentence that would overrun: with the default three minutes the
            // budget is 3 × 300 = 900 counted pieces.
            if (syllables + n > budgetSyllables) break;
            // The extra character is the newline each kept sentence is later joined with.
            if (maxChars is { } mc && chars + s.Length + 1 > mc) break;
            kept.Add(s);
            syllables += n;
            chars += s.Length + 1;
        }
        // At least the first sentence is always kept, even when it alone is over either budget, so
        // a non-empty script never yields an empty cut.
        if (kept.Count == 0 && sentences.Count > 0) kept.Add(sentences[0]);

        var rest = sentences.Skip(kept.Count).ToList();
        return new ScriptCut(
            string.Join("\n", kept),
            string.Join("\n", rest),
            Syllables(string.Join("", kept)) / (double)SyllablesPerMinute,
            EstimateMinutes(spoken));
    }

    /// <summary>
    /// Replaces the spoken part of a script document, keeping whatever surrounds
    /// <paramref name="oldSpoken"/>. When the old spoken text is not found, the new text
    /// is returned on its own.
    /// </summary>
    public static string WithSpoken(string markdown, string oldSpoken, string newSpoken)
    {
        var md = markdown.Replace("\r\n", "\n");
        // Ordinal search for the first occurrence of the trimmed old text. An empty old text
        // matches at index 0, so the new text is then put in front of the whole document.
        var idx = md.IndexOf(oldSpoken.Replace("\r\n", "\n").Trim(), StringComparison.Ordinal);
        return idx >= 0 ? md[..idx] + newSpoken.Trim() + md[(idx + oldSpoken.Replace("\r\n", "\n").Trim().Length)..] : newSpoken;
    }

    /// <summary>
    /// Reads whisper's <c>output_json_full</c>: one flat list of every word, each with its
    /// own timestamps and no sentence structure. Where a piece carries no leading space, it
    /// joins the word before it.
    /// </summary>
    public static IReadOnlyList<HeardWord> ReadWhisper(string jsonFile)
    {
        // Whisper's offsets are in milliseconds; every time below is divided by 1000 to give
        // seconds.
        var root = Plan.PlanJson.ParseObject(File.ReadAllText(jsonFile, Encoding.UTF8));
        var words = new List<HeardWord>();
        foreach (var item in root["transcription"] as System.Text.Json.Nodes.JsonArray ?? [])
        {
            if (item is not System.Text.Json.Nodes.JsonObject s) continue;
            var raw = Plan.PlanDoc.Str(s, "text") ?? "";
            var w = raw.Trim();
            if (w.Length == 0) continue;
            // A piece without offsets is dropped. A missing from or to counts as 0.
            if (s["offsets"] is not System.Text.Json.Nodes.JsonObject o) continue;
            var from = o["from"]?.GetValue<double>() ?? 0;
            var to = o["to"]?.GetValue<double>() ?? 0;

            // Punctuation on its own is glued to the word before it; a piece without a
            // leading space continues that word.
            if (words.Count > 0 && !SpokenChar.IsMatch(w) && !char.IsDigit(w[0]))
            {
                var last = words[^1];
                // Bare punctuation keeps the previous word's end time, so the pause after that
                // word is still measured from its last spoken piece.
                words[^1] = last with { Text = last.Text + w };
            }
            else if (words.Count > 0 && !raw.StartsWith(' '))
            {
                var last = words[^1];
                // A continuation moves the end time forward, because the joined word now ends
                // where this piece ends.
                words[^1] = last with { Text = last.Text + w, End = to / 1000.0 };
            }
            else
            {
                words.Add(new HeardWord(w, from / 1000.0, to / 1000.0));
            }
        }
        return words;
    }

    /// <summary>
    /// The cut, in the voiceover's own time, and how many of the heard words it keeps.
    /// </summary>
    /// <param name="words">Whisper's words, in time.</param>
    /// <param name="total">Length of the raw voice.</param>
    /// <param name="maxSeconds">The length it must come under.</param>
    /// <returns>Null when the voice is under the limit or no words were heard.</returns>
    public static VoiceCut? FindVoiceCut(IReadOnlyList<HeardWord> words, double total, double maxSeconds = MaxSeconds)
    {
        if (total <= maxSeconds || words.Count == 0) return null;

        // The pause after each word, and where the cut falls: a little into that pause,
        // never past the limit.
        double Gap(int i) => i + 1 < words.Count ? words[i + 1].Start - words[i].End : double.MaxValue;
        // Example: a word ends at 172.40 and the next starts at 172.60, so the cut falls at
        // 172.50. With a longer pause the cut falls at most 0.15 past the word.
        double Stop(int i) => Math.Min(maxSeconds, words[i].End + Math.Min(Gap(i) / 2, 0.15));

        // A word must end 50 ms before the limit, which leaves room for the nudge into the pause.
        var kept = Enumerable.Range(0, words.Count).Where(i => words[i].End <= maxSeconds - 0.05).ToList();
        // No word fits, so the cut sits at the limit and keeps nothing.
        if (kept.Count == 0) return new VoiceCut(maxSeconds, 0, false, 0);

        // The last sentence end followed by a breath of at least MinGapSeconds. The search
        // stops twenty seconds short of the limit, so the cut does not abandon most of the budget.
        var boundaries = kept.Where(i => SentenceEnd.IsMatch(words[i].Text)).ToList();
        foreach (var i in boundaries.AsEnumerable().Reverse())
        {
            // With the default limit, sentence ends before 160 seconds are not searched for a
            // breath.
            if (words[i].End < maxSeconds - 20) break;
            if (Gap(i) >= MinGapSeconds) return new VoiceCut(Stop(i), i + 1, true, Gap(i));
        }
        // Without a qualifying breath, the latest sentence end is used however short its pause or
        // however early it falls.
        if (boundaries.Count > 0)
        {
            var i = boundaries[^1];
            // KeptWords is a count, so it is the zero-based index plus one.
            return new VoiceCut(Stop(i), i + 1, true, Gap(i));
        }

        // No sentence closes inside the budget, so the last breath inside it is taken.
        foreach (var i in kept.AsEnumerable().Reverse())
        {
            if (words[i].End < maxSeconds - 20) break;
            if (Gap(i) >= MinGapSeconds) return new VoiceCut(Stop(i), i + 1, false, Gap(i));
        }
        return new VoiceCut(Stop(kept[^1]), kept[^1] + 1, false, Gap(kept[^1]));
    }

    /// <summary>
    /// The same cut, on the script: whole sentences while half their syllables stay within
    /// the words the voice keeps.
    /// </summary>
    public static ScriptCut CutScriptToWords(string spoken, int keptWords)
    {
        var sentences = Sentences(spoken);
        var kept = new List<string>();
        var words = 0;
        foreach (var s in sentences)
        {
            var w = Syllables(s);
            // Integer halving. Example: with 100 kept words and 90 counted so far, a 24-piece
            // sentence gives 90 + 12 = 102 and stops the cut.
            if (words + w / 2 > keptWords) break;
            kept.Add(s);
            words += w;
        }
        // As in CutScript, the first sentence always survives.
        if (kept.Count == 0 && sentences.Count > 0) kept.Add(sentences[0]);
        var rest = sentences.Skip(kept.Count).ToList();
        return new ScriptCut(
            string.Join("\n", kept),
            string.Join("\n", rest),
            EstimateMinutes(string.Join("", kept)),
            EstimateMinutes(spoken));
    }

    public static string ScriptFromWords(IEnumerable<HeardWord> words)
    {
        var sb = new StringBuilder();
        foreach (var w in words)
        {
            sb.Append(w.Text);
            // The newline after sentence-final words lets Sentences split the result back into the
            // same sentences. The trailing separator is trimmed.
            sb.Append(SentenceEnd.IsMatch(w.Text) ? '\n' : ' ');
        }
        return sb.ToString().Trim();
    }
}
