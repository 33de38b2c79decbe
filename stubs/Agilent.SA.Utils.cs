// Stand-in for the instrument's utility library (Agilent.SA.Utils): assertions and diagnostic trace switches.
using System;
using System.Diagnostics;

namespace Agilent.SA.Utils
{
    /// <summary>Reports a failed condition on the trace output; never stops the program.</summary>
    public static class AssertUtil
    {
        public static void DebugAssert(string message)
        {
            DebugAssert(message, false, string.Empty);
        }

        public static void DebugAssert(string context, bool condition)
        {
            DebugAssert(context, condition, string.Empty);
        }

        public static void DebugAssert(string context, bool condition, string message)
        {
            if (!condition)
            {
                Trace.TraceWarning("{0}: {1}", context, message);
            }
        }

        public static void DebugAssert(string context, bool condition, string method, string message)
        {
            DebugAssert(context, condition, method + ": " + message);
        }

        public static void DebugAssert(string context, bool condition, string method, string message, Exception e)
        {
            DebugAssert(context, condition, method + ": " + message + (e != null ? " (" + e.Message + ")" : string.Empty));
        }
    }

    /// <summary>A trace switch of the diagnostic settings, with an optional default level.</summary>
    public class DiagTraceSwitch : TraceSwitch
    {
        public DiagTraceSwitch(string displayName, string description)
            : base(displayName, description)
        {
        }

        public DiagTraceSwitch(string displayName, string description, string defaultSwitchValue)
            : base(displayName, description, defaultSwitchValue)
        {
        }
    }

    /// <summary>Input/output utilities of the instrument.</summary>
    public static partial class IoUtils
    {
        private static readonly DateTime CalTimeOrigin = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        /// <summary>The local time of a calibration time kept as seconds since 1970-01-01 UTC.</summary>
        public static DateTime ConvertCalTime(double calTime)
        {
            return CalTimeOrigin.AddSeconds(calTime).ToLocalTime();
        }
    }
}

namespace Agilent.SA.Utils
{
    using System.IO;

    /// <summary>
    /// The instrument's folders for saved state and data, under one root: XSA_DATA_DIR when set, else the user's
    /// application data folder.
    /// </summary>
    public static class SaveRecallHelper
    {
        public const string PonPersistentFile = "PonPersistent.state";

        static SaveRecallHelper()
        {
            string root = Environment.GetEnvironmentVariable("XSA_DATA_DIR");
            DataRoot = string.IsNullOrEmpty(root)
                ? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Agilent", "SignalAnalysis")
                : root;
        }

        public static string DataRoot { get; set; }

        public static string GetStateDefaultDirectory(string scpiName)
        {
            return Directory.CreateDirectory(Path.Combine(DataRoot, scpiName, "state")).FullName;
        }

        public static string GetDataDefaultDirectory(string scpiName)
        {
            return Directory.CreateDirectory(Path.Combine(DataRoot, scpiName, "data")).FullName;
        }
    }
}

namespace Agilent.SA.Utils
{
    /// <summary>
    /// The logged-on account's modes. This instrument is not in factory, service or Agilent mode; only a test's
    /// own call changes that.
    /// </summary>
    public static class AccountUtils
    {
        public static bool IsFactory { get; set; }
        public static bool IsService { get; set; }
        public static bool IsAgilent { get; set; }

        /// <summary>The name of the user logged on to this machine.</summary>
        public static string UserName
        {
            get { return Environment.UserName ?? string.Empty; }
        }
    }
}
