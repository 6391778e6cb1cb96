namespace IxtaVel.App.ViewModels;

/// <summary>Một hàng trong panel «Tiến trình».</summary>
public sealed record ProgressRow(string Gio, string Chang, string ThongDiep);
