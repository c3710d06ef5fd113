namespace TowerVersus
{
  /// <summary>
  /// Index of a tower type in Shun.TowerTypes.
  /// </summary>
  public enum TowerIndex
  {
    SimpleTower = 0
  }
}
