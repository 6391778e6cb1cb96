namespace SelviVan.Ops;

/// <summary>Kiểu tham số.</summary>
public enum ParamType { String, Int, Number, Bool, Object, Array }
