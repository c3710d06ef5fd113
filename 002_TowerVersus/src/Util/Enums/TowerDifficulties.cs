/*
 * Enumerates two tower difficulty levels: practice and normal.
 */
namespace TowerVersus
{
  public enum TowerDifficulties
  {
    PRACTICE,
    NORMAL,
  }
}
