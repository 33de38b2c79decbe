using System;
using System.Collections.Generic;
using Common.DR;
using Agilent.SA.InstInterfaces;

namespace Agilent.SA.Measurements
{
    /// <summary>
    ///  Class for the SystemExtRefFreq DD
    /// </summary>
    public class SystemExtRefFreqDepInfo : DataObjDepInfo
    {
        /// <summary>
        /// Initializes the new instance of the <see cref="SystemExtRefFreqDepInfo"/> 
        /// </summary>
        /// <param name="data"> Data Dictionary</param>
        public SystemExtRefFreqDepInfo(IDataDictionary data)
            : base(data["Ext. FreqRef"], data, new Type[0], null)
        {

        }
    }
}
