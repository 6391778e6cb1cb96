using SelviVan.Engine;

namespace IxtaVel.App.ViewModels;

/// <summary>
/// One ticket in the agent inbox: its sender, its text, an example picture,
/// the picture's frame (<see cref="Frame"/>, which may be absent), the reply
/// (<see cref="Reply"/>) and the reply's status.
/// </summary>
public sealed record InboxRow(
    string Id, string Where, string Text, string Image,
    string StatusText, string StatusLevel, string Reply, int? Frame);

/// <summary>
/// One entry in the export list: its file, name, time and size.
/// </summary>
public sealed record ExportRow(
    string File, string Name, string Time, string Size);
