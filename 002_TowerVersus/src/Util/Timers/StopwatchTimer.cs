using Microsoft.Xna.Framework;

namespace TowerVersus
{
  public delegate void StopwatchExpiredHandler(StopwatchTimer timer);
  public delegate void StopwatchUpdateHandler(StopwatchTimer timer);
}
