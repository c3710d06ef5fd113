using System;
using Microsoft.Xna.Framework;

namespace TowerVersus.AI
{
  /// <summary>
  /// A tile of the A* grid. Tiles are Tower.basicSize wide; tile (0, 0) of a converted vector is the one
  /// centred on the world origin, and AStar adds its halfCoord to move it into the StarField.
  /// </summary>
  public struct AStarCoord
  {
    public int X;
    public int Y;

    public AStarCoord(int x, int y)
    {
      X = x;
      Y = y;
    }

    /// <summary>
    /// Cost of a step by this offset in the field's distance units: 10 for a straight step, 14 for a diagonal one.
    /// </summary>
    public int Length()
    {
      return (int)Math.Round(10.0 * Math.Sqrt(X * X + Y * Y));
    }

    public static AStarCoord operator +(AStarCoord a, AStarCoord b)
    {
      return new AStarCoord(a.X + b.X, a.Y + b.Y);
    }

    public static AStarCoord operator -(AStarCoord a, AStarCoord b)
    {
      return new AStarCoord(a.X - b.X, a.Y - b.Y);
    }

    /// <summary>
    /// The tile whose centre is nearest to the position.
    /// </summary>
    public static explicit operator AStarCoord(Vector2 v)
    {
      return new AStarCoord((int)Math.Floor(v.X / Tower.basicSize + 0.5f), (int)Math.Floor(v.Y / Tower.basicSize + 0.5f));
    }

    /// <summary>
    /// The centre of the tile.
    /// </summary>
    public static explicit operator Vector2(AStarCoord c)
    {
      return new Vector2(c.X * Tower.basicSize, c.Y * Tower.basicSize);
    }
  }
}
