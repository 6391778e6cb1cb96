using Resources;
using SelviVan.Text;

namespace IxtaVel.Tests;

public class TextTests
{
    private static string Start(string match) => "▶ " + match + " 1";

    [Fact]
    public void PlainLogTurnsToolOutputIntoRowsAndProgress()
    {
        var now = new DateTime(2025, 1, 1, 10, 0, 0);
        var log = new PlainLog(() => now);
        var first = StringTable.CachedText133();

        // A known step opens its caption, at the start of its share, as step 1 of 7.
        Assert.Equal(new PlainUpdate(first + StringTable.CachedText117(), null, first, 0.0, StringTable.CachedText118() + 1 + StringTable.CachedText119() + 7), log.Take(Start(StringTable.CachedText132())));
        // A percentage moves the bar within that step's share (0.62) and rewrites the caption row.
        Assert.Equal(new PlainUpdate(null, first + StringTable.CachedText121() + 50 + StringTable.CachedText122(), null, 0.31, null), log.Take("Tiến độ: 50%"));

        // The next step closes the first with how long it took.
        now = now.AddSeconds(65);
        Assert.Equal(new PlainUpdate(StringTable.CachedText135() + StringTable.CachedText117(), first + StringTable.CachedText112() + PlainLog.Duration(TimeSpan.FromSeconds(65)) + StringTable.CachedText113(), StringTable.CachedText135(), 0.62,
            StringTable.CachedText118() + 2 + StringTable.CachedText119() + 7), log.Take(Start(StringTable.CachedText134())));

        // A finished step run again jumps the bar to its end and hides its chatter up to the check line.
        Assert.Equal(0.62, log.Take(Start(StringTable.CachedText132()))!.Fraction);
        Assert.Null(log.Take("Một dòng giữa chừng"));
        var check = StringTable.CachedText120() + " xong";
        Assert.Equal(new PlainUpdate(StringTable.CachedText123() + check, null, null, 1.0, null), log.Take(check));

        // A step outside the table is captioned in its own words, with no share.
        Assert.Equal(new PlainUpdate(StringTable.CachedText114() + "kiểm tra âm thanh" + StringTable.CachedText117(), null, StringTable.CachedText114() + "kiểm tra âm thanh", double.NaN, null),
            log.Take("▶ Kiểm tra âm thanh"));
        Assert.Equal(new PlainUpdate("Xong phần một", null, null, null, null), log.Take("Xong phần một"));
        Assert.Null(log.Take("   "));
    }

    [Fact]
    public void ToolLinesAreRetoldOrDroppedAsNoise()
    {
        Assert.Equal(StringTable.CachedText124() + 75.0.ToString(StringTable.CachedText125()) + StringTable.CachedText126() + "12" + StringTable.CachedText127(),
            PlainLog.Plainly("voice-a: 12 cue, 30/40 âm tiết khớp (75.0 %)"));
        Assert.Equal(StringTable.CachedText130() + 50 + StringTable.CachedText131(), PlainLog.Plainly("rig: 48 detected, 2 reused"));

        Assert.Equal(StringTable.CachedText66(), PlainLog.Retold("voice-a: 300 frames · rest"));

        // Paths, tool names, telemetry and plain English are the machine talking.
        Assert.All(new[] { "Bundling bản dựng", @"đọc C:\a\b", "cảnh: 3 frames", "Waiting for the compositor" },
            line => Assert.Null(PlainLog.Plainly(line)));
        Assert.Equal(new string('ý', 160) + StringTable.CachedText117(), PlainLog.Plainly(new string('ý', 200)));
        Assert.Equal(["4 phút 5 giây", "1 giờ 1 phút", "1 giây"],
            new[] { 245, 3660, 0.2 }.Select(s => PlainLog.Duration(TimeSpan.FromSeconds(s))));
    }
}
