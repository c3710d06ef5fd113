/*
 * Two game modes; the countdown fires its launch effects only in Normal.
 */
namespace TowerVersus
{
  public enum GameMode
  {
    Normal,
    Endless
  };
}
