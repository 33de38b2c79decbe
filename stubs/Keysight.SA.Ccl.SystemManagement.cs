// Stand-in for the instrument's power management (Keysight.SA.Ccl.SystemManagement): a reboot or shutdown
// request is recorded and never carried out on this machine.
using System.Collections.Generic;

namespace Keysight.SA.Ccl.SystemManagement
{
    public static class PowerManagement
    {
        public enum ShutdownForceFlag
        {
            ShutdownNormal,
            ShutdownForced,
        }

        private static readonly List<string> _requests = new List<string>();

        /// <summary>The requests received, e.g. "Reboot ShutdownForced".</summary>
        public static IList<string> Requests
        {
            get { return _requests; }
        }

        public static void RebootSystem(ShutdownForceFlag flag)
        {
            lock (_requests)
            {
                _requests.Add("Reboot " + flag);
            }
        }

        public static void ShutdownSystem(ShutdownForceFlag flag)
        {
            lock (_requests)
            {
                _requests.Add("Shutdown " + flag);
            }
        }
    }
}
