using Microsoft.Xna.Framework;

namespace TowerVersus.AI
{
  /// <summary>
  /// The square between the centres of four A* tiles that a creep stands in. The way to go is blended
  /// from the four tiles' directions by where the creep stands, and read from the field each time,
  /// so it follows the field as towers and fences change it.
  /// </summary>
  public class AStarTile
  {
    private readonly AStarCoord corner;
    private readonly AStar parent;

    /// <param name="centerPoint">The tile at the lower corner of the square.</param>
    public AStarTile(AStarCoord centerPoint, AStar star)
    {
      corner = centerPoint;
      parent = star;
    }

    public bool InTile(Vector2 position)
    {
      Vector2 offset = (position - parent.GetCenter(corner)) / Tower.basicSize;
      return offset.X >= 0f && offset.X < 1f && offset.Y >= 0f && offset.Y < 1f;
    }

    /// <summary>
    /// Normalized direction to walk from the position towards the goal towers.
    /// </summary>
    public Vector2 GetDirection(Vector2 position)
    {
      Vector2 offset = (position - parent.GetCenter(corner)) / Tower.basicSize;
      float u = MathHelper.Clamp(offset.X, 0f, 1f);
      float v = MathHelper.Clamp(offset.Y, 0f, 1f);
      Vector2 dir = (1f - u) * (1f - v) * TileDirection(corner)
        + u * (1f - v) * TileDirection(corner + new AStarCoord(1, 0))
        + (1f - u) * v * TileDirection(corner + new AStarCoord(0, 1))
        + u * v * TileDirection(corner + new AStarCoord(1, 1));
      if (dir.LengthSquared() < 0.0001f)
      {
        //no way out of here: head for the middle
        dir = -position;
      }
      return Vector2.Normalize(dir);
    }

    private Vector2 TileDirection(AStarCoord c)
    {
      if (!parent.ExistsInMap(c))
      {
        return parent.CourseCorrection(c);
      }
      if (parent.StarField[c.X, c.Y].occupy)
      {
        //blocked tiles show no way
        return Vector2.Zero;
      }
      return parent.StarField[c.X, c.Y].direction;
    }
  }
}
