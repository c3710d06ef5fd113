using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System.Diagnostics;


/*
 * 
 * Not sure if helpful.  It's a track-able android-ready profiler.  It computes the
 * time between start and stop of each call, and averages it.  THen it offers
 * infomation for display.  Useful for tracking garbage in the game, and identifying
 * what methods are stinky and slow.
 * 
 * * 
*/
namespace TowerVersus.Profiler
{
    public class WatcherManager
    {
        protected Stopwatch s;

        /// <summary>
        /// Arrays are sized from this at construction; raising it later makes the loops run past
        /// their ends.
        /// </summary>
        public static int capacity = 100;

        //default representative of work day, will update over time
        public float maxMS = 1f;

        #region properties

        public Watcher[] watchers { get; private set; }
        public ProfileData[] bufferData { get; private set; }
        public ProfileData[] bufferData2 { get; private set; }

        #endregion

        public WatcherManager()
        {
            watchers = new Watcher[capacity];

            bufferData = new ProfileData[capacity];
            bufferData2 = new ProfileData[capacity];

            s = new Stopwatch();
        }

        public void Allocate(int index, Color c)
        {
            // Start or Stop on an unallocated index throws NullReferenceException.
            watchers[index] = new Watcher(c);
        }

        public void Start(int index)
        {
            // Index 0 is the outer watcher: only it starts the shared stopwatch, so other indices
            // read it only while nested inside Start(0) and Stop(0).
            if (index == 0)
            {
                s.Start();
            }
            watchers[index].Start(s);
        }

        public void Stop(int index)
        {
            watchers[index].StopRecordReset(s);
            if (index == 0)
            {
                s.Stop();
                s.Reset();
                // Every allocated watcher records together, once per outer cycle.
                for (int i = 0; i < capacity; i++)
                {
                    if (watchers[i] != null)
                        watchers[i].Record();
                }
            }
        }

        public void CopyToBuffer()
        {
            for (int i = 0; i < capacity; i++)
            {
                if (watchers[i] != null)
                    bufferData[i] = new ProfileData(watchers[i].StartAverage, watchers[i].Average);
            }

            // Decays the scale by thirds, then lifts it to the latest reading: maxMS 12 with
            // length 2 drops to 4 and then holds.
            if (maxMS > 3 * bufferData[0].length)
            {
                //don't want to be affected by first reads, so erase progressively
                maxMS /= 3;
            }
            maxMS = Math.Max(maxMS, bufferData[0].length);
        }

        public void CopyToBuffer2()
        {
            for (int i = 0; i < capacity; i++)
            {
                if (watchers[i] != null)
                    bufferData2[i] = new ProfileData(bufferData[i].start, bufferData[i].length);
            }
        }
    }
}
