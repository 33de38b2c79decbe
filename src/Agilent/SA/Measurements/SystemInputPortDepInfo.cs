using System;
using System.Collections.Generic;
using Common.DR;
using Agilent.SA.InstInterfaces;
using Keysight.SA.Data;
using Agilent.SA.Types;

namespace Agilent.SA.Measurements
{
    /// <summary>
    /// Class for the System Input Port DD
    /// </summary>
    public class SystemInputPortDepInfo : DataObjDepInfo
    {
        private IEnumParameter<RFCalibrator> _ampRef;
        private IEnumParameter<SignalInput> _inputPort;

        /// <summary>
        /// Initializes the new instance of the <see cref="SystemInputPortDepInfo"/> 
        /// </summary>
        /// <param name="data">Data Dictionary</param>
        public SystemInputPortDepInfo(IDataDictionary data)
            : base(data["Input Port"], data, new Type[0], null)
        {
            _ampRef = data.SafeGet<IEnumParameter<RFCalibrator>>("Input Aref");
            // This lookup uses 'as', so an entry of another type gives null and FirstChange then
            // throws.
            _inputPort = this.ExternalObject as IEnumParameter<SignalInput>;
        }

        /// <summary>
        /// First Change
        /// </summary>
        public override void FirstChange()
        {
            // Leaving HighRF forces Input Aref to Auto. Because SystemInputArefDepInfo changes the
            // port only for non-Auto values, this write does not push the port back.
            if (_inputPort.Value != SignalInput.HighRF)
            {
                _ampRef.Value = RFCalibrator.Auto;
            }
        }

        /// <summary>
        /// Adjust
        /// </summary>
        public override void Adjust()
        {

        }
    }
}
