namespace SelviVan.Hub;

/// <summary>A sign-in link: the code to show, the page to open, how long it lasts and how often to ask (seconds).</summary>
public sealed record LinkStart(string Ma, string Url, int HetHanSau, int HoiLaiSau);
