/*
 * Registers three boolean settings in a data dictionary, each built the same way: key, default, a
 * current value equal to that default, and save/recall type Setting. It is then added under the
 * same key string it carries. The center frequency and EMC standard flags always default to true.
 * The band limit extension flag takes its default from the platform database when that service is
 * available and falls back to false otherwise.
 */
using System.Collections;
using Agilent.SA.InstInterfaces;
using Agilent.SA.PlatformDatabase;
using Common.DR;
using Keysight.SA.Data;
using Agilent.SA.Types;
using Agilent.SA.Serialize;

namespace Agilent.SA.Measurements
{
    public class GlobalStateUtility
    {
        public static void InitGlobalCenterFrequencySupportedState(IDataDictionary data)
        {
            BooleanParameter globalCenterFrequencySupported = new BooleanParameter();
            globalCenterFrequencySupported.Key = "GlobalCenterFrequencySupported";
            globalCenterFrequencySupported.DefaultValue = true;
            // Value starts equal to DefaultValue, so a fresh entry reads as its default before any
            // recall.
            globalCenterFrequencySupported.Value = globalCenterFrequencySupported.DefaultValue;
            globalCenterFrequencySupported.SaveRecallType = SaveRecallType.Setting;

            data.Add("GlobalCenterFrequencySupported", globalCenterFrequencySupported);
        }

        public static void InitGlobalEMCStandardSupportedState(IDataDictionary data)
        {
            BooleanParameter globalEMCStandardSupported = new BooleanParameter();
            globalEMCStandardSupported.Key = "GlobalEMCStandardSupported";
            globalEMCStandardSupported.DefaultValue = true;
            globalEMCStandardSupported.Value = globalEMCStandardSupported.DefaultValue;
            globalEMCStandardSupported.SaveRecallType = SaveRecallType.Setting;

            data.Add("GlobalEMCStandardSupported", globalEMCStandardSupported);
        }

        public static void InitGlobalBandLimitExtensionSupportedState(IDataDictionary data)
        {
            // Stays false when no platform database service is registered, so the parameter
            // default is false in that case.
            bool globalBandLimitExtSupport = false;

            IPlatformDatabase dbServ = InstrumentServiceProvider.GetService<IPlatformDatabase>();
            if (dbServ != null)
            {
                Hashtable setting = dbServ.Items;
                // Reads the flag from the database item table; the result becomes both the default
                // and the initial value below.
                globalBandLimitExtSupport = setting.SafeGet<bool>("GlobalBandLimitExtensionSupported");
            }

            BooleanParameter globalBandLimitExtensionSupported = new BooleanParameter();
            globalBandLimitExtensionSupported.Key = "GlobalBandLimitExtensionSupported";
            globalBandLimitExtensionSupported.DefaultValue = globalBandLimitExtSupport;
            globalBandLimitExtensionSupported.Value = globalBandLimitExtensionSupported.DefaultValue;
            globalBandLimitExtensionSupported.SaveRecallType = SaveRecallType.Setting;

            data.Add("GlobalBandLimitExtensionSupported", globalBandLimitExtensionSupported);
        }

    }
}
