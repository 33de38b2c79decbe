using System;
using System.Collections.Generic;
using Common.DR;
using Agilent.SA.InstInterfaces;
using Keysight.SA.Data;

namespace Agilent.SA.Measurements
{
    /// <summary>
    /// Class for the RFPreselBandLock DD
    /// </summary>
    public class RFPreselBandLockDepInfo : DataObjDepInfo
    {
        private IBooleanParameter _rfPreselState;
        private IEnumParameter _rfPreselBandLock;

       /// <summary>
       /// Initializes the new instance of the <see cref="RFPreselBandLockDepInfo"/> 
       /// </summary>
       /// <param name="data"> Data Dictionary</param>
        public RFPreselBandLockDepInfo(IDataDictionary data)
            : base(data["RF Presel Band Lock"], data, new Type[] { typeof(RFPreselStateDepInfo) }, null)
        {
            // This is a direct cast, so an entry that is not an IEnumParameter throws
            // InvalidCastException here.
            _rfPreselBandLock = (IEnumParameter)this.ExternalObject;
            _rfPreselState = data.SafeGet<IBooleanParameter>("EMIPreselectorState");
        }

        /// <summary>
        /// Adjust
        /// </summary>
        public override void Adjust()
        {
                // Band Lock is enabled exactly while the preselector state is true.
                // RFPreselStateDepInfo is the declared superior, so that state is settled first.
                if (_rfPreselState.Value == true)
                {
                    _rfPreselBandLock.Enabled = true;
                }
                else
                {
                    _rfPreselBandLock.Enabled = false;
                }
        }
    }
}
