using System;
using System.Collections.Generic;
using Common.DR;
using Agilent.SA.InstInterfaces;
using Keysight.SA.Data;
using Agilent.SA.Types;

namespace Agilent.SA.Measurements
{
    /// <summary>
    /// Class which implements the Data Dictionary behavior regarding
    /// the syncs between RF Signal Input, Input Port, Input Aref, Input Route
    /// </summary>
    public class SystemRFSignalInputDepInfo : DataObjDepInfo
    {
        private IEnumParameter<RFSignalInput> _rfSignalInput;
        private IEnumParameter<SignalInput> _inputPort;
        private IEnumParameter<RFCalibrator> _ampRef;

        /// <summary>
        /// Initializes the new instance of the <see cref="SystemRFSignalInputDepInfo"/> 
        /// </summary>
        /// <param name="data">Data Dictionary</param>
        public SystemRFSignalInputDepInfo(IDataDictionary data)
            : base(data["RF Signal Input"], data, new Type[] { typeof(SystemInputPortDepInfo)}, null)
        {
            // This lookup uses 'as', so an entry of another type gives null. The first assignment
            // in Adjust would then throw.
            _rfSignalInput = this.ExternalObject as IEnumParameter<RFSignalInput>;
            _inputPort = data.SafeGet<IEnumParameter<SignalInput>>("Input Port");
            _ampRef = data.SafeGet<IEnumParameter<RFCalibrator>>("Input Aref");
        }

        /// <summary>
        /// FirstChange 
        /// </summary>
        public override void FirstChange()
        {
        }

        /// <summary>
        /// Adjust
        /// </summary>
        public override void Adjust()
        {
            // RF Signal Input follows Input Aref only on the HighRF port. A High reference selects
            // High and Wideband selects Wideband. Any other reference, or any other port, leaves
            // RF Signal Input unchanged.
            if (_inputPort.Value == SignalInput.HighRF)
            {
                    if (_ampRef.Value == RFCalibrator.High)
                    {
                        _rfSignalInput.Value = RFSignalInput.High;
                    }
                    else if(_ampRef.Value == RFCalibrator.Wideband)
                    {
                        _rfSignalInput.Value = RFSignalInput.Wideband;
                    }
            }
        }
    }
}
