namespace SelviVan.Engine;

/// <summary>The copy that will be spoken once a cut is applied.</summary>
public sealed record ScriptCut(string Kept, string Removed, double KeptMinutes, double TotalMinutes)
{
	/// <summary>
	/// True whenever any text is removed, even if the kept minutes equal the total.
	/// </summary>
	public bool NeedsCut => Removed.Length > 0;
}
