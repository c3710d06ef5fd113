namespace TowerVersus
{
  /// <summary>
  /// Farseer collision groups of the bodies: units (creeps) share group 2, as Enemy gives them.
  /// </summary>
  public enum collisionGroups
  {
    Units = 2
  }
}
