// Stand-in for the instrument's internal system library (Agilent.SA.SystemInternal): the exception log.
using System;
using System.Diagnostics;

namespace Agilent.SA.SystemInternal
{
    /// <summary>Writes published exceptions to the trace output.</summary>
    public class MessageLogger
    {
        private static readonly MessageLogger _instance = new MessageLogger();

        public static MessageLogger Instance
        {
            get { return _instance; }
        }

        public void PublishException(string context, Exception e)
        {
            Trace.TraceError("{0}: {1}", context, e);
        }
    }
}
