// Stand-in for the instrument's Windows API wrappers (Agilent.SA.WindowsAPI): the process priority the
// application asks for is kept, and this machine's process priority is left as it is.
namespace Agilent.SA.WindowsAPI
{
    public static class ProcessControl
    {
        public enum ProcessPriority
        {
            Idle = 64,
            BelowNormal = 16384,
            Normal = 32,
            AboveNormal = 32768,
            High = 128,
        }

        /// <summary>The priority last asked for.</summary>
        public static int Priority { get; private set; }

        public static void SetProcessPriority(int priority)
        {
            Priority = priority;
        }

        public static void SetProcessPriority(ProcessPriority priority)
        {
            Priority = (int)priority;
        }
    }
}
