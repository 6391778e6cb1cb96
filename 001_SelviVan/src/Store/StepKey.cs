namespace SelviVan.Store;

/// <summary>
/// Thứ tự bước: <c>KichBan → Giong → PhanTich → Nguon → Anh → LapPlan → Dung</c>.
/// </summary>
public enum StepKey { KichBan, Giong, PhanTich, Nguon, Anh, LapPlan, Dung }
