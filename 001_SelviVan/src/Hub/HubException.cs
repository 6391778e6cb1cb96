using Resources;

namespace SelviVan.Hub;

/// <summary>
/// A failed hub request, carrying the API's own error code — the thing every screen branches on.
/// </summary>
public sealed class HubException : Exception
{
    private readonly string _code;
    private readonly int _status;
    /// <summary>
    /// Set only through the init accessor; the constructor never fills it.
    /// </summary>
    private readonly DateTime? _nextCredit;

    /// <summary>Carries the code the API returned, tested against by every screen.</summary>
    public HubException(string code, string message, int status = 0) : base(message)
    {
        _code = code;
        // Status stays 0 when none was passed, as for an offline failure with no response.
        _status = status;
    }

    /// <summary>The stable, screen-testable code — never the sentence.</summary>
    public string Code => _code;

    /// <summary>
    /// The HTTP status the response carried, 0 when there was none to carry it.
    /// </summary>
    public int Status => _status;

    /// <summary>True exactly for the offline code.</summary>
    public bool IsOffline => Code == StringTable.CachedText1317();

    /// <summary>When the next credit is due, when the response carried it.</summary>
    public DateTime? ChuKyDen
    {
        get => _nextCredit;
        init => _nextCredit = value;
    }

    /// <summary>What the app can offer for this code; see <see cref="HubErrors.Sentence"/> for what to show.</summary>
    public HubAction Action => HubErrors.ActionOf(Code);
}
