namespace SelviVan.Render;

/// <summary>The loudness figures measured for a take.</summary>
public sealed record Loudness(double Integrated, double TruePeak, double Range)
{
    /// <summary>
    /// Range is measured but left out of this display text.
    /// </summary>
    public string Text => $"{Integrated:0.0} {Strings.Lufs} {TruePeak:0.0} {Strings.DbTruePeak}";
}
