/*
 * Dependency node wrapping the "Multiport Adapter Connected" boolean under the same name, with an
 * empty superior list and no adjust logic of its own.
 */
using Agilent.SA.InstInterfaces;
using Agilent.SA.Utils;
using Common.DR;
using Keysight.SA.Data;
using Agilent.SA.Types;

namespace Agilent.SA.Measurements
{
    public class MPAdapterConnectDepInfo : DataObjDepInfo
    {
        static string[] _superiors = new string[] { };

        public MPAdapterConnectDepInfo(IDataDictionary dict) :
            base(dict.SafeGet<IBooleanParameter>("Multiport Adapter Connected"), dict, _superiors, "Multiport Adapter Connected")
        {
        }
    }
}
