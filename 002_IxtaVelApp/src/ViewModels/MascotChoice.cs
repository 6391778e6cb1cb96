/*
 * Immutable record of a file, path, caption and current-choice flag.
 */
namespace IxtaVel.App.ViewModels;

public sealed record MascotChoice(string File, string Path, string Caption, bool IsCurrent);
