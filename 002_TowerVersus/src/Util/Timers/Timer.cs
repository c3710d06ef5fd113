namespace TowerVersus
{
  public delegate void TimerExpiredHandler(Timer timer);
  public delegate void TimerUpdateHandler(Timer timer);
}
