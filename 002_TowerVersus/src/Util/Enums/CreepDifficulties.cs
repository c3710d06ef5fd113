/*
 * Enumerates two creep difficulty levels: practice and normal.
 */
namespace TowerVersus
{
  public enum CreepDifficulties
  {
    PRACTICE,
    NORMAL,
  }
}
