using System;
using System.Collections.Generic;
using Common.DR;
using Agilent.SA.InstInterfaces;
using Keysight.SA.Data;
using Agilent.SA.Types;

namespace Agilent.SA.Measurements
{
    /// <summary>
    /// Class which declares the CalSourState DD
    /// </summary>
    public class SystemCalSourStateDepInfo : DataObjDepInfo
    {
        private IOnOffParameter _ampRefAlias;
        private IEnumParameter<RFCalibrator> _inputAref;


        /// <summary>
        /// Initializes the new instance of the <see cref="SystemCalSourStateDepInfo"/> 
        /// </summary>
        /// <param name="info">Data Dictionary</param>
        public SystemCalSourStateDepInfo(IDataDictionary info)
            : base(info["AmpRefAlias"], info, new Type[] { typeof(SystemInputArefDepInfo), typeof(SystemInputPortDepInfo) }, null)
        {
            _inputAref = info.SafeGet<IEnumParameter<RFCalibrator>>("Input Aref");
            // This is a direct cast, so an entry that is not an IOnOffParameter throws
            // InvalidCastException here.
            _ampRefAlias = (IOnOffParameter)this.ExternalObject;
        }

        /// <summary>
        /// First Change
        /// </summary>
        public override void FirstChange()
        {
            UpdateState();

        }

        /// <summary>
        /// Adjust
        /// </summary>
        public override void Adjust()
        {
            UpdateState();
        }

        /// <summary>
        /// Updtaes the State of CalSour
        /// </summary>
        private void UpdateState()
        {
            // AmpRefAlias is On exactly when Input Aref is Auto, and Off for every other value. It
            // is recomputed in both FirstChange and Adjust, after Input Aref and Input Port have
            // settled.
            if (_inputAref.Value == RFCalibrator.Auto)
            {
                _ampRefAlias.Value = OnOffValue.On;
            }
            else
            {
                _ampRefAlias.Value = OnOffValue.Off;
            }
        }
    }
}
