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

        private readonly Timer _timer1 = new Timer();
        private readonly Timer _timer2 = new Timer();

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
            get { return _timer2.Expired; }
        }

        public bool Started
        {
            get { return _timer1.Expired; }
        }
        
        public void Reset()
        {
            _timer1.Reset();
            _timer2.Reset();
        }

        public void Update(GameTime time)
        {
            if (_timer1.Expired && !_timer2.Running && !_timer2.Expired)
            {
                _timer2.Start();
            }
            if (_timer2.Expired)
            {
                if (this.ExpiredEvent != null)
                    this.ExpiredEvent(this);
                TimerManager.Instance.Remove(this);
            }
            if (_timer2.Running && this.UpdateEvent!=null)
            {
                this.UpdateEvent(this);
            }
        }


        public float Delta
        {
            get
            {
                if (_timer2.Running)
                    return _timer2.Delta;
                if (Started)
                {
                    if (Expired)
                        return 1;
                    return 0;
                }
                return 0;
            }
        }

        public float FloatSmoothStep(float start, float end)
        {
            float delt = Delta;
            return MathHelper.SmoothStep(start, end, delt);
        }

        public Vector2 Vector2SmoothStep(Vector2 start, Vector2 end)
        {
            float delt = Delta;
            return Vector2.SmoothStep(start, end, delt);
        }

        public Vector3 Vector3SmoothStep(Vector3 start, Vector3 end)
        {
            float delt = Delta;
            return Vector3.SmoothStep(start, end, delt);
        }

        public Vector2 Vector2Lerp(Vector2 start, Vector2 end)
        {
            float delt = Delta;
            return Vector2.Lerp(start, end, delt);
        }

        public Vector3 Vector3Lerp(Vector3 start, Vector3 end)
        {
            float delt = Delta;
            return Vector3.Lerp(start, end, delt);
        }

        public Vector4 Vector4Lerp(Vector4 start, Vector4 end)
        {
            float delt = Delta;
            return Vector4.Lerp(start, end, delt);
        }

        #region propertywrappers

        public float SecondsUntilExpire
        {
            get
            {
                return _timer2.SecondsUntilExpire;
            }
            set
            {
                _timer2.SecondsUntilExpire = value;
            }
        }

        public float SecondsUntilStart
        {
            get
            {
                return _timer1.SecondsUntilExpire;
            }
            set
            {
                _timer1.SecondsUntilExpire = value;
            }
        }

        public float MillisecondsUntilExpire
        {
            get
            {
                return _timer2.MillisecondsUntilExpire;
            }
            set
            {
                _timer2.MillisecondsUntilExpire = value;
            }
        }

        public float MillisecondsUntilStart
        {
            get
            {
                return _timer1.MillisecondsUntilExpire;
            }
            set
            {
                _timer1.MillisecondsUntilExpire = value;
            }
        }

        public bool Loop
        {
            get
            {
                return _timer2.Loop;
            }
            set
            {
                _timer2.Loop = value;
            }
        }

        #endregion

        public void Start()
        {
            _timer2.Reset();
            _timer1.Start();
            if(!TimerManager.Instance.StopwatchTimerList.Contains(this))
                TimerManager.Instance.Add(this);
        }
    }
}
