using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace TowerVersus
{
    /// <summary>
    /// Holds every started Timer and StopwatchTimer and updates them each frame (through
    /// TimerManagerComponent). Timers are started and stopped from the update, particle and
    /// loader threads as well as from inside expired handlers, so the lists are locked and each
    /// update works on a copy of them.
    /// </summary>
    public class TimerManager
    {
        static readonly TimerManager _instance = new TimerManager();

        public static TimerManager Instance
        {
            get { return _instance; }
        }

        private readonly object _listLock = new object();
        private readonly List<Timer> _timers = new List<Timer>();
        private readonly List<Timer> _pausedTimers = new List<Timer>();

        public List<StopwatchTimer> StopwatchTimerList { get; private set; }

        private TimerManager()
        {
            StopwatchTimerList = new List<StopwatchTimer>();
        }

        public void Add(Timer timer)
        {
            lock (_listLock)
            {
                _pausedTimers.Remove(timer);
                if (!_timers.Contains(timer))
                    _timers.Add(timer);
            }
        }

        public void Remove(Timer timer)
        {
            lock (_listLock)
            {
                _timers.Remove(timer);
                _pausedTimers.Remove(timer);
            }
        }

        public void Add(StopwatchTimer timer)
        {
            lock (_listLock)
            {
                StopwatchTimerList.Add(timer);
            }
        }

        public void Remove(StopwatchTimer timer)
        {
            lock (_listLock)
            {
                StopwatchTimerList.Remove(timer);
            }
        }

        /// <summary>
        /// Holds the timers running now; timers started after this run as usual.
        /// </summary>
        public void Pause()
        {
            lock (_listLock)
            {
                _pausedTimers.AddRange(_timers);
                _timers.Clear();
            }
        }

        public void UnPause()
        {
            lock (_listLock)
            {
                _timers.AddRange(_pausedTimers);
                _pausedTimers.Clear();
            }
        }

        public void Restart(Timer timer)
        {
            timer.Reset();
            timer.Start();
        }

        /// <summary>
        /// Stops and drops every timer, paused or not.
        /// </summary>
        public void Destroy()
        {
            List<Timer> all;
            lock (_listLock)
            {
                all = new List<Timer>(_timers);
                all.AddRange(_pausedTimers);
                StopwatchTimerList.Clear();
            }
            foreach (Timer t in all)
                t.Stop();
        }

        public void Update(GameTime gameTime)
        {
            Timer[] timers;
            StopwatchTimer[] stopwatches;
            lock (_listLock)
            {
                timers = _timers.ToArray();
                stopwatches = StopwatchTimerList.ToArray();
            }
            //a timer stopped by an earlier handler this frame is no longer Running and skips
            foreach (Timer t in timers)
                t.Update(gameTime);
            foreach (StopwatchTimer s in stopwatches)
                s.Update(gameTime);
        }
    }
}
