/*
 * Enumerates eight drawable object kinds, from towers and creeps to props.
 */
using TowerVersus.DrawThread;

namespace TowerVersus.DrawThread
{
  public enum DrawType { MainTower, Tower, TowerFence, Creep, Bullet, Laser, Propaganda, Prop };
}
