// Stand-in for the Xbox 360's Thread.SetProcessorAffinity, which pins a thread to one of the
// console's hardware threads. On a PC the operating system schedules threads: nothing to do.
namespace System.Threading
{
    public static class ProcessorAffinityExtensions
    {
        public static void SetProcessorAffinity(this Thread thread, params int[] hardwareThreads)
        {
        }
    }
}
