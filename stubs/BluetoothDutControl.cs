// Stand-in for the Bluetooth device-under-test control of the E7491A option (direct test mode over a serial
// COM port). This machine has no DUT: the port opens only when the stand-in is told one is attached, and the
// DUT answers only what the stand-in is told it answers.
using System.Collections.Generic;

using Keysight.SA.Data;

namespace Agilent.SA.InstInterfaces
{
    /// <summary>Talks to the Bluetooth DUT in direct test mode.</summary>
    public interface IDutDtmControl
    {
        bool OpenDUT();
        void CloseDUT();
        void DutTxTest();
        void DutRxTest();
        void SendDutCustomCommand();
    }

    /// <summary>
    /// Keeps what it is told (<see cref="Calls"/>) and writes the DUT's answer to each test into
    /// "DtmBtDutResponse": <see cref="DutAnswer"/>, or "No Response" while the port is closed or no DUT answers.
    /// </summary>
    public class DutDtmControl : IDutDtmControl
    {
        public const string NoResponse = "No Response";

        private readonly IDataDictionary _data;
        private readonly List<string> _calls = new List<string>();

        public DutDtmControl(IDataDictionary data)
        {
            _data = data;
        }

        /// <summary>True when a DUT is attached to the serial COM port.</summary>
        public bool DutAttached { get; set; }

        /// <summary>What the attached DUT answers to a test; null when it does not answer.</summary>
        public string DutAnswer { get; set; }

        public bool IsOpen { get; private set; }

        public IList<string> Calls
        {
            get { return _calls; }
        }

        public bool OpenDUT()
        {
            _calls.Add("OpenDUT");
            IsOpen = DutAttached;
            return IsOpen;
        }

        public void CloseDUT()
        {
            _calls.Add("CloseDUT");
            IsOpen = false;
        }

        public void DutTxTest()
        {
            Test("DutTxTest");
        }

        public void DutRxTest()
        {
            Test("DutRxTest");
        }

        /// <summary>Sends the text of "DtmBtDutCustomCommand".</summary>
        public void SendDutCustomCommand()
        {
            IStringParameter command = _data.SafeGet<IStringParameter>("DtmBtDutCustomCommand");
            Test("SendDutCustomCommand " + (command == null ? string.Empty : command.Value));
        }

        private void Test(string call)
        {
            _calls.Add(call);
            IStringParameter response = _data.SafeGet<IStringParameter>("DtmBtDutResponse");
            if (response != null)
            {
                response.Value = IsOpen && DutAnswer != null ? DutAnswer : NoResponse;
            }
        }
    }
}
