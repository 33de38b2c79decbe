using System;
using System.Collections.Generic;
using Common.DR;
using Agilent.SA.InstInterfaces;

namespace Agilent.SA.Measurements
{
    /// <summary>
    /// Class for the RF Presel State DD
    /// </summary>
    public class RFPreselStateDepInfo : DataObjDepInfo
    {
       /// <summary>
       /// Initializes the new instance of the <see cref="RFPreselStateDepInfo"/> 
       /// </summary>
       /// <param name="data"> Data Dictionary</param>
        public RFPreselStateDepInfo(IDataDictionary data)
            : base(data["EMIPreselectorState"], data, new Type[0], null)
        {

        }
    }
}
