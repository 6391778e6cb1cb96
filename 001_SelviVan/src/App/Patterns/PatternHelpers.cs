using System.Buffers;
using System.Globalization;
using System.Text.RegularExpressions;
using Resources;

namespace App.Patterns;

/// <summary>Shared helpers of the generated regex runners in RegexGenerated.cs.</summary>
internal static class PatternHelpers
{
    /// <summary>The process-wide default (the REGEX_DEFAULT_MATCH_TIMEOUT setting), else no timeout.</summary>
    internal static readonly TimeSpan MatchTimeout =
        AppContext.GetData("REGEX_DEFAULT_MATCH_TIMEOUT") is TimeSpan t ? t : Regex.InfiniteMatchTimeout;

    internal static readonly bool HasMatchTimeout = MatchTimeout != Regex.InfiniteMatchTimeout;

    private static SearchValues<char>? prefixFirstLetters;

    /// <summary>The characters a line-prefix match can open with: the prefix's first letter in either case.</summary>
    internal static SearchValues<char> PrefixFirstLetters => prefixFirstLetters ??= SearchValues.Create(
        [char.ToUpperInvariant(StringTable.CachedText51()[0]), char.ToLowerInvariant(StringTable.CachedText51()[0])]);

    /// <summary>True when <paramref name="index"/> is the end of the input or holds no word character.</summary>
    internal static bool IsNonWordAhead(ReadOnlySpan<char> input, int index) =>
        index >= input.Length || !IsWordChar(input[index]);

    private static bool IsWordChar(char ch) =>
        char.IsLetterOrDigit(ch) || ch == '_'
        || CharUnicodeInfo.GetUnicodeCategory(ch) is UnicodeCategory.NonSpacingMark or UnicodeCategory.SpacingCombiningMark
            or UnicodeCategory.ConnectorPunctuation
        || ch is '\u200D' or '\u200C';

    internal static void PushValue(ref int[] stack, ref int pos, int value)
    {
        Room(ref stack, pos, 1);
        stack[pos++] = value;
    }

    internal static void PushTwoValues(ref int[] stack, ref int pos, int first, int second)
    {
        Room(ref stack, pos, 2);
        stack[pos++] = first;
        stack[pos++] = second;
    }

    internal static void PushThreeValues(ref int[] stack, ref int pos, int first, int second, int third)
    {
        Room(ref stack, pos, 3);
        stack[pos++] = first;
        stack[pos++] = second;
        stack[pos++] = third;
    }

    /// <summary>Pops the top value into <paramref name="top"/> and the one beneath into <paramref name="below"/>.</summary>
    internal static void PopTwoValues(int[] stack, ref int pos, out int top, out int below)
    {
        top = stack[--pos];
        below = stack[--pos];
    }

    private static void Room(ref int[] stack, int pos, int count)
    {
        if (pos + count > stack.Length)
            Array.Resize(ref stack, Math.Max(stack.Length * 2, pos + count));
    }
}
