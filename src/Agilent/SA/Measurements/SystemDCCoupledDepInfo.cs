using System;
using Common.DR;
using Agilent.SA.InstInterfaces;

namespace Agilent.SA.Measurements
{
    /// <summary>
    /// A Dependency Class For DCCoupled Option
    /// </summary>
    public class SystemDCCoupledDepInfo : DataObjDepInfo
    {
        /// <summary>
        ///  Initializes a new instance of the <see cref="SystemDCCoupledDepInfo" /> class.
        /// </summary>
        /// <param name="data">
        ///  The data.
        /// </param>
        public SystemDCCoupledDepInfo(IDataDictionary data)
            : base(data["Input Coupling"], data, new Type[0], null)
        {

        }
    }
}
