using System.Net;
using System.Text;
using System.Text.RegularExpressions;

namespace IxtaVel.App.Services;

/// <summary>
/// Turns the Markdown the app shows (briefs, scripts, guides) into one HTML page: headings, rules,
/// lists, tables, fenced code, paragraphs, and inline code, bold, italics and links.
/// </summary>
public static partial class MarkdownHtml
{
    [GeneratedRegex(@"^(#{1,6})\s+(.*?)\s*#*\s*$")]
    private static partial Regex Heading();

    [GeneratedRegex(@"^\s{0,3}([-*_])(\s*\1){2,}\s*$")]
    private static partial Regex ThematicBreak();

    [GeneratedRegex(@"^\s*\|?\s*:?-+:?\s*(\|\s*:?-+:?\s*)*\|?\s*$")]
    private static partial Regex TableDelimiter();

    [GeneratedRegex(@"^\s*\d+[.)]\s+(.*)$")]
    private static partial Regex OrderedItem();

    [GeneratedRegex(@"^\s*[-*+]\s+(.*)$")]
    private static partial Regex BulletItem();

    [GeneratedRegex(@"`([^`]+)`|\*\*(.+?)\*\*|\*(.+?)\*|\[([^\]]+)\]\(([^)\s]+)\)")]
    private static partial Regex Inline();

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

            if (Heading().Match(line) is { Success: true } heading)
            {
                EndParagraph();
                EndList();
                int level = heading.Groups[1].Length;
                body.Append($"<h{level}>").Append(InlineHtml(heading.Groups[2].Value)).Append($"</h{level}>\n");
                continue;
            }

            if (ThematicBreak().IsMatch(line))
            {
                EndParagraph();
                EndList();
                body.Append("<hr>\n");
                continue;
            }

            // A table is a row of cells followed by a delimiter row.
            if (line.Contains('|') && i + 1 < lines.Length && TableDelimiter().IsMatch(lines[i + 1]))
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

            var ordered = OrderedItem().Match(line);
            var bullet = ordered.Success ? Match.Empty : BulletItem().Match(line);
            if (ordered.Success || bullet.Success)
            {
                EndParagraph();
                string kind = ordered.Success ? "ol" : "ul";
                if (list != kind)
                {
                    EndList();
                    body.Append('<').Append(kind).Append(">\n");
                    list = kind;
                }
                body.Append("<li>").Append(InlineHtml((ordered.Success ? ordered : bullet).Groups[1].Value)).Append("</li>\n");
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
        foreach (Match m in Inline().Matches(text))
        {
            html.Append(WebUtility.HtmlEncode(text[at..m.Index]));
            if (m.Groups[1].Success) html.Append("<code>").Append(WebUtility.HtmlEncode(m.Groups[1].Value)).Append("</code>");
            else if (m.Groups[2].Success) html.Append("<strong>").Append(WebUtility.HtmlEncode(m.Groups[2].Value)).Append("</strong>");
            else if (m.Groups[3].Success) html.Append("<em>").Append(WebUtility.HtmlEncode(m.Groups[3].Value)).Append("</em>");
            else html.Append("<a href=\"").Append(WebUtility.HtmlEncode(m.Groups[5].Value)).Append("\">")
                .Append(WebUtility.HtmlEncode(m.Groups[4].Value)).Append("</a>");
            at = m.Index + m.Length;
        }
        html.Append(WebUtility.HtmlEncode(text[at..]));
        return html.ToString();
    }
}
