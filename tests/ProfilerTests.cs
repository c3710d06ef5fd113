/*
 * Tests the profiler's WatcherManager and Watcher. Timings taken between Start and Stop calls on
 * numbered watchers are summed for each frame and copied into bufferData, then into bufferData2.
 * The tests also check that averages cover only a bounded window of samples, and that the display
 * scale maxMS shrinks after each copy.
 */
using System.Threading;
using Microsoft.Xna.Framework;
using TowerVersus.Profiler;
using Xunit;

namespace TowerVersus.Tests
{
    public class ProfilerTests
    {
        [Fact]
        public void FrameTimingsAreRecordedAveragedAndBuffered()
        {
            // Watcher 0 spans the whole frame and watcher 1 sits inside it, so the frame's length
            // must be at least the part's.
            WatcherManager manager = new WatcherManager();
            manager.Allocate(0, Color.White);
            manager.Allocate(1, Color.Red);

            manager.Start(0);
            manager.Start(1);
            Thread.Sleep(20);
            manager.Stop(1);
            // Starting watcher 1 a second time in the same frame adds a second span to its total,
            // which is how two 20 ms sleeps reach the 40 ms checked below.
            manager.Start(1);
            Thread.Sleep(20);
            manager.Stop(1);
            manager.Stop(0);
            manager.CopyToBuffer();

            ProfileData frame = manager.bufferData[0];
            ProfileData part = manager.bufferData[1];
            Assert.True(part.length >= 40, "both spans of watcher 1 count in its frame");
            Assert.True(frame.length >= part.length);
            // Watcher 1 starts almost at once after watcher 0, so the test expects its recorded
            // start to fall between 0 and 5.
            Assert.InRange(part.start, 0, 5);
            Assert.Equal(frame.length, manager.maxMS);

            // The second copy must hold the same value for watcher 1 as the first buffer did.
            manager.CopyToBuffer2();
            Assert.Equal(part, manager.bufferData2[1]);
        }

        [Fact]
        public void AverageCoversOnlyTheLatestSamples()
        {
            Watcher watcher = new Watcher(Color.White);
            watcher.Add(10, 2);
            watcher.Add(20, 4);
            Assert.Equal(15, watcher.Average);
            Assert.Equal(3, watcher.StartAverage);

            // Adding sampleCount samples of 30 pushes the earlier 10 and 20 out of the window, so
            // the average comes out at exactly 30.
            for (int i = 0; i < Watcher.sampleCount; i++)
            {
                watcher.Add(30, 0);
            }
            Assert.Equal(30, watcher.Average);
        }

        [Fact]
        public void ScaleShrinksByThirdsTowardsTheFrameLength()
        {
            WatcherManager manager = new WatcherManager();
            manager.Allocate(0, Color.White);
            manager.watchers[0].Add(5, 0);
            // With a 5 ms frame, each CopyToBuffer is expected to cut the scale by a third while
            // it stays above the frame. So 90 goes to 30 and 30 goes to 10, and then it holds at
            // 10, since a further third would drop below 5.
            manager.maxMS = 90;

            manager.CopyToBuffer();
            Assert.Equal(30, manager.maxMS);
            manager.CopyToBuffer();
            Assert.Equal(10, manager.maxMS);
            manager.CopyToBuffer();
            Assert.Equal(10, manager.maxMS);
        }
    }
}
