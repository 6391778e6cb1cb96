namespace SelviVan.Hub;

/// <summary>
/// A hub call waiting before its next try: try <see cref="Attempt"/> of <see cref="Of"/>, at
/// <see cref="Until"/>. <see cref="Over"/> says the waiting has ended.
/// </summary>
public sealed class HubWait(int attempt, int of, DateTime until)
{
    public static HubWait Over { get; } = new(0, 0, DateTime.MinValue);

    public int Attempt { get; } = attempt;
    public int Of { get; } = of;
    public DateTime Until { get; } = until;

    public bool IsOver => ReferenceEquals(this, Over);

    /// <summary>The try and the seconds left, e.g. "2/3 · 41s".</summary>
    public string Text(DateTime now) =>
        $"{Attempt}/{Of} · {Math.Max(0, (int)Math.Ceiling((Until - now).TotalSeconds))}s";
}
