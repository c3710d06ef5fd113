using System;
using System.Linq;
using System.Diagnostics;
using Microsoft.Xna.Framework;

namespace TowerVersus.Profiler
{
    /// <summary>
    /// Rolling window of the last sampleCount readings. TotalTime and StartTime always equal the
    /// sums of the two arrays.
    /// </summary>
    public class Watcher
    {
        //to set the amount samples per second to estimate
        public static int sampleCount = 100;

        //indicates where in the array the current reading will be saved
        public int CurIndex { get; private set; }
        //array x sampleCount to store most recent time cycles
        public float[] WatchTimes { get; private set; }
        //array x sampleCount to store most recent start times
        public float[] WatchStarts { get; private set; }
        //total amount of time spend in Times
        public float TotalTime { get; private set; }
        //tracks how many are in WatchTimes until end of array
        public int TotalCount { get; private set; }
        //get the average time spend based on most recent (sampleCount) samples
        public float Average { get { return TotalTime / TotalCount; } }
        //total amount of time spend in Starts
        public float StartTime { get; private set; }
        //get the average start time spend based on most recent (sampleCount) samples
        public float StartAverage { get { return StartTime / TotalCount; } }

        //working time of the cur update cycle
        public float CurTime { get; private set; }
        //start time of the cur update cycle
        public float CurStart { get; private set; }

        //Color you'd like to be used for this watchers drawings, if drawn
        public Color DrawColor; 

        //base long from stopwatch to track for elapsed time
        protected long start;

        //initializers
        public Watcher(Color drawCol)
        {
            CurIndex = 0;
            CurStart = -1;
            CurTime = 0;
            WatchTimes = new float[sampleCount];
            WatchStarts = new float[sampleCount];
            TotalTime = 0;
            // Before any Add, Average is 0/1 = 0.
            TotalCount = 1; //avoid div by 0
            DrawColor = drawCol;
        }

        //add manual values for times and start times
        //uses millisec for times since most cpu times support ms accuracy
        public void Add(float millisec, float start)
        {
            // Subtract the slot being overwritten first. Example: with samples of 2 and 4 ms,
            // TotalTime is 6, TotalCount is 2 and Average is 3.
            TotalTime -= WatchTimes[CurIndex];
            StartTime -= WatchStarts[CurIndex];
            WatchTimes[CurIndex] = millisec;
            WatchStarts[CurIndex] = start;
            TotalTime += millisec;
            StartTime += start;
            // Grows up to sampleCount and then stays there once the index wraps.
            TotalCount = Math.Max(CurIndex + 1, TotalCount);
            CurIndex++;
            // The arrays are sized from sampleCount at construction, so sampleCount must not
            // change after a Watcher exists.
            if (CurIndex >= sampleCount)
            {
                CurIndex = 0;
            }
        }

        //begin a watch cycle on a stopwatch instance, only until the next reset is called
        public void Start(Stopwatch s)
        {
            start = s.ElapsedMilliseconds;
        }
        //stops the watch on the given stopwatch instance and saves the time (ms)
        public void StopRecordReset(Stopwatch s)
        {
            // Several Start/StopRecordReset pairs in one cycle add up. CurStart keeps only the
            // first start, with -1 meaning none yet.
            CurTime += s.ElapsedMilliseconds - start;
            if (CurStart < 0)
                CurStart = start;
        }
        //records time in array and overrides one from sampleCount earlier
        //needs to be called with a full array to ensure accuracy in the company of other threads
        //if updating with multiple StopRecordResets
        public void Record()
        {
            // Pushes the summed cycle, then resets both values for the next one.
            Add(CurTime, CurStart);
            CurStart = -1;
            CurTime = 0;
        }
    }
}
