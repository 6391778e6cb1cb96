/*
 * Turns failures into Vietnamese sentences for the user. ExplainRender checks a render error's
 * text for two known substrings and otherwise logs it and falls back to Plain. Explain logs every
 * exception first, then returns the first match from a fixed chain of hub codes, exception types
 * and message substrings, so the order of checks decides which sentence wins. Plain keeps a
 * message only when PlainLog's plain form is as long as the trimmed original.
 */
using SelviVan.Hub;
using SelviVan.Text;
using Serilog;

namespace IxtaVel.App.Services;

/// <summary>
/// Mọi lỗi hiện ra cho người dùng phải là câu nói — không phải lời của Node, không phải
/// dấu vết nội bộ. <see cref="HubException"/> carries a machine code; the raw text always
/// goes to the log for the developer.
/// </summary>
public static class FriendlyErrors
{
    /// <summary>Turns a render error into a sentence for the user.</summary>
    public static string ExplainRender(string? error)
    {
        // A null error is treated as empty text, so no substring matches and it ends in the
        // fallback.
        var raw = error ?? "";
        if (raw.Contains("Cannot find module", StringComparison.Ordinal))
            return "Máy chưa có phần dựng video đi kèm.\nHãy tải lại ứng dụng, hoặc cài thêm Node (npm i -g remotion).";
        if (raw.Contains("Executable doesn't exist", StringComparison.Ordinal))
            return "Thiếu bộ trình duyệt để tách khung hình.\nChạy một lần: npx playwright install chromium";
        Log.Warning("Render failed: {Raw}", raw);
        return Plain(raw);
    }

    public static string Explain(Exception ex)
    {
        // Logging comes before any mapping, so the raw exception reaches the log even when the
        // user only sees a sentence.
        Log.Warning(ex, "Viec that bai");
        var msg = ex.Message;

        // Hub errors return here whatever their text; codes other than Input and Worker show the
        // message unchanged, without passing through Plain.
        if (ex is HubException hub)
            return hub.Code switch
            {
                HubErrorCode.Input => "Không tìm thấy tệp video ấy — có thể đã bị xoá hoặc sửa tên.",
                HubErrorCode.Worker => "Bộ xử lý xảy ra lỗi trong khi đang làm việc.\nHãy thử lại một lần nữa.",
                _ => msg,
            };

        // Because this check comes before the file-not-found check, an IOException subtype whose
        // message mentions "space" is reported as a full disk.
        if (ex is IOException && (msg.Contains("space", StringComparison.OrdinalIgnoreCase)
                               || msg.Contains("disk full", StringComparison.OrdinalIgnoreCase)))
            return "Ổ đĩa đã hết chỗ.\nGiải phóng bớt dung lượng rồi thử lại nhé.";

        if (ex is UnauthorizedAccessException)
            return "Ứng dụng không có quyền ghi vào thư mục ấy.\nHãy chọn thư mục khác (vd. trong Documents).";

        if (msg.Contains("Executable doesn't exist", StringComparison.Ordinal))
            return "Claude Code chưa đăng nhập.\nMở một dòng lệnh và gõ \"claude\" rồi đăng nhập (cả hai bước)";

        if (msg.Contains("installed or on PATH", StringComparison.OrdinalIgnoreCase)
            || msg.Contains("Executable not found", StringComparison.OrdinalIgnoreCase))
            return "Máy chưa có FFmpeg.\nHãy cài FFmpeg (ffmpeg.org), thêm vào PATH rồi thử lại.";

        if (msg.Contains("ECONNREFUSED", StringComparison.OrdinalIgnoreCase)
            || msg.Contains("ConnectFailure", StringComparison.OrdinalIgnoreCase)
            || msg.Contains("Network is unreachable", StringComparison.OrdinalIgnoreCase))
            return "Không tải được mẫu từ Freesound — hãy kiểm tra kết nối mạng rồi thử lại.";

        if (msg.Contains("Cannot find module", StringComparison.Ordinal)
            || msg.Contains("program not found", StringComparison.OrdinalIgnoreCase))
            return "Máy chưa có phần dựng video đi kèm.\nHãy tải lại ứng dụng, hoặc cài thêm Node (npm i -g remotion).";

        // Both parts must appear; "freesound" is matched case-sensitively, so "Freesound" alone
        // does not count.
        if (msg.Contains("401", StringComparison.OrdinalIgnoreCase)
            && msg.Contains("freesound", StringComparison.Ordinal))
            return "Chiếc khoá tra cứu âm thanh đã hết hạn.\nChọn lại Freesound ở Thiết lập rồi thử lại.";

        if (ex is FileNotFoundException || ex is DirectoryNotFoundException)
            return "Không tìm thấy tệp — có thể đã bị xoá hoặc đổi tên.";

        // Only reached by IOExceptions that matched none of the earlier checks, including the
        // disk-full one.
        if (ex is IOException && msg.Contains("denied", StringComparison.OrdinalIgnoreCase))
            return "Tệp đang được mở ở nơi khác.\nĐóng nó lại rồi thử lại nhé.";

        // Anything unmatched is shown only if PlainLog cut nothing from it; otherwise the general
        // sentence is returned.
        return Plain(msg);
    }

    /// <summary>
    /// The plain form of a message (<see cref="PlainLog"/>) when nothing was cut from it,
    /// otherwise a general sentence.
    /// </summary>
    public static string Plain(string message) =>
        PlainLog.Plainly(message) is { } t && t.Length == message.Trim().Length
            ? t
            : "Có chút trục trặc khi chạy — hãy thử lại một lần nữa.";
}
