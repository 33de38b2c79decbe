using System;
using System.Collections.Generic;
using Common.DR;
using Agilent.SA.InstInterfaces;

namespace Agilent.SA.Measurements
{
    /// <summary>
    /// Class for the SystemDepExtRefLoockBW DD
    /// </summary>
    public class SystemDepExtRefLockBWInfo : DataObjDepInfo
    {
       /// <summary>
       /// Initializes the new instance of the <see cref="SystemDepExtRefLockBWInfo"/> 
       /// </summary>
       /// <param name="data"> Data Dictionary</param>
        public SystemDepExtRefLockBWInfo(IDataDictionary data)
            
            : base(data["ExtFreqRefLockBW"], data, new Type[0], null)
        {

        }
    }
}
