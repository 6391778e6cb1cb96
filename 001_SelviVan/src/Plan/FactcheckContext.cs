/*
 * Immutable positional records hold effect choices, action choices and captured news items as
 * plain data.
 */
using System.Text.Json;

namespace SelviVan.Plan;

/// <summary>
/// Record equality compares Situations by list reference, not by its contents.
/// </summary>
public sealed record FxChoice(string Code, string Tab, string Name, string Use, string Status,
                              string Kind, IReadOnlyList<string> Situations, string Strip);

public sealed record ActChoice(string Code, string Name, string Tab, string Uses, string Prop, string Strip);

public sealed record NewsCapture(string Id, string Publisher, string Title);
