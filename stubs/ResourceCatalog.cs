// Stand-in for the firmware's resource catalogues (namespace Agilent.SA.Application.ResourceCatalog...): the
// message texts the program posts. ApplicationResourceHelper belongs to the program's own namespace
// (Agilent.SA.Application), but it only hands out those messages, so it stands here with the catalogues.
namespace Agilent.SA.Application.ResourceCatalog.files.Common
{
    /// <summary>Messages shared by all applications; each member is its message text.</summary>
    public static partial class CommonResources
    {
        public const string RuntimeConfigLocked = "Locked by the runtime configuration";
        public const string Common_EXT2_TRIG_NOT_AVAILABLE = "External 2 trigger not available";
        public const string Common_TGONLY_SUBFUNCTION = "Not available with the internal tracking generator";
        public const string DevOptionsNotPresent = "Option not present";
        public const string EtherSourceNotFound_MSG = "No source found at the LAN address";
        public const string FORREF_CAL_ERROR_DEP_INFO = "Not available while the correction group is on";
        public const string FeatureNotLicensed = "Feature not licensed";
        public const string HARDWARE_OPTION_MISSING = "Hardware option missing";
        public const string HardwareNotAvail = "Hardware not available";
        public const string MIXER_PATH_AUX_NOT_ALLOWED = "Aux mixer IF path not allowed";
        public const string MaxScpiQueueString = "No compatible source found";
        public const string NOT_ALLOWED_FOR_THIS_MEAS = "Not allowed for this measurement";
        public const string NarrowbandTakenOver = "Narrowband digital bus output has taken over the digital bus";
        public const string RFCorrTypeMismatch = "Correction port not available";
        public const string RefOscNotAvailableSuggestIF2AsRF2 = "Reference not available with this hardware";
        public const string WideBandStreamTakenOver = "Wideband streaming has taken over the digital bus";
    }
}

namespace Agilent.SA.Application.ResourceCatalog
{
    /// <summary>Messages of the system application; each member is its message text.</summary>
    public static partial class SystemAppResources
    {
        public const string RfOutputFDSettingConflictMulAdapterMsg = "RF Output cannot be set to RFIO FD when Multiport Adapter is On";
        public const string RfOutputHDSettingConflictMulAdapterMsg = "RF Output cannot be set to RFIO HD when Multiport Adapter is On";
        public const string RfOutputPortOccupiedByRfInputMsg = "RF Output port is in use by the RF Input";
        public const string RfOutputSettingConflictIncompatibleRfInputFrequencyMsg = "RF Output head frequency range differs from the RF Input's";
        public const string RfOutputSettingConflictRfInputBankMsg = "RF Output bank is in use by the RF Input";
        public const string RfOutputSettingConflictRfInputMsg = "RF Output conflicts with the RF Input port";
    }
}

namespace Agilent.SA.Application
{
    /// <summary>Hands out the text of a catalogue message.</summary>
    public static partial class ApplicationResourceHelper
    {
        public static string GetMessage(string resource)
        {
            return resource;
        }
    }
}
