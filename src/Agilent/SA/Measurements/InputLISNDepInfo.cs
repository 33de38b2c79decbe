/*
 * Three dependency nodes, each wrapping one dictionary parameter (user port line, protective
 * earth, high-pass filter mode) and passing the dictionary to the base, with no logic of their
 * own.
 */
using Agilent.SA.InstInterfaces;
using Common.DR;
using Keysight.SA.Data;

namespace Agilent.SA.Measurements
{
    public class LISNUserPortLineDepInfo : DataObjDepInfo
    {
        public LISNUserPortLineDepInfo(IDataDictionary data) :
            base(data.SafeGet<IEnumParameter>("UserPortLine"), data) { }
    }

    public class LISNPEDepInfo : DataObjDepInfo
    {
        public LISNPEDepInfo(IDataDictionary data) :
            base(data.SafeGet<IEnumParameter>("LISNPEarth"), data) { }
    }

    public class LISNHighPassDepInfo : DataObjDepInfo
    {
        public LISNHighPassDepInfo(IDataDictionary data) :
            base(data.SafeGet<IBooleanParameter>("HighPassFilterMode"), data) { }
    }
}
