// Stand-ins for the instrument host's services that the start registers with InstrumentServiceProvider:
// the message service (error queue, advisories, status bits) and the system data service.
using System;
using System.Collections.Generic;

using Keysight.Ccl.Api;

namespace Agilent.SA.InstInterfaces
{
    /// <summary>Posts errors and messages; keeps the state of every status bit it is told to set or clear.</summary>
    public interface IMessageService
    {
        void PostErrorMsg(ScpiStatusNumber number, string message);
        void PostWarningMsg(ScpiStatusNumber number, string message);
        void PostAdvisoryMsg(string message);
        void ClearMsgLine();
    }

    public class MessageService : IMessageService
    {
        private readonly List<string> _advisories = new List<string>();

        /// <summary>Raised with the SCPI error number and text of each posted error or warning.</summary>
        public event Action<int, string> ErrorPosted;

        /// <summary>The advisory messages posted, oldest first.</summary>
        public IList<string> Advisories
        {
            get { return _advisories; }
        }

        /// <summary>The message line; empty once cleared.</summary>
        public string MessageLine { get; private set; }

        public void PostErrorMsg(ScpiStatusNumber number, string message)
        {
            MessageLine = message;
            if (ErrorPosted != null)
            {
                ErrorPosted((int)number, message);
            }
        }

        public void PostWarningMsg(ScpiStatusNumber number, string message)
        {
            PostErrorMsg(number, message);
        }

        public void PostAdvisoryMsg(string message)
        {
            MessageLine = message;
            lock (_advisories)
            {
                _advisories.Add(message);
            }
        }

        public void ClearMsgLine()
        {
            MessageLine = string.Empty;
        }
    }

    public class SystemDataService : ISystemDataService
    {
        public SystemDataService(IDataDictionary dictionary)
        {
            DataDictionary = dictionary;
        }

        public IDataDictionary DataDictionary { get; private set; }

        public object this[string key]
        {
            get { return DataDictionary[key]; }
        }
    }
}
