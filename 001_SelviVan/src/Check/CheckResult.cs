using System.Text.Json.Nodes;
namespace SelviVan.Check;
/// Kết quả một lần kiểm tra: trạng thái, danh sách lỗi và bản tóm tắt.
public sealed record CheckResult(bool Ok, IReadOnlyList<string> Errors, JsonObject Summary);

/// Một thẻ kèm cờ tràn khung.
public sealed record TagLayout(JsonObject Tag, bool Overflow);
