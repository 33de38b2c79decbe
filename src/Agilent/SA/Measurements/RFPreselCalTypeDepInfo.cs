using System;
using System.Collections.Generic;
using Common.DR;
using Agilent.SA.InstInterfaces;
using Keysight.SA.Data;

namespace Agilent.SA.Measurements
{
    /// <summary>
    /// Class for the RFPreselCalType DD
    /// </summary>
    public class RFPreselCalTypeDepInfo : DataObjDepInfo
    {
        private IBooleanParameter _rfPreselState;
        private IEnumParameter _rfPreselCalib;

       /// <summary>
       ///  Initializes a new instance of the <see cref="RFPreselCalTypeDepInfo" /> class.
       /// </summary>
       /// <param name="data"> Data Dictionary</param>
        public RFPreselCalTypeDepInfo(IDataDictionary data)
            : base(data["Rf Presel Calibrator"], data, new Type[] { typeof(RFPreselStateDepInfo) }, null)
        {
            // This is a direct cast, so an entry that is not an IEnumParameter throws
            // InvalidCastException here.
            _rfPreselCalib = (IEnumParameter)this.ExternalObject;
            _rfPreselState = data.SafeGet<IBooleanParameter>("EMIPreselectorState");
        }

        /// <summary>
        /// Adjust
        /// </summary>
        public override void Adjust()
        {
                // The calibrator type is enabled exactly while the preselector state is true.
                // RFPreselStateDepInfo is the declared superior, so that state is settled first.
                if (_rfPreselState.Value == true)
                {
                    _rfPreselCalib.Enabled = true;
                }
                else
                {
                    _rfPreselCalib.Enabled = false;
                }
        }
    }
}
