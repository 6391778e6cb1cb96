namespace SelviVan.Hub;

/// <summary>A server voice job: its code and how often to ask for it (seconds).</summary>
public sealed record VoiceStart(string Ma, int HoiLaiSau);
