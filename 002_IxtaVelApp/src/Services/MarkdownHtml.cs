using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using App.Patterns;

namespace IxtaVel.App.Services;

/// <summary>
/// Turns the Markdown the app shows (briefs, scripts, guides) into one HTML page: headings, rules,
/// lists, tables, fenced code, paragraphs, and inline code, bold, italics and links.
/// </summary>
public static partial class MarkdownHtml
{
    // Headings, rules, table delimiters, list items, code spans and links use the engine's App.Patterns.
    [GeneratedRegex(@"\*\*(.+?)\*\*|\*(.+?)\*")]
    private static partial Regex Emphasis();

    public static string Page(string markdown, string title)
    {
        var body = new StringBuilder();
        var lines = markdown.Replace("\r\n", "\n").Split('\n');
        var paragraph = new List<string>();
        string? list = null;

        void EndParagraph()
        {
            if (paragraph.Count == 0) return;
            body.Append("<p>").Append(string.Join("<br>", paragraph.Select(InlineHtml))).Append("</p>\n");
            paragraph.Clear();
        }

        void EndList()
        {
            if (list is null) return;
            body.Append("</").Append(list).Append(">\n");
            list = null;
        }

        for (int i = 0; i < lines.Length; i++)
        {
            string line = lines[i];
            if (line.TrimStart().StartsWith("```", StringComparison.Ordinal))
            {
                EndParagraph();
                EndList();
                body.Append("<pre><code>");
                for (i++; i < lines.Length && !lines[i].TrimStart().StartsWith("```", StringComparison.Ordinal); i++)
                    body.Append(WebUtility.HtmlEncode(lines[i])).Append('\n');
                body.Append("</code></pre>\n");
                continue;
            }

            if (string.IsNullOrWhiteSpace(line))
            {
                EndParagraph();
                EndList();
                continue;
            }

            if (HeadingPattern.Instance.Match(line) is { Success: true } heading)
            {
                EndParagraph();
                EndList();
                int level = heading.Groups[1].Length;
                body.Append($"<h{level}>").Append(InlineHtml(heading.Groups[2].Value)).Append($"</h{level}>\n");
                continue;
            }

            if (ThematicBreakPattern.Instance.IsMatch(line.Trim()))
            {
                EndParagraph();
                EndList();
                body.Append("<hr>\n");
                continue;
            }

            // A table is a row of cells followed by a delimiter row.
            if (line.Contains('|') && i + 1 < lines.Length && TableDelimiterPattern.Instance.IsMatch(lines[i + 1].Trim()))
            {
                EndParagraph();
                EndList();
                body.Append("<table>\n<tr>");
                foreach (var cell in Cells(line)) body.Append("<th>").Append(InlineHtml(cell)).Append("</th>");
                body.Append("</tr>\n");
                for (i += 2; i < lines.Length && lines[i].Contains('|'); i++)
                {
                    body.Append("<tr>");
                    foreach (var cell in Cells(lines[i])) body.Append("<td>").Append(InlineHtml(cell)).Append("</td>");
                    body.Append("</tr>\n");
                }
                i--;
                body.Append("</table>\n");
                continue;
            }

            if (OrderedListPattern.Instance.Match(line.Trim()) is { Success: true } item)
            {
                EndParagraph();
                string kind = char.IsDigit(item.Groups[1].Value[0]) ? "ol" : "ul";
                if (list != kind)
                {
                    EndList();
                    body.Append('<').Append(kind).Append(">\n");
                    list = kind;
                }
                body.Append("<li>").Append(InlineHtml(item.Groups[2].Value)).Append("</li>\n");
                continue;
            }

            EndList();
            paragraph.Add(line.Trim());
        }
        EndParagraph();
        EndList();

        return "<!DOCTYPE html>\n<html><head><meta charset=\"utf-8\"><title>" + WebUtility.HtmlEncode(title) + "</title>\n"
            + "<style>body{font-family:'Segoe UI',sans-serif;margin:24px;line-height:1.5}"
            + "table{border-collapse:collapse}th,td{border:1px solid #8884;padding:4px 8px}"
            + "code{font-family:Consolas,monospace}pre{padding:8px;overflow:auto}</style>\n"
            + "</head><body>\n" + body + "</body></html>";
    }

    private static IEnumerable<string> Cells(string row)
    {
        var trimmed = row.Trim();
        if (trimmed.StartsWith('|')) trimmed = trimmed[1..];
        if (trimmed.EndsWith('|')) trimmed = trimmed[..^1];
        return trimmed.Split('|').Select(cell => cell.Trim());
    }

    private static string InlineHtml(string text)
    {
        var html = new StringBuilder();
        int at = 0;
        // The leftmost of a code span, an emphasis or a link; each opens with its own character.
        while (new[] { CodeSpanPattern.Instance.Match(text, at), Emphasis().Match(text, at), LinkTargetPattern.Instance.Match(text, at) }
            .Where(found => found.Success).MinBy(found => found.Index) is { } m)
        {
            html.Append(WebUtility.HtmlEncode(text[at..m.Index]));
            if (m.Value[0] == '`') html.Append("<code>").Append(WebUtility.HtmlEncode(m.Groups[1].Value)).Append("</code>");
            else if (m.Value[0] == '[') html.Append("<a href=\"").Append(WebUtility.HtmlEncode(m.Groups[2].Value)).Append("\">")
                .Append(WebUtility.HtmlEncode(m.Groups[1].Value)).Append("</a>");
            else if (m.Groups[1].Success) html.Append("<strong>").Append(WebUtility.HtmlEncode(m.Groups[1].Value)).Append("</strong>");
            else html.Append("<em>").Append(WebUtility.HtmlEncode(m.Groups[2].Value)).Append("</em>");
            at = m.Index + m.Length;
        }
        html.Append(WebUtility.HtmlEncode(text[at..]));
        return html.ToString();
    }
}
