// Stand-in for the instrument's utility library (Agilent.SA.Utils): assertions and diagnostic trace switches, the
// input/output facts, the licence checks, external mixing, amplitude corrections and the configuration file.
using System;
using System.Diagnostics;

namespace Agilent.SA.Utils
{
    /// <summary>Reports a failed condition on the trace output; never stops the program.</summary>
    public static class AssertUtil
    {
        public static void DebugAssert(string message)
        {
            DebugAssert(message, false, string.Empty);
        }

        public static void DebugAssert(string context, bool condition)
        {
            DebugAssert(context, condition, string.Empty);
        }

        public static void DebugAssert(string context, bool condition, string message)
        {
            if (!condition)
            {
                Trace.TraceWarning("{0}: {1}", context, message);
            }
        }

        public static void DebugAssert(string context, bool condition, string method, string message)
        {
            DebugAssert(context, condition, method + ": " + message);
        }

        public static void DebugAssert(string context, bool condition, string method, string message, Exception e)
        {
            DebugAssert(context, condition, method + ": " + message + (e != null ? " (" + e.Message + ")" : string.Empty));
        }
    }

    /// <summary>A trace switch of the diagnostic settings, with an optional default level.</summary>
    public class DiagTraceSwitch : TraceSwitch
    {
        public DiagTraceSwitch(string displayName, string description)
            : base(displayName, description)
        {
        }

        public DiagTraceSwitch(string displayName, string description, string defaultSwitchValue)
            : base(displayName, description, defaultSwitchValue)
        {
        }
    }

    /// <summary>Input/output utilities of the instrument.</summary>
    public static partial class IoUtils
    {
        private static readonly DateTime CalTimeOrigin = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        /// <summary>The local time of a calibration time kept as seconds since 1970-01-01 UTC.</summary>
        public static DateTime ConvertCalTime(double calTime)
        {
            return CalTimeOrigin.AddSeconds(calTime).ToLocalTime();
        }
    }
}

namespace Agilent.SA.Utils
{
    using System.IO;

    /// <summary>
    /// The instrument's folders for saved state and data, under one root: XSA_DATA_DIR when set, else the user's
    /// application data folder.
    /// </summary>
    public static class SaveRecallHelper
    {
        public const string PonPersistentFile = "PonPersistent.state";

        static SaveRecallHelper()
        {
            string root = Environment.GetEnvironmentVariable("XSA_DATA_DIR");
            DataRoot = string.IsNullOrEmpty(root)
                ? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Agilent", "SignalAnalysis")
                : root;
        }

        public static string DataRoot { get; set; }

        public static string GetStateDefaultDirectory(string scpiName)
        {
            return Directory.CreateDirectory(Path.Combine(DataRoot, scpiName, "state")).FullName;
        }

        public static string GetDataDefaultDirectory(string scpiName)
        {
            return Directory.CreateDirectory(Path.Combine(DataRoot, scpiName, "data")).FullName;
        }
    }
}

namespace Agilent.SA.Utils
{
    /// <summary>
    /// The logged-on account's modes. This instrument is not in factory, service or Agilent mode; only a test's
    /// own call changes that.
    /// </summary>
    public static class AccountUtils
    {
        public static bool IsFactory { get; set; }
        public static bool IsService { get; set; }
        public static bool IsAgilent { get; set; }

        /// <summary>The name of the user logged on to this machine.</summary>
        public static string UserName
        {
            get { return Environment.UserName ?? string.Empty; }
        }
    }
}

namespace Agilent.SA.Utils
{
    using System.Collections;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Reflection;

    using Agilent.SA.InstInterfaces;
    using Agilent.SA.Serialize;
    using Agilent.SA.Types;
    using Keysight.Ccl.Api;
    using Keysight.SA.Data;

    /// <summary>
    /// The instrument's input/output facts: read from the hardware table ("PlatformDatabase") and the settings
    /// of the system dictionary. Options behind a licence are available only when licensed.
    /// </summary>
    public static partial class IoUtils
    {
        /// <summary>The nominal impedance of RF input 2, the 75 ohm input.</summary>
        public const double RF2_Impedance = 75.0;

        internal static IDataDictionary SystemData
        {
            get { return InstrumentServiceProvider.GetService<ISystemDataService>().DataDictionary; }
        }

        private static Hashtable Platform
        {
            get { return SystemData.SafeGet<Hashtable>("PlatformDatabase"); }
        }

        private static bool PlatformHas(string key)
        {
            return Platform.SafeGet<bool>(key);
        }

        public static bool ExtIFOutHwIsAvailable
        {
            get { return PlatformHas("ExtIFOutAvailable"); }
        }

        public static bool ExtIFOutIsAvailable
        {
            get { return ExtIFOutHwIsAvailable && LicenseUtil.IsFeatureLicensed("ExtIfOut"); }
        }

        public static bool IF2OutHwIsAvailable
        {
            get { return PlatformHas("IF2OutAvailable"); }
        }

        public static bool IF2OutIsAvailable
        {
            get { return IF2OutHwIsAvailable && LicenseUtil.IsFeatureLicensed("IF2Out"); }
        }

        /// <summary>True on an instrument whose IF inputs/outputs serve as its RF ports.</summary>
        public static bool IsIfioAsRfio
        {
            get { return PlatformHas("IsIfioAsRfio"); }
        }

        /// <summary>True when the multiport adapter is built into the instrument.</summary>
        public static bool IsEmbeddedMpa
        {
            get { return PlatformHas("IsEmbeddedMpa"); }
        }

        public static bool MPAdapterIsLicensed
        {
            get { return LicenseUtil.IsFeatureLicensed("MPAdapter"); }
        }

        public static RfInputPort RFInputPortValue
        {
            get { return (RfInputPort)SystemData.SafeGet<IEnumParameter>("RF Input Port").Value; }
        }

        /// <summary>True when the RF input uses a head of bank A (heads A1-A3) of the half-duplex RF I/O.</summary>
        public static bool RFHalfDuplexBankAOccupiedByInput
        {
            get
            {
                RfInputPort port = RFInputPortValue;
                return port == RfInputPort.OnePort10 || port == RfInputPort.OnePort11 || port == RfInputPort.OnePort12;
            }
        }

        /// <summary>True when the RF input uses a head of bank B (heads B1-B3) of the half-duplex RF I/O.</summary>
        public static bool RFHalfDuplexBankBOccupiedByInput
        {
            get
            {
                RfInputPort port = RFInputPortValue;
                return port == RfInputPort.TwoPort13 || port == RfInputPort.TwoPort14 || port == RfInputPort.TwoPort15;
            }
        }

        /// <summary>The hardware-table key of the highest frequency of an input port; null for a port without one.</summary>
        public static string ConvertInputPortValueToMaxFreqPdbKey(RfInputPort port)
        {
            string name = PortTableName(port);
            return name == null ? null : name + "MaxFreq";
        }

        public static double GetMaxFreq4RFInputPort(RfInputPort port)
        {
            return Platform.SafeGet<double>(ConvertInputPortValueToMaxFreqPdbKey(port) ?? string.Empty);
        }

        public static double GetMinFreq4RFInputPort(RfInputPort port)
        {
            string name = PortTableName(port);
            return Platform.SafeGet<double>(name == null ? string.Empty : name + "MinFreq");
        }

        // The half-duplex heads serve as inputs and outputs; the table names them as outputs.
        private static string PortTableName(RfInputPort port)
        {
            switch (port)
            {
                case RfInputPort.Rf1: return "RFInput1";
                case RfInputPort.Rf2: return "RFInput2";
                case RfInputPort.N6851_XO1: return "N6851XO1";
                case RfInputPort.OnePort10: return "RFOutputHeadA1";
                case RfInputPort.OnePort11: return "RFOutputHeadA2";
                case RfInputPort.OnePort12: return "RFOutputHeadA3";
                case RfInputPort.TwoPort13: return "RFOutputHeadB1";
                case RfInputPort.TwoPort14: return "RFOutputHeadB2";
                case RfInputPort.TwoPort15: return "RFOutputHeadB3";
                default: return null;
            }
        }

        /// <summary>True when amplitude corrections can be applied at the port: RF input 1 always, the RF I/O ports as RF output ports are.</summary>
        public static bool IsAmpCorrRfPortAvailable(RfCorrectionPort port)
        {
            switch (port)
            {
                case RfCorrectionPort.RF1:
                    return true;
                case RfCorrectionPort.RFIO1:
                case RfCorrectionPort.RFIO2:
                    return LicenseUtil.IsFeatureLicensed("RFIO");
                case RfCorrectionPort.RFIO3:
                case RfCorrectionPort.RFIO4:
                    return LicenseUtil.IsFeatureLicensed("RFIO") && PlatformHas("FourFullDuplexRFIOAvailable");
                case RfCorrectionPort.RFHD:
                    return PlatformHas("HighPowerRFIOAvailable") && PlatformHas("RFIOHDAvailable");
                case RfCorrectionPort.RFFD:
                    return PlatformHas("HighPowerRFIOAvailable") && PlatformHas("RFIOFDAvailable");
                default:
                    return false;
            }
        }
    }

    /// <summary>
    /// The licence checks. No licence is installed on this instrument, and nothing installs one: every
    /// licensed feature answers "not licensed" and no licence restricts a setting.
    /// </summary>
    public static partial class LicenseUtil
    {
        public static bool IsFeatureLicensed(string feature)
        {
            return false;
        }

        /// <summary>True when a licence allows different input and output frequencies.</summary>
        public static bool IsInputOutputDifFreqSupport
        {
            get { return false; }
        }

        /// <summary>True when a licence restricts the radio device to downlink or uplink.</summary>
        public static bool IsRadioDeviceRestricted(out bool downlinkOnly, out bool uplinkOnly)
        {
            downlinkOnly = false;
            uplinkOnly = false;
            return false;
        }
    }

    /// <summary>
    /// External mixing: the state of the mixer from the settings, the mixer setup built for the settings and
    /// loaded into the user interface (both kept in <see cref="Calls"/>), and the mixer error messages.
    /// </summary>
    public static partial class ExtMixUtil
    {
        private static readonly List<string> _calls = new List<string>();

        /// <summary>The mixer-setup requests made, oldest first.</summary>
        public static IList<string> Calls
        {
            get { return _calls; }
        }

        public static bool IsUsbMixer(IDataDictionary dict)
        {
            IBooleanParameter ready = dict.SafeGet<IBooleanParameter>("External Mixer Ready");
            return ready != null && ready.Value;
        }

        public static bool IsMixerPathAux(IDataDictionary dict)
        {
            IEnumParameter path = dict.SafeGet<IEnumParameter>("ExternalMixerIFPath");
            return path != null && MixerIFPath.Aux.Equals(path.Value);
        }

        /// <summary>A band set by a connected USB mixer is not saved with the state.</summary>
        public static SaveRecallType SetSaveRecallType(bool usbMixerReady)
        {
            return usbMixerReady ? SaveRecallType.None : SaveRecallType.State | SaveRecallType.Preset;
        }

        public static void GetNewUIMixerSetup(IDataDictionary dict)
        {
            GetNewUIMixerSetup(dict, false);
        }

        public static void GetNewUIMixerSetup(IDataDictionary dict, bool fromHarmonicTable)
        {
            _calls.Add(fromHarmonicTable ? "GetNewUIMixerSetup(harmonic table)" : "GetNewUIMixerSetup");
        }

        public static void LoadNewMixerSetupIntoUI(IDataDictionary dict)
        {
            _calls.Add("LoadNewMixerSetupIntoUI");
        }

        public static void PostErrorMsg_MixerPresetsNotAvailable(bool post)
        {
            Post(post, ScpiStatusNumber.SettingsConflict, "Mixer presets not available with a USB mixer");
        }

        public static void PostErrorMsg_MixerBiasNotAvailable(bool post)
        {
            Post(post, ScpiStatusNumber.SettingsConflict, "Mixer bias not available with a USB mixer");
        }

        public static void PostErrorMsg_HarmonicSwitchingLimit(bool post, string limit, string harmonic)
        {
            Post(post, ScpiStatusNumber.DataOutOfRange, "Harmonic clipped to " + limit + " switching limit: " + harmonic);
        }

        private static void Post(bool post, ScpiStatusNumber number, string message)
        {
            if (post)
            {
                InstrumentServiceProvider.GetService<IMessageService>().PostErrorMsg(number, message);
            }
        }
    }

    /// <summary>
    /// The amplitude corrections handed to the instrument's physics. A correction is loaded when its table
    /// has points; each load and removal is kept in <see cref="Calls"/>.
    /// </summary>
    public static partial class AmpcorPhysicsUtil
    {
        /// <summary>The number of amplitude corrections besides the multiport-adapter ones.</summary>
        public const int AmpcorDefaultNumber = 16;

        private static readonly List<string> _calls = new List<string>();

        /// <summary>The calls made, oldest first, e.g. "LoadNewAmpcorSetup 2" or "RemoveAmpcorGroupSetup".</summary>
        public static IList<string> Calls
        {
            get { return _calls; }
        }

        public static bool LoadNewAmpcorSetup(IDataDictionary dict, int index)
        {
            return Load("LoadNewAmpcorSetup", dict, "AmpcorX", index);
        }

        public static bool LoadDataOnlyAmpcorSetup(IDataDictionary dict, int index)
        {
            return Load("LoadDataOnlyAmpcorSetup", dict, "AmpcorX", index);
        }

        public static bool LoadDescOnlyAmpcorSetup(IDataDictionary dict, int index)
        {
            return Load("LoadDescOnlyAmpcorSetup", dict, "AmpcorX", index);
        }

        public static bool LoadNewMPAAmpcorSetup(IDataDictionary dict, int index)
        {
            return Load("LoadNewMPAAmpcorSetup", dict, "MPAdapterAmpcorX", index);
        }

        public static bool LoadDataOnlyMPAAmpcorSetup(IDataDictionary dict, int index)
        {
            return Load("LoadDataOnlyMPAAmpcorSetup", dict, "MPAdapterAmpcorX", index);
        }

        public static bool LoadDescOnlyMPAAmpcorSetup(IDataDictionary dict, int index)
        {
            return Load("LoadDescOnlyMPAAmpcorSetup", dict, "MPAdapterAmpcorX", index);
        }

        public static void RemoveAmpcorSetup(int index)
        {
            _calls.Add("RemoveAmpcorSetup " + index);
        }

        /// <summary>The correction group is loaded while it is on.</summary>
        public static bool LoadNewAmpcorGroupSetup(IDataDictionary dict)
        {
            return LoadGroup("LoadNewAmpcorGroupSetup", dict);
        }

        public static bool LoadDataOnlyAmpcorGroupSetup(IDataDictionary dict)
        {
            return LoadGroup("LoadDataOnlyAmpcorGroupSetup", dict);
        }

        public static bool LoadDescOnlyAmpcorGroupSetup(IDataDictionary dict)
        {
            return LoadGroup("LoadDescOnlyAmpcorGroupSetup", dict);
        }

        public static void RemoveAmpcorGroupSetup()
        {
            _calls.Add("RemoveAmpcorGroupSetup");
        }

        private static bool Load(string call, IDataDictionary dict, string tableKey, int index)
        {
            _calls.Add(call + " " + index);
            IListParameterArray tables = dict.SafeGet<IListParameterArray>(tableKey);
            return tables != null && index < tables.Size && tables[index].Value != null && tables[index].Value.Length > 0;
        }

        private static bool LoadGroup(string call, IDataDictionary dict)
        {
            _calls.Add(call);
            IBooleanParameter state = dict.SafeGet<IBooleanParameter>("AmpcorGroupState");
            return state != null && state.Value;
        }
    }

    /// <summary>The amplitude-correction group's "break" message.</summary>
    public static partial class AmpcorGroupUtil
    {
        /// <summary>Closes the message: the group is no longer shown as broken.</summary>
        public static void CloseBreakMessage(IDataDictionary dict, bool reopen, bool fromResolve)
        {
            IBooleanParameter isBreak = dict.SafeGet<IBooleanParameter>("IsAmpcorGroupBreak");
            if (isBreak != null && isBreak.Value)
            {
                isBreak.Value = false;
                InstrumentServiceProvider.GetService<IMessageService>().ClearMsgLine();
            }
        }
    }

    /// <summary>The instrument configuration file's settings.</summary>
    public static partial class XsaConfigUtil
    {
        private static readonly XsaConfig _config = new XsaConfig();

        public static XsaConfig xSAConfig
        {
            get { return _config; }
        }
    }

    public class XsaConfig
    {
        /// <summary>True when the instrument is configured as two slots (MIMO) with slot-based ports.</summary>
        public bool UseSlotBasedPorts { get; set; }
    }

    public static partial class EnumUtils
    {
        /// <summary>The name the user interface shows for an enum member: its Description, else its name.</summary>
        public static string GetGuiName(Enum value)
        {
            FieldInfo field = value.GetType().GetField(value.ToString());
            DescriptionAttribute description = field == null ? null
                : (DescriptionAttribute)Attribute.GetCustomAttribute(field, typeof(DescriptionAttribute));
            return description != null ? description.Description : value.ToString();
        }
    }
}
