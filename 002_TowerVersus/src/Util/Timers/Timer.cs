using System;
using Microsoft.Xna.Framework;

namespace TowerVersus
{
  public delegate void TimerExpiredHandler(Timer timer);
  public delegate void TimerUpdateHandler(Timer timer);

  /// <summary>
  /// Game-time timer. Start() hands it to the TimerManager, which updates it every frame
  /// until it expires or is stopped; a looping timer fires every period and keeps running.
  /// </summary>
  public class Timer
  {
    public event TimerExpiredHandler ExpiredEvent;

    public event TimerUpdateHandler UpdateEvent; //does NOT call on expire event

    private float _elapsed;     //milliseconds into the current period
    private float _timeExpired; //milliseconds since Start

    public float MillisecondsUntilExpire { get; set; }

    public float SecondsUntilExpire
    {
      get { return MillisecondsUntilExpire / 1000f; }
      set { MillisecondsUntilExpire = value * 1000f; }
    }

    public bool Loop { get; set; }

    public bool Running { get; private set; }

    public bool Expired { get; private set; }

    public object Tag { get; set; }

    /// <summary>
    /// Seconds since the timer was started.
    /// </summary>
    public float TimeExpired
    {
      get { return _timeExpired / 1000f; }
    }

    /// <summary>
    /// 0 at the start of the period, 1 at its end.
    /// </summary>
    public float Delta
    {
      get
      {
        // A zero or negative period counts as already complete instead of dividing by zero.
        if (MillisecondsUntilExpire <= 0)
          return 1;
        return Math.Min(_elapsed / MillisecondsUntilExpire, 1);
      }
    }

    public void Start()
    {
      _elapsed = 0;
      _timeExpired = 0;
      Expired = false;
      Running = true;
      // Calling Start on a running timer restarts its progress from zero.
      TimerManager.Instance.Add(this);
    }

    public void Stop()
    {
      Running = false;
      TimerManager.Instance.Remove(this);
    }

    public void Reset()
    {
      // Stop also deregisters, so a reset timer gets no ticks until Start is called again.
      Stop();
      _elapsed = 0;
      _timeExpired = 0;
      Expired = false;
    }

    public void Update(GameTime gameTime)
    {
      if (!Running)
        return;
      float ms = (float)gameTime.ElapsedGameTime.TotalMilliseconds;
      _elapsed += ms;
      _timeExpired += ms;
      if (_elapsed < MillisecondsUntilExpire)
      {
        if (UpdateEvent != null)
          UpdateEvent(this);
        return;
      }
      if (!Loop)
      {
        // Trims the overshoot so TimeExpired ends exactly on the period. With a 600 ms period,
        // elapsed going from 580 to 630 takes 30 ms back.
        _timeExpired -= _elapsed - MillisecondsUntilExpire;
        _elapsed = MillisecondsUntilExpire;
        Running = false;
        Expired = true;
        //off the list before the handler, which may start it again
        TimerManager.Instance.Remove(this);
        if (ExpiredEvent != null)
          ExpiredEvent(this);
        return;
      }
      //fire once for every period that passed
      do
      {
        // Carries the remainder into the next period: period 600 with 1300 elapsed fires twice and
        // leaves 100. A period of 0 fires once per frame, and a handler that stops the timer ends
        // the loop.
        _elapsed = MillisecondsUntilExpire > 0 ? _elapsed - MillisecondsUntilExpire : 0;
        if (ExpiredEvent != null)
          ExpiredEvent(this);
      } while (Running && MillisecondsUntilExpire > 0 && _elapsed >= MillisecondsUntilExpire);
      // A looping timer still raises UpdateEvent in the frame it fired, after the expiry handlers
      // have run.
      if (Running && UpdateEvent != null)
        UpdateEvent(this);
    }

    public Vector2 Vector2Lerp(Vector2 start, Vector2 end)
    {
      return Vector2.Lerp(start, end, Delta);
    }

    public Vector3 Vector3Lerp(Vector3 start, Vector3 end)
    {
      return Vector3.Lerp(start, end, Delta);
    }
  }
}
