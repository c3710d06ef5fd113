using Microsoft.Xna.Framework;

namespace TowerVersus.AI
{
  /// <summary>
  /// Used to allow for quick A* Path finding.
  /// </summary>
  public struct AStarNode
  {
    /// <summary>
    /// AStarNode is a struct, so reading one out of an array copies it. Changes must go through the
    /// array element.
    /// </summary>
    public Vector2 direction;
    public int sourceDist;
    public int totalDist;
    public int targetDist;
    public bool occupy;
    public int genID;
    public int openGenID;
  }
}
