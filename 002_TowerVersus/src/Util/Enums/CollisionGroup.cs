namespace TowerVersus
{
  /// <summary>
  /// Enum to determine what collisions this thing has
  /// </summary>
  public enum CollGroup { Default = 1 << 0, Creeps = 1 << 1 | 1 << 3, Towers = 1 << 14 | 1 << 15 | 1 << 16, Creep = 1 << 1, CreepPath = 1 << 2,
    /// <summary>
    /// Creeps is Creep|CreepBullet and Towers is Tower|MainTower|TowerBullet. The bits stop at 30,
    /// clear of the sign bit.
    /// </summary>
    CreepBullet = 1 << 3, Tower = 1 << 14, MainTower = 1 << 15, TowerBullet = 1 << 16, TowerRange = 1 << 17, TowerFence = 1 << 18,
    TowerLazer = 1 << 19, Border = ( 1 << 29 ), PlayerCursor = ( 1 << 30 ) }
}
