using Resources;

namespace SelviVan.Hub;

/// <summary>
/// What an error code from the hub means: the action a screen can offer for it, and the sentence it shows.
/// </summary>
public static class HubErrors
{
    /// <summary>
    /// What this code asks the app to do next; <see cref="HubAction.None"/> for a code it does not know.
    /// </summary>
    public static HubAction ActionOf(string code)
    {
        // Checks run in order and the first match wins, so a code listed under two actions takes
        // the earlier one.
        if (code == StringTable.CachedText1318() || code == StringTable.CachedText1319())
            return HubAction.Update;
        if (code == StringTable.CachedText1322())
            return HubAction.NewCode;
        if (code == StringTable.CachedText1326() || code == StringTable.CachedText1323()
            || code == StringTable.CachedText1324() || code == StringTable.CachedText1325())
            return HubAction.SignIn;
        if (code == StringTable.CachedText1327())
            return HubAction.TrialOrBuy;
        if (code == StringTable.CachedText1320() || code == StringTable.CachedText1328()
            || code == StringTable.CachedText1329() || code == StringTable.CachedText1331())
            return HubAction.BuyBigger;
        if (code == StringTable.CachedText1333())
            return HubAction.CutShort;
        if (code == StringTable.CachedText1321() || code == StringTable.CachedText1330())
            return HubAction.UploadMp3;
        if (code == StringTable.CachedText1334() || code == StringTable.CachedText1335())
            return HubAction.Support;
        // The offline code is grouped with codes asking for another try.
        if (code == StringTable.CachedText1317() || code == StringTable.CachedText1336() || code == StringTable.CachedText1332())
            return HubAction.Retry;
        return HubAction.None;
    }

    /// <summary>
    /// The one sentence shown for one code. A code without its own sentence gets a general one with the
    /// code itself appended, so a code this build was never compiled against still shows something.
    /// </summary>
    public static string Sentence(string code)
    {
        // Sentences are matched separately from actions, so a code can have an action but only the
        // general sentence, or the reverse.
        if (code == StringTable.CachedText1318()) return StringTable.CachedText1338();
        if (code == StringTable.CachedText1319()) return StringTable.CachedText1339();
        if (code == StringTable.CachedText1322()) return StringTable.CachedText1340();
        if (code == StringTable.CachedText1323()) return StringTable.CachedText1341();
        if (code == StringTable.CachedText1327()) return StringTable.CachedText1342();
        if (code == StringTable.CachedText1320()) return StringTable.CachedText1343();
        if (code == StringTable.CachedText1329()) return StringTable.CachedText1344();
        if (code == StringTable.CachedText1328()) return StringTable.CachedText1345();
        if (code == StringTable.CachedText1333()) return StringTable.CachedText1346();
        if (code == StringTable.CachedText1324()) return StringTable.CachedText1347();
        if (code == StringTable.CachedText1334()) return StringTable.CachedText1348();
        if (code == StringTable.CachedText1330()) return StringTable.CachedText1349();
        if (code == StringTable.CachedText1321()) return StringTable.CachedText1350();
        if (code == StringTable.CachedText1331()) return StringTable.CachedText1351();
        if (code == StringTable.CachedText1335()) return StringTable.CachedText1352();
        // This code has its own sentence but no action, so ActionOf gives None for it.
        if (code == StringTable.CachedText1337()) return StringTable.CachedText1353();
        // The closing parenthesis appended here pairs with the text in the general sentence, so
        // the raw code shows for any code without its own sentence.
        return StringTable.CachedText1354() + code + ")";
    }
}
