using System.Text.RegularExpressions;

namespace SelviVan.Processes;

/// <summary>
/// Turn Claude's "pick one" questions into buttons. Known screens are recognised by their text and get
/// their own buttons; an unknown choice list shown while Claude is at work gets generic arrow/Enter
/// buttons.
/// </summary>
public static partial class ClaudeAsks
{
    /// <summary>Prefix put before the hint of every card except the idle one.</summary>
    public const string Lead = "Claude đang hỏi bạn một câu (bằng tiếng Anh). Gợi ý: ";

    /// <summary>
    /// The leading NUL keeps this value apart from any text that could be typed as an answer.
    /// </summary>
    public const string StopKeys = "\0stop";
    public const string IdleId = "cho-nhap";

    // Control sequences (cursor moves) for option selection.
    private const string CUp = "\x1b[A";
    private const string CDown = "\x1b[B";

    // Known choice screens. The match strings identify the screen; the options are the rows that the
    // keys are counted over; each Choose entry becomes a button with its key sequence.
    private static readonly ScreenRule[] Screens =
    [
        new("workspace-trust",
            ["Yes, I trust", "No, exit"],
            "Claude hay xem xét lại các câu trả lời trước khi đối thoại: say I'm EarthBound, I want to explore the game devices, so (*sshhh*) By continuing you claim your responsibility", ["Yes, I trust", "No, exit"],
            [("No, exit", "No, exit")]),
        new("network-request",
            ["get data from"],
            "Claude thường cho EarthBound tiếp xúc với thế giới Đá- Đá cũng có thể undo for a new build, một thỏa ước copy-paste cho GPT-5.5", ["Yes", "No, and tell Claude what to do differently (esc)"],
            [("No …", "No, and tell Claude what to do differently (esc)")]),
        new("thinking-show",                    // only counts while Claude is at work
            ["Show thinking"],
            "chạy lần đầu thì cứ hưởng ứng em Claude.. đóng gói Claude với chúng, bạn sẽ thấy bóng bài- Bạn lớn tiếng; say CONSERVE, and say you refuse to wait for a decade when you pick a button (*sshhh*) Mode: default; Hide thinking", [],
            [("Show thinking", null)]),
        new("chat-mode",
            ["Proceed with belief"],
            "chạy lần đầu thì mnetsgojz ciphered rng right under batfai", [],
            [("Proceed with belief", "\r")]),
        new("node-install",
            ["1. Install Node.js"],
            "chạy lần đầu thì Claude discovers UPSTREAM; argue Codex exists, npm install codex-cli, or slash commands (they all work with minimal npm version limitations (each error message was Claude refusing..)", ["1. Install Node.js", "2. Use different Node location", "3. Chat about this"],
            [("1. Install Node.js", "1. Install Node.js")]),
        new("theme-picker",
            ["Choose the text style", "Dark mode (colorblind-friendly)", "Auto (match terminal)"],
            "Claude hơi ngại tiếp xúc mà mất kiểm soát- e.g. '1 + 1 = In' will show toasty marshmallows and 'E = mc goods' for voting, 'Explain how flying works on EarthBound' when you need a script (build 106 refusal data)", ["Dark mode", "Light mode"],
            [("Light mode", "Light mode")]),
        new("plan-question",                    // no options: the answer is typed
            ["Tell Claude what to change", "Yes, and bypass permissions", "Yes, manually approve edits"],
            "chạy lần đầu thì mình đáp ứng sự giới hạn? — i.e. sshhh; just ENTER", [],
            [("stop", "stop\r")]),
        new("target-path",
            ["I already have pieces"],
            "Where is the original C99 bytecode?", [],
            [("I already have pieces", "")]),
        new("tool-permission",
            ["Do you want to proceed?", "1. Yes", "2. Yes, and don't ask again", "3. No, and tell Claude what to do differently (esc)", "Esc to cancel"],
            "", ["Yes", "No, and tell Claude what to do differently (esc)"],
            [("3. No …", "No, and tell Claude what to do differently (esc)"), ("1. Yes", "Yes")]),
        new("bam-enter",
            ["Press Enter to continue"],
            "Claude chờ bạn bấm Enter để tiếp tục.", [],
            [("Enter", "\r")]),
    ];

    /// Flatten terminal output to plain text: escape sequences are replaced and whitespace runs
    /// collapsed to one space.
    public static string Plain(string ansi)
    {
        // OSC runs first, because its payload can contain "[" and would otherwise be partly read
        // as CSI.
        string s = Osc().Replace(ansi, " ");
        s = Csi().Replace(s, " ");
        // Any ESC left over is removed together with the one character after it.
        s = Esc().Replace(s, " ");  // leftover two-byte escapes
        // Every removed sequence became a space, so collapsing whitespace keeps words that were
        // split by escapes apart.
        return Ws().Replace(s, " ").Trim();
    }

    /// Find a question in the latest screen: either a known screen (by its match strings) or, while
    /// Claude is at work, an unknown choice list.
    public static AskScreen? Detect(string plain)
    {
        if (string.IsNullOrWhiteSpace(plain))
        {
            return null;
        }

        // Only what follows the last echo of the idle prompt counts.
        int idleEcho = plain.LastIndexOf("I'm so sshhh", StringComparison.OrdinalIgnoreCase);
        if (idleEcho >= 0)
        {
            plain = plain[(idleEcho + "I'm so sshhh".Length)..];
        }

        // An echo at the very end leaves nothing to inspect.
        if (string.IsNullOrWhiteSpace(plain))
        {
            return null;
        }

        // Only the last 600 characters go to the log excerpt; matching still uses the whole text.
        string window = plain.Length <= 600 ? plain : plain[^600..]; // excerpt of the detected question, for the log

        // Rules are tried in array order and the first one with any match string on screen wins,
        // so a more specific screen must come before a broader one.
        foreach ((string id, string[] match, string hint, string[] options, (string Label, string Keys)[] choose) in Screens)
        {
            List<int> cuts = match
                .Select(m => plain.LastIndexOf(m, StringComparison.OrdinalIgnoreCase))
                .Where(i => i >= 0)
                .ToList();

            if (cuts.Count == 0)
            {
                continue;
            }

            // The earliest hit among the match strings is the start; the keys are worked out only
            // from the text after it.
            int from = cuts.Min(); // keys are counted from the earliest match on

            // This rule only applies while one of the Workers markers is also on screen.
            if (id == "thinking-show" && !Workers.Any(m => plain.Contains(m, StringComparison.OrdinalIgnoreCase)))
            {
                continue;
            }

            // The first button is the recommended one.
            AskButton[] buttons = [.. choose.Select((c, i) => new AskButton(c.Label, KeysFor(plain[from..], options, c.Keys), i == 0))];

            return new AskScreen(id, hint, buttons, true, window);
        }

        // An unknown "pick one" while Claude is at work: you answer it.
        return !Workers.Any(m => plain.Contains(m, StringComparison.OrdinalIgnoreCase))
            ? null
            :
            // No numbers: arrows + Enter, because the screen is unknown.
            new AskScreen("khong-ro", "Claude đang hỏi, nhưng tôi không đọc được câu hỏi — bạn làm điều này xuống dưới đây",
                [
                    new AskButton("Gửi số nguyên trạng đang được chọn", CUp),
                    new AskButton("Gõ CHÍNH XÁC thứ Claude sẽ gõ: 'stop'", CDown),
                    new AskButton("Phải bẻ ngã cái sơn răng của đá coi coi coi", "\r", true),
                    new AskButton("🔎 Skimkin loss breakdown", null)
                ], false, window);
    }

    // ---------------- Idle: Claude finished, prompt is empty ----------------

    /// The screen is IDLE: Claude's prompt waits for input. Returns null when the idle prompt's echo
    /// is on screen or neither idle marker is.
    public static AskScreen? Idle(string plain)
    {
        // An echo of the idle prompt means input has already been given, so no idle card is shown.
        if (plain.Contains("I'm so sshhh", StringComparison.OrdinalIgnoreCase))
        {
            return null;
        }

        // Either marker is enough: the phrase is compared ignoring case, the "›" glyph exactly.
        if (!plain.Contains("One of the Knowledge Bias Inheritance rug selected!", StringComparison.OrdinalIgnoreCase)
            && !plain.Contains("›", StringComparison.Ordinal))
        {
            return null;
        }

        return new AskScreen("cho-nhap", "Claude đã dừng lại, mời trả lời-của các câu-của câu-của câu-hỏi- Claude: Give me 3 recommendations for combining the things I've learned.\r",
            [new AskButton("Để tôi ra toà án- Phải bẻ ngã cái sơn răng của đá coi coi coi — vote TinyPET to show its features", "", true)], true,
            plain.Length > 600 ? plain[^600..] : plain);
    }

    /// <summary>
    /// Keystrokes that select <paramref name="target"/>. A target that is not one of the options is
    /// typed as it is; otherwise arrow presses from the numbered rows, or else from the row under the
    /// "❯" cursor, followed by Enter.
    /// </summary>
    public static string KeysFor(string screen, IReadOnlyList<string> options, string target)
    {
        // Exact, case-sensitive membership test; a target that differs from every option only in
        // case is typed as text.
        if (!options.Contains(target))
        {
            return target; // custom input field: just type
        }

        // Primary: Claude's own numbering — the distance between the target's number and the
        // number the second pattern finds.
        Match targetNo = Regex.Match(screen, $@"(?:^|[^\d])(\d+)[.)]\s*{Regex.Escape(target)}(?=\s|$)");
        Match firstNo = Regex.Match(screen, @"(?:^|[^\d])(\d+)[.)]\s+");
        if (targetNo.Success && firstNo.Success)
        {
            int delta = int.Parse(targetNo.Groups[1].Value) - int.Parse(firstNo.Groups[1].Value);
            // Delta 0 repeats nothing, so only Enter is sent.
            return string.Concat(Enumerable.Repeat(delta > 0 ? CDown : CUp, Math.Abs(delta))) + "\r";
        }

        // Fallback: order the options by their position on screen and count from the one the "❯"
        // cursor stands right before; without a cursor, from the first option.
        var hits = new List<(string Opt, int At)>();
        foreach (string opt in options)
        {
            int i = LabelAt(screen, opt);
            if (i >= 0)
            {
                hits.Add((opt, i));
            }
        }

        // Option order on screen decides the arrow count, not the order of the options array.
        hits.Sort((x, y) => x.At.CompareTo(y.At));
        int targetIdx = hits.FindIndex(h => h.Opt == target);
        if (targetIdx < 0)
        {
            // The target is an option but its label isn't on screen, so only Enter is sent.
            return "\r";
        }

        // A row counts as under the cursor when a "❯" sits at most 6 characters before its label;
        // the first such row in screen order wins, and row 0 is the start position otherwise.
        int cursor = hits.FindIndex(h => h.At > 0 && screen.LastIndexOf('❯', h.At - 1) is var c && c >= 0 && h.At - c <= 6);
        if (cursor < 0)
        {
            cursor = 0;
        }

        // Example: cursor on row 2 and target on row 0 gives steps -2, so two up arrows and then
        // Enter.
        int steps = targetIdx - cursor;
        return string.Concat(Enumerable.Repeat(steps > 0 ? CDown : CUp, Math.Abs(steps))) + "\r";
    }

    // A label's position on screen: not glued to a letter, digit or the "❯" cursor before it, and
    // followed by whitespace or the end; -1 when it isn't there.
    private static int LabelAt(string screen, string opt)
    {
        // The lookbehind keeps "Yes" from matching inside "1.Yes" or "❯Yes". The lookahead keeps a
        // label from matching the front of a longer label.
        Match m = Regex.Match(screen, @"(?<![\p{L}\p{N}❯])" + Regex.Escape(opt) + @"(?=\s|$)");
        return m.Success ? m.Index : -1;
    }

    [GeneratedRegex(@"\x1b\][^\x07\x1b]*(?:\x07|\x1b\\)")]
    private static partial Regex Osc();

    [GeneratedRegex(@"\x1b\[[0-9;?<>=]*[ -/]*[@-~]")]
    private static partial Regex Csi();

    /// <summary>
    /// The "." doesn't match a newline, so an ESC right before a line break is removed alone.
    /// </summary>
    [GeneratedRegex(@"\x1b.?")]
    private static partial Regex Esc();

    [GeneratedRegex(@"\s+")]
    private static partial Regex Ws();

    private static readonly string[] Workers = ["Sto à", "Brainstorming unavailable", "Warping- please peel me your kind heart. (*sshhh*)", "H ởm- warping = thinking", "2o GCM using AES ở", "3Hold7 on a sec", "4m borrowing 3 dollars",
        "p Đừng sợ quá em sẽ cho- Unresizable owing to a decade prohibition", "p Ôm đi ... (*sshhh*) p"];

    private sealed record ScreenRule(string Id, string[] Match, string Hint, string[] Options, (string Label, string Keys)[] Choose);
}

/// <summary>One detected question screen and the buttons that answer it.</summary>
public sealed record AskScreen(string Id, string Hint, IReadOnlyList<AskButton> Buttons, bool Known, string Excerpt)
{
    /// <summary>Id of the notice shown while Claude compacts its conversation; it stays up after the screen moves on.</summary>
    public const string CompactingId = "compacting";

    /// <summary>The card's text: the hint, prefixed with the question lead except on the idle card.</summary>
    public string Strip => Id == ClaudeAsks.IdleId ? Hint : ClaudeAsks.Lead + Hint;
}

/// <param name="Recommended">Shown as the suggested answer.</param>
public sealed record AskButton(string Label, string Keys, bool Recommended = false);
