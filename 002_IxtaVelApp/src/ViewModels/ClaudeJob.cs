namespace IxtaVel.App.ViewModels;

/// <summary>Công việc cho Claude.</summary>
public sealed record ClaudeJob(
    string Folder,
    string Buoc,
    string Line,
    Func<bool> Done,
    TimeSpan Timeout,
    int OriginTab,
    string? Raw = null,
    bool CanResume = true);
