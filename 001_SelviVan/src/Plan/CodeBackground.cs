namespace SelviVan.Plan;

/// <summary>
/// One background scene.
/// <para>
/// <see cref="Key"/> joins the id and the variant, so the same id in two
/// variants is two pictures, not one.
/// </para>
/// </summary>
public sealed record CodeBackground(
  string Id,
  string Variant,
  string Name,
  double FloorY,
  double PersonPx)
{
  /// <summary>
  /// For example, id "desk" with variant "night" gives the key "desk/night".
  /// </summary>
  public string Key => Id + "/" + Variant;
}
