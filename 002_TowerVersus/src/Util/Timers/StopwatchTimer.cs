/*
 * Runs an optional start delay followed by a timed run, using one Timer for each phase. Start
 * resets the run, starts the delay and registers the stopwatch with TimerManager. Update then
 * starts the run after the delay, raises UpdateEvent while it runs, and raises ExpiredEvent and
 * unregisters when it ends. Delta and the interpolation helpers turn that progress into values.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.Xna.Framework;

namespace TowerVersus
{
    public delegate void StopwatchExpiredHandler(StopwatchTimer timer);

    public delegate void StopwatchUpdateHandler(StopwatchTimer timer);

    public class StopwatchTimer
    {
        public event StopwatchExpiredHandler ExpiredEvent;

        public event StopwatchUpdateHandler UpdateEvent; //does NOT call on expire event

        /// <summary>
        /// Delay before the run; Started reports whether it has expired. Left at 0 ms, it expires
        /// on its first update.
        /// </summary>
        private readonly Timer _startTimer = new Timer();
        private readonly Timer _expireTimer = new Timer();

        public StopwatchTimer(string name)
        {
            Name = name;
            Reset();
        }

        public StopwatchTimer()
        {
            Name = "Unnamed";
            Reset();
        }

        public string Name { get; set; }

        public bool Expired
        {
            get { return _expireTimer.Expired; }
        }

        public bool Started
        {
            get { return _startTimer.Expired; }
        }
        
        /// <summary>
        /// Stops and clears both inner timers; the constructors call this so a new stopwatch
        /// reports neither Started nor Expired.
        /// </summary>
        public void Reset()
        {
            _startTimer.Reset();
            _expireTimer.Reset();
        }

        public void Update(GameTime time)
        {
            // The run starts on the first Update after the delay expires, so Delta stays 0 for
            // that frame; the last two checks keep a finished run from restarting.
            if (_startTimer.Expired && !_expireTimer.Running && !_expireTimer.Expired)
            {
                _expireTimer.Start();
            }
            // Once a non-looping run ends, the handler fires and the stopwatch removes itself from
            // TimerManager.
            if (_expireTimer.Expired)
            {
                if (this.ExpiredEvent != null)
                    this.ExpiredEvent(this);
                TimerManager.Instance.Remove(this);
            }
            if (_expireTimer.Running && this.UpdateEvent!=null)
            {
                this.UpdateEvent(this);
            }
        }


        public float Delta
        {
            // Returns 0 until the run begins, the run timer's 0 to 1 progress while it runs, and 1
            // once it has expired.
            get
            {
                if (_expireTimer.Running)
                    return _expireTimer.Delta;
                if (Started)
                {
                    if (Expired)
                        return 1;
                    return 0;
                }
                return 0;
            }
        }

        /// <summary>
        /// Eased interpolation by Delta; at Delta 0.5 it returns the midpoint, since SmoothStep is
        /// symmetric.
        /// </summary>
        public float FloatSmoothStep(float start, float end)
        {
            return MathHelper.SmoothStep(start, end, Delta);
        }

        public Vector2 Vector2SmoothStep(Vector2 start, Vector2 end)
        {
            return Vector2.SmoothStep(start, end, Delta);
        }

        public Vector3 Vector3SmoothStep(Vector3 start, Vector3 end)
        {
            return Vector3.SmoothStep(start, end, Delta);
        }

        /// <summary>
        /// Linear interpolation by Delta: at 0.25, going from (0,0) to (8,0) gives (2,0).
        /// </summary>
        public Vector2 Vector2Lerp(Vector2 start, Vector2 end)
        {
            return Vector2.Lerp(start, end, Delta);
        }

        public Vector3 Vector3Lerp(Vector3 start, Vector3 end)
        {
            return Vector3.Lerp(start, end, Delta);
        }

        public Vector4 Vector4Lerp(Vector4 start, Vector4 end)
        {
            return Vector4.Lerp(start, end, Delta);
        }

        #region propertywrappers

        public float SecondsUntilExpire
        {
            get
            {
                return _expireTimer.SecondsUntilExpire;
            }
            set
            {
                _expireTimer.SecondsUntilExpire = value;
            }
        }

        public float SecondsUntilStart
        {
            get
            {
                return _startTimer.SecondsUntilExpire;
            }
            set
            {
                _startTimer.SecondsUntilExpire = value;
            }
        }

        public float MillisecondsUntilExpire
        {
            get
            {
                return _expireTimer.MillisecondsUntilExpire;
            }
            set
            {
                _expireTimer.MillisecondsUntilExpire = value;
            }
        }

        public float MillisecondsUntilStart
        {
            get
            {
                return _startTimer.MillisecondsUntilExpire;
            }
            set
            {
                _startTimer.MillisecondsUntilExpire = value;
            }
        }

        /// <summary>
        /// Applies to the run timer. A looping Timer never sets Expired, so a looping stopwatch
        /// never raises ExpiredEvent and never leaves the manager.
        /// </summary>
        public bool Loop
        {
            get
            {
                return _expireTimer.Loop;
            }
            set
            {
                _expireTimer.Loop = value;
            }
        }

        #endregion

        /// <summary>
        /// Restarts from the delay phase; the Contains check keeps a restarted stopwatch from being
        /// registered twice.
        /// </summary>
        public void Start()
        {
            _expireTimer.Reset();
            _startTimer.Start();
            if(!TimerManager.Instance.StopwatchTimerList.Contains(this))
                TimerManager.Instance.Add(this);
        }
    }
}
