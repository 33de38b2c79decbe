using System;
using Common.DR;
using Agilent.SA.InstInterfaces;

namespace Agilent.SA.Measurements
{
    /// <summary>
    /// Class for the RF Presel DDS Frequency DD
    /// </summary>
    public class RFPreselDDSFrequencyDepInfo : DataObjDepInfo
    {
        /// <summary>
        ///  Initializes a new instance of the <see cref="RFPreselDDSFrequencyDepInfo" /> class.
        /// </summary>
        /// <param name="data">
        ///  The data.
        /// </param>
        public RFPreselDDSFrequencyDepInfo(IDataDictionary data)
            : base(data["RF Presel DDS Frequency"], data, new Type[0], null)
        {

        }
    }
}
