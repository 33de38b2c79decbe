using System;
using System.Collections.Generic;
using Common.DR;
using Agilent.SA.InstInterfaces;

namespace Agilent.SA.Measurements
{
    /// <summary>
    /// Class for the SystemRefOsc DD
    /// </summary>
    public class SystemRefOscDepInfo : DataObjDepInfo
    {
       /// <summary>
       /// Initializes the new instance of the <see cref="SystemRefOscDepInfo"/> 
       /// </summary>
       /// <param name="data"> Data Dictionary</param>
        public SystemRefOscDepInfo(IDataDictionary data)
            : base(data["Reference Oscillator"], data, new Type[0], null)
        {

        }
    }
}
