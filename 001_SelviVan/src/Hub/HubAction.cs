namespace SelviVan.Hub;

/// <summary>Việc nên làm cho trạng thái hiện tại.</summary>
public enum HubAction
{
    /// <summary>
    /// Suggested user actions for the current state; None means nothing needs doing.
    /// </summary>
    None, Update, NewCode, SignIn, TrialOrBuy, BuyBigger,
    CutShort, UploadMp3, Support, Retry
}
