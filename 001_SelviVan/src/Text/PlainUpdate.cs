namespace SelviVan.Text;

/// <summary>What the viewer shows after one tool line.</summary>
/// <param name="NewRow">A line to append to the log.</param>
/// <param name="CurrentRow">Text that replaces the rewritable caption row (a finished step's summary).</param>
/// <param name="Task">The caption of the step now running.</param>
/// <param name="Fraction">Overall progress 0..1; NaN for a step outside the table, null for no change.</param>
/// <param name="StepText">"Step i of n" text.</param>
public sealed record PlainUpdate(string? NewRow, string? CurrentRow, string? Task, double? Fraction, string? StepText);
