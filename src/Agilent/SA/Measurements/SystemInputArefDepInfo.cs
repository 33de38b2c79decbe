using System;
using System.Collections.Generic;

using Common.DR;
using Agilent.SA.InstInterfaces;
using Keysight.SA.Data;
using Agilent.SA.Types;

namespace Agilent.SA.Measurements
{
    /// <summary>
    /// Syncing Input Aref and input port parameters
    /// </summary>
    public class SystemInputArefDepInfo : DataObjDepInfo
    {
        private IEnumParameter<RFCalibrator> _inputAref;
        private IEnumParameter<SignalInput> _inputPort;

        /// <summary>
        /// Initializes the new instance of the <see cref="SystemInputArefDepInfo"/> 
        /// </summary>
        /// <param name="info">Data Dictionary</param>
        public SystemInputArefDepInfo(IDataDictionary info)
            : base(info["Input Aref"], info, new Type[] { typeof(SystemInputPortDepInfo) }, null)
        {
            _inputAref = (IEnumParameter<RFCalibrator>)this.ExternalObject;
            _inputPort = info.SafeGet<IEnumParameter<SignalInput>>("Input Port");
        }  

        /// <summary>
        /// FirstChange
        /// </summary>
        public override void FirstChange()
        {
            // Any non-Auto reference forces the input port to HighRF, and Auto leaves the port as
            // it is. SystemInputPortDepInfo applies the reverse rule, so the two settings stay
            // consistent.
            if (_inputAref.Value != RFCalibrator.Auto)
            {
                _inputPort.Value = SignalInput.HighRF;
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
