using System.Text.Json;
using System.Text.Json.Nodes;

namespace SelviVan.Hub;

/// <summary>The plan that takes over when the current one ends.</summary>
public sealed record NextPlan(string GoiMa, string GoiTen, DateTime BatDau);

/// <summary>
/// What the hub says this account may do, read from an opened session envelope.
/// </summary>
public sealed record LicenseInfo
{
    static readonly JsonSerializerOptions Options = new() { PropertyNameCaseInsensitive = true };

    public string Email { get; init; } = "";
    /// <summary>Has a plan now (paid or trial).</summary>
    public bool CoGoi { get; init; }
    /// <summary>Has had a plan before.</summary>
    public bool DaTungCoGoi { get; init; }
    /// <summary>The plan is a trial.</summary>
    public bool DungThu { get; init; }
    /// <summary>A trial may still be started.</summary>
    public bool DuocDungThu { get; init; }
    public string GoiMa { get; init; } = "";
    public string GoiTen { get; init; } = "";
    /// <summary>When the plan ends.</summary>
    public DateTime? HetHan { get; init; }
    /// <summary>When the next tickets are credited.</summary>
    public DateTime? ChuKyDen { get; init; }
    public NextPlan? GoiKeTiep { get; init; }
    /// <summary>Tickets left, and tickets a month.</summary>
    public int VeConLai { get; init; }
    public int VeThang { get; init; }
    public int? KenhToiDa { get; init; }
    /// <summary>The longest voice a trial takes, in seconds.</summary>
    public int? ThuToiDaGiay { get; init; }
    /// <summary>The plan includes the review and render desk.</summary>
    public bool HasDesk { get; init; }
    public string? MuaUrl { get; init; }
    public string? CtvUrl { get; init; }

    public static LicenseInfo From(JsonObject data) =>
        data.Deserialize<LicenseInfo>(Options) ?? throw new InvalidDataException("Empty licence data.");
}
