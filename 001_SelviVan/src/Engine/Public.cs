/*
 * Records the engine passes out: timestamped progress lines, questions with their answer choices,
 * and session entries whose status uses the constants below.
 */
namespace SelviVan.Engine;

public sealed record ProgressLine(DateTime Timestamp, string Buoc, string ThongDiep);

public sealed record ClaudeAsk(string Id, string Loai, string Question, IReadOnlyList<string> LuaChon, DateTime Timestamp);

public sealed record ClaudeSessionInfo(string Buoc, string Uuid, DateTime StartedAt, string TrangThai, string Lenh, string? Extra = null)
{
    public const string Running = "dang-chay";
    public const string Done = "xong";
    public const string Stopped = "dung";
}
