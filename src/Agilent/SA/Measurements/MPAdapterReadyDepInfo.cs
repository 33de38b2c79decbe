/*
 * Same shape as the connected node, for the "Multiport Adapter Ready" boolean; the used node names
 * this as a superior.
 */
using Agilent.SA.InstInterfaces;
using Agilent.SA.Utils;
using Common.DR;
using Keysight.SA.Data;
using Agilent.SA.Types;

namespace Agilent.SA.Measurements
{
    public class MPAdapterReadyDepInfo : DataObjDepInfo
    {
        static string[] _superiors = new string[] { };

        public MPAdapterReadyDepInfo(IDataDictionary dict) :
            base(dict.SafeGet<IBooleanParameter>("Multiport Adapter Ready"), dict, _superiors, "Multiport Adapter Ready")
        {
        }
    }
}
