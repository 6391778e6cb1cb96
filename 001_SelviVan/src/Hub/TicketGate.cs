using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;
using SelviVan.Plan;

namespace SelviVan.Hub;

/// <summary>
/// Cổng vé: mở vỏ ở khung <c>Core:ticket</c> của plan bằng khóa trong config, lấy
/// Mã/TapId/Tk.
/// </summary>
public static class TicketGate
{
    /// <summary>EpisodeId = 16 byte đầu sha256(<c>Ma|slug|lines…</c>) bằng hex (32 ký tự thường).</summary>
    public static string EpisodeId(string channelCode, string slug, IEnumerable<string> lines)
    {
        var input = $"{channelCode}|{slug}|{string.Join("\n", lines)}";
        // The 64-character uppercase hex digest is cut to its first 32 characters, i.e. the first
        // 16 bytes of the hash, then lowercased. Changing the separators, the join character or
        // the casing changes every identifier.
        return Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(input)))[..32].ToLowerInvariant();
    }

    /// <summary>Vé của pack, hoặc null nếu không vỏ / không giải được bằng khóa hiện tại.</summary>
    public static Ticket? Read(PlanDoc plan, HubConfig config)
    {
        // A plan with no Core.ticket object, or one where it is not a JSON object, has no ticket.
        if (plan.Root["Core"]?["ticket"] is not JsonObject env) return null;
        var v = config.Open(env);
        if (v is null) return null;
        // Missing string fields become empty strings, missing flags become false.
        return new Ticket(
            Code: PlanDoc.Str(v, "Ma") ?? "",
            TapId: PlanDoc.Str(v, "TapId") ?? "",
            Account: PlanDoc.Str(v, "Tk") ?? "",
            DungThu: v["DungThu"]?.GetValue<bool>() ?? false,
            Sample: v["Mau"]?.GetValue<bool>() ?? false);
    }

    public sealed record Ticket(string Code, string TapId, string Account, bool DungThu, bool Sample);
}
