/*
 * Tests the single TimerManager. Timers started with Start are moved on by
 * TimerManager.Instance.Update or by a TimerManagerComponent, report their progress as Delta from
 * 0 to 1, and raise ExpiredEvent at the end. The tests cover looping, pausing, stopping,
 * destroying and restarting timers, including from inside their own handlers and from another
 * thread. The constructor calls Destroy so that each test starts without timers left over from the
 * previous one. Frame sets only the elapsed time and leaves the total at zero.
 */
using System;
using System.Threading;
using Microsoft.Xna.Framework;
using Xunit;

namespace TowerVersus.Tests
{
    // TimerManager is one instance for the whole program: tests that start timers belong here.
    [Collection("TimerManager")]
    public class TimerTests
    {
        public TimerTests()
        {
            TimerManager.Instance.Destroy();
        }

        static GameTime Frame(double milliseconds)
        {
            return new GameTime(TimeSpan.Zero, TimeSpan.FromMilliseconds(milliseconds));
        }

        static void Tick(double milliseconds)
        {
            TimerManager.Instance.Update(Frame(milliseconds));
        }

        [Fact]
        public void StartedTimerRunsThroughItsPeriodAndExpiresOnce()
        {
            // A null game is passed here, because the test only calls the component's Update.
            TimerManagerComponent tmc = new TimerManagerComponent(null);
            Timer t = new Timer { Loop = false, MillisecondsUntilExpire = 100 };
            int updates = 0, expiries = 0;
            float seen = -1;
            t.UpdateEvent += x => { updates++; seen = x.Delta; };
            t.ExpiredEvent += x => expiries++;

            // Before Start, neither the timer's own Update nor the manager's raises any event.
            t.Update(Frame(50));
            tmc.Update(Frame(50));
            Assert.Equal(0, updates + expiries);

            t.Start();
            // 25 ms of a 100 ms period gives a Delta of 0.25.
            tmc.Update(Frame(25));
            Assert.Equal(0.25f, seen);
            t.Update(Frame(50));    // the menus push a timer ahead by hand
            Assert.Equal(0.75f, seen);
            // 40 ms more takes the timer to 115 ms, past its period. It expires once, that frame
            // raises no update event, Delta stops at 1, and TimeExpired reads the 100 ms period as
            // 0.1 s.
            tmc.Update(Frame(40));
            Assert.Equal(1, expiries);
            Assert.Equal(2, updates);
            Assert.True(t.Expired);
            Assert.False(t.Running);
            Assert.Equal(1f, t.Delta);
            Assert.Equal(0.1f, t.TimeExpired, 4);

            // Once expired, a timer that doesn't loop raises nothing more, however long the frames
            // run.
            tmc.Update(Frame(500));
            Assert.Equal(1, expiries);

            // Start resets Delta to 0, and one full 100 ms frame expires the timer a second time.
            t.Start();
            Assert.Equal(0f, t.Delta);
            tmc.Update(Frame(100));
            Assert.Equal(2, expiries);
        }

        [Fact]
        public void LoopingTimerFiresEveryPeriodUntilStopped()
        {
            Timer t = new Timer { Loop = true, MillisecondsUntilExpire = 100 };
            int fired = 0;
            t.ExpiredEvent += x => fired++;
            t.Start();

            // 60 + 60 = 120 ms gives one expiry, and the 20 ms beyond the period carries into the
            // next period as a Delta of 0.2.
            Tick(60);
            Tick(60);
            Assert.Equal(1, fired);
            Assert.Equal(0.2f, t.Delta, 4);
            // 20 + 250 = 270 ms in a single frame passes 100 and 200, so it fires twice and leaves
            // 70 ms, a Delta of 0.7.
            Tick(250);
            Assert.Equal(3, fired);
            Assert.Equal(0.7f, t.Delta, 4);
            Assert.True(t.Running);
            Assert.False(t.Expired);

            // After Stop, even 500 ms of frames fire nothing more.
            t.Stop();
            Tick(500);
            Assert.Equal(3, fired);
        }

        [Fact]
        public void PauseHoldsTheRunningTimersWhileLaterOnesRun()
        {
            Timer match = new Timer { MillisecondsUntilExpire = 100 };
            Timer stopped = new Timer { MillisecondsUntilExpire = 100 };
            match.Start();
            stopped.Start();
            // Both timers are at 50 of 100 ms when the pause begins.
            Tick(50);

            // Timers started after Pause still run to expiry, while timers already running stay at
            // Delta 0.5.
            TimerManager.Instance.Pause();
            Timer fade = new Timer { MillisecondsUntilExpire = 100 };
            fade.Start();
            Tick(100);
            Assert.True(fade.Expired);
            Assert.True(match.Running);
            Assert.Equal(0.5f, match.Delta);

            // A timer stopped during the pause isn't brought back by UnPause. The held timer needs
            // only its remaining 50 ms.
            stopped.Stop();
            TimerManager.Instance.UnPause();
            Tick(50);
            Assert.True(match.Expired);
            Assert.False(stopped.Expired);
        }

        [Fact]
        public void DestroyStopsEveryTimerEvenFromAHandlerAndRestartBeginsAgain()
        {
            Timer paused = new Timer { MillisecondsUntilExpire = 100 };
            paused.Start();
            TimerManager.Instance.Pause();
            Timer leaving = new Timer { MillisecondsUntilExpire = 100 };
            // Destroy is called from inside an expiry handler, while the manager is in the middle
            // of its update.
            leaving.ExpiredEvent += x => TimerManager.Instance.Destroy();
            Timer later = new Timer { MillisecondsUntilExpire = 100 };
            int laterFired = 0;
            later.ExpiredEvent += x => laterFired++;
            StopwatchTimer watch = new StopwatchTimer();
            leaving.Start();
            later.Start();
            watch.Start();

            // The later timer was started after the one that calls Destroy, so it never fires and
            // is stopped. The stopwatch list is emptied as well.
            Tick(100);
            Assert.Equal(0, laterFired);
            Assert.False(later.Running);
            Assert.Empty(TimerManager.Instance.StopwatchTimerList);
            // The timer held by the pause was dropped too, so unpausing doesn't resume it.
            TimerManager.Instance.UnPause();
            Tick(100);
            Assert.False(paused.Running || paused.Expired);

            // Restart puts a timer back and runs it again from a Delta of 0.
            TimerManager.Instance.Restart(leaving);
            Assert.True(leaving.Running);
            Assert.Equal(0f, leaving.Delta);
        }

        [Fact]
        public void HandlersMayStopStartAndRestartTimersDuringTheUpdate()
        {
            Timer a = new Timer { MillisecondsUntilExpire = 100 };
            Timer b = new Timer { MillisecondsUntilExpire = 100 };
            Timer c = new Timer { MillisecondsUntilExpire = 100 };
            int aFired = 0, bFired = 0, cFired = 0;
            b.ExpiredEvent += x => bFired++;
            c.ExpiredEvent += x => cFired++;
            // On its first expiry, a stops b, starts c and restarts itself, all while the manager
            // is going through its timers.
            a.ExpiredEvent += x =>
            {
                aFired++;
                if (aFired == 1)
                {
                    b.Stop();
                    c.Start();
                    a.Start();
                }
            };
            a.Start();
            b.Start();

            // b would have expired in this same frame but doesn't. c starts from 0 rather than
            // taking this frame's time.
            Tick(100);
            Assert.Equal(1, aFired);
            Assert.Equal(0, bFired);
            Assert.True(a.Running);
            Assert.True(c.Running);
            Assert.Equal(0f, c.Delta);

            // In the first of these frames a expires a second time and doesn't restart, and c
            // expires once. b stays silent throughout.
            Tick(100);
            Tick(100);
            Assert.Equal(2, aFired);
            Assert.Equal(0, bFired);
            Assert.Equal(1, cFired);
        }

        [Fact]
        public void TimersStartedFromAnotherThreadAllRunWhileTheManagerUpdates()
        {
            // Timers are started on a second thread while this thread keeps updating the manager 1
            // ms at a time, so starts and updates overlap. Each 1 ms timer must expire exactly
            // once.
            const int count = 20000;
            int fired = 0;
            Thread starter = new Thread(() =>
            {
                for (int i = 0; i < count; i++)
                {
                    Timer t = new Timer { MillisecondsUntilExpire = 1 };
                    t.ExpiredEvent += x => Interlocked.Increment(ref fired);
                    t.Start();
                }
            });
            starter.Start();
            while (starter.IsAlive)
                Tick(1);
            // One more tick after the thread ends covers the timers it started after the loop's
            // last tick.
            Tick(1);
            Assert.Equal(count, fired);
        }

        [Fact]
        public void StopwatchWaitsItsDelayThenRunsAndLeavesTheManager()
        {
            StopwatchTimer s = new StopwatchTimer("fade");
            s.MillisecondsUntilStart = 100;
            s.MillisecondsUntilExpire = 200;
            int expired = 0;
            s.ExpiredEvent += x => expired++;
            s.Start();
            // A stopwatch goes into the manager's separate StopwatchTimerList when it starts.
            Assert.Contains(s, TimerManager.Instance.StopwatchTimerList);

            // 50 ms is still inside the 100 ms start delay, and the next 60 ms takes it past the
            // delay.
            Tick(50);
            Assert.False(s.Started);
            Tick(60);
            Assert.True(s.Started);
            // Delta is 0.5, which is 100 of 200 ms, so the 10 ms by which the previous frame
            // passed the delay doesn't count towards the run.
            Tick(100);
            Assert.Equal(0.5f, s.Delta);
            // Another 100 ms completes the 200, so the stopwatch expires once and is removed from
            // the list. Later frames raise nothing more.
            Tick(100);
            Assert.Equal(1, expired);
            Assert.Equal(1f, s.Delta);
            Assert.DoesNotContain(s, TimerManager.Instance.StopwatchTimerList);
            Tick(500);
            Assert.Equal(1, expired);
        }
    }
}
