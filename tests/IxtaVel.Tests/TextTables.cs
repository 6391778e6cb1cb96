using System.Runtime.CompilerServices;

namespace IxtaVel.Tests;

// The hidden text tables have no bytes in the repository. Before any test runs, every slot of each
// table gets its own private-use character (U+E000 upward, distinct across tables), so tests name
// expected values through the accessors, never by text.
internal static class TextTables
{
    internal const int EngineSlots = 2714;
    internal const int ProgramSlots = 202;

    [ModuleInitializer]
    internal static void Fill()
    {
        var next = 0xE000;
        Resources.StringTable.CachedStrings = Markers(EngineSlots, ref next);
        Localization.StringTable.CachedStrings = Markers(ProgramSlots, ref next);
    }

    private static string[] Markers(int count, ref int next)
    {
        var slots = new string[count];
        for (var i = 0; i < count; i++)
            slots[i] = ((char)next++).ToString();
        return slots;
    }
}
