namespace SelviVan.Engine;

/// <summary>Một bước hướng dẫn cài đặt.</summary>
public sealed record SetupStep(string Key, string Ten, string GhiChu, bool CoTheTuLam);

/// <summary>Tiến độ của việc cài tự động (một bước đang làm).</summary>
public sealed record SetupProgress(string Step, double Fraction, string Text);

/// <summary>Kết quả kiểm tra cấu hình máy.</summary>
public sealed record MachineCheck(double RamGb, double FreeGb, int Cores, string Gpu, double EstimateMinutes, string Warning);
