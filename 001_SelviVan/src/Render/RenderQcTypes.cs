using System.Collections.Generic;
using System.Linq;

namespace SelviVan.Render;
/// <summary>One QC check result.</summary>
public sealed record QcItem(string Name, bool Pass, string Detail);

/// <summary>QC report of one rendered file.</summary>
public sealed record QcReport(string File, IReadOnlyList<QcItem> Items)
{
    /// <summary>Whether every check passed.</summary>
    public bool Pass => Items.All(c => c.Pass);

    /// <summary>Report in text form.</summary>
    public string Text => string.Join(
        "\n", Items.Select(c => $"[{(c.Pass ? "PASS" : "FAIL")}] {c.Name}: {c.Detail}"));
}
