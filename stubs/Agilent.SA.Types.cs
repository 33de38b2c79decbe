// Stand-in for the instrument's shared type library (Agilent.SA.Types): the enums of instrument settings, the
// per-measurement support tables of enum settings and typed reads of the hardware tables.
namespace Agilent.SA.Types
{
    public enum AutoMan
    {
        Auto,
        Man,
    }

    public enum CoupleType
    {
        [Keysight.Ccl.Api.UI.ScpiName("ALL")]
        All,
        [Keysight.Ccl.Api.UI.ScpiName("NONE")]
        None,
        CoupleOnPowRngTypeOn,
        UsingGlobal,
    }

    /// <summary>The kind of data an exported file holds, written as its first header line.</summary>
    public enum DataFileType
    {
        MeasResult,
        TraceMeas,
    }
}

namespace Agilent.SA.Types
{
    // Input and output settings of the system dictionary. Where the program's files spell one setting
    // in several ways, the spellings share a value.
    public enum AnalogOutMode { Off, ScreenVideo, LogVideo, LinVideo, DemodAudio }

    public enum AuxIFOutMode { OFF, EXT_IF_OUT, IF_2_OUT, IF_16_MSAMPLES, IF_32_MSAMPLES, IF_48_MSAMPLES }

    public enum Detector { Normal, Average, PositivePeak, Sample, NegativePeak }

    public enum RFPreselBandLock { Auto, FilterH1, FilterH2, FilterH3, FilterH4, FilterH5, FilterH6 }

    /// <summary>The amplitude reference (calibrator) input; Auto leaves the calibrator off.</summary>
    public enum RFCalibrator { Auto, High, Wideband, PreOutput }

    public enum SignalInput
    {
        RF,
        RFInput = RF,
        HighRF,
        EXTERNAL_MIXER,
        ExternalMixer = EXTERNAL_MIXER,
        BasebandIQ,
        SignalInputRfPresel3G,
        SignalInputRfCoupled = RF,
        RF1 = RF,
    }

    public enum RFSignalInput { High, Wideband }

    public enum RfInputPort
    {
        RF,
        RF_50_OHM = RF,
        Rf1 = RF,
        Rf2,
        N6851_XO1,
        RFIO1, RFIO2, RFIO3, RFIO4,
        RFHD,
        RFIOHD = RFHD,
        RFFD,
        Bypass,
        Aux1, Aux2, Aux3, Aux4,
        OnePort0, OnePort1, OnePort10, OnePort11, OnePort12,
        TwoPort2, TwoPort3, TwoPort6, TwoPort7, TwoPort8, TwoPort9, TwoPort13, TwoPort14, TwoPort15,
    }

    public enum RfOutputPort
    {
        NA,
        Rf1, Rf2, N6851_XO1,
        GpsOut, GNSS,
        OnePort0, OnePort1, OnePort2, OnePort10, OnePort11, OnePort12,
        TwoPort4, TwoPort5, TwoPort8, TwoPort9, TwoPort13, TwoPort14, TwoPort15,
        RfioHiPower, RfioFullPower, INTIfIO,
    }

    public enum RfHalfDuplexPort { Spectrum, Splatter }

    public enum RfCorrectionPort { RF1, RFIO1, RFIO2, RFIO3, RFIO4, RFHD, RFFD }

    public enum RfCorrectionRFIODevice { None, Input, Output }

    public enum ReferenceOscillator { Internal, External, ExternalWithPrompt, Pulse }

    public enum ReferenceOscAlias { Internal, External, ExternalWithPrompt, Pulse }

    public enum AlignTimebaseMode { Align, User }

    public enum IFPathMode { IF_NORMAL, IF_WIDE }

    public enum SWPreselectionEnum { Normal, Bypass }

    public enum EnumLogLin { Log, Lin }

    public enum AntennaUnit { None, dBuVm, dBuAm, dBpT, dBG }

    // External mixing.
    public enum MixerIFPath { Main, Aux, MixerGPSAFixIFPath }

    public enum ExtMixSelection
    {
        User, Custom, USB, UsbMixer,
        K_Band, Ka_Band, Q_Band, U_Band, V_Band, E_Band, W_Band, F_Band, D_Band, G_Band, Y_Band, J_Band, H_Band,
        _26P5_40_GHz, _40_60_GHz, _50_75_GHz, _60_90_GHz, _75_110_GHz, _90_140_GHz, _140_220_GHz, _220_325_GHz,
        UserBands260,
        SA_Band_0_B, SA_Band_1_B, SA_Band_2_B, SA_Band_3_B, SA_Band_4_B, SA_Band_5_B, SA_Band_6_B,
        SA_Band_7_B, SA_Band_8_B, SA_Band_9_B, SA_Band_10_B, SA_Band_11_B, SA_Band_12_B, SA_Band_13_B,
        USB_10MHz_to_13p5GHz_B, USB_K_Band_B, USB_Ka_Band_B, USB_V_Band_B, USB_J_Band_B, USB_E_Band_B,
        USB_W_Band_B, USB_D_Band_B, USB_Y_Band_B, USB_G_Band_B,
    }

    public enum ExtMixUSBBands { Model10MHzTo13p5GHz, K_Band, Ka_Band, V_Band, J_Band, E_Band, W_Band, D_Band, Y_Band, G_Band }

    public enum HarmonicTableType { PresetLO, ExtLobasedMixBand, LO_Sweeping, RF_Sweeping }

    public enum MixerSetupChange { No_Action, SW_FreqLimitsChanged, RestoreDefaultFreqLimits, RangeChange }

    public enum InputMixer { Mixer, Baseband }

    // EMC: line impedance stabilisation network (LISN) control.
    public enum LISNType { OFF, AUX, ON, CISPR16P1 }

    public enum UserPortLine { P1, P2, P3, P4 }

    public enum LISNPEarthNoOFF { ON, OFF }

    public enum RadioDevice
    {
        DOWNLINK,
        UPLINK,
        RadioDeviceBase = DOWNLINK,
        RadioDeviceMobile = UPLINK,
    }

    // External source control.
    public enum ExternalSourceSweepMode { Step, Ramp }

    public enum ExternalSourceTrigger { Bus, Ext, ExtTrig2 }

    public enum TriggerSource { Immediate, External, ExternalTrig2 }

    public enum TrigOutMode { Off, Pos }

    public enum SourceMode { Off, On, Tracking }

    // Ethernet: the name SourceScpiAddressDepInfo and SourceResolutionRpgDepInfo give the LAN (socket) interface.
    public enum ExternalSourceInterface { Gpib, Lan, Usb, Vxi11, Ethernet = Lan }

    public enum VisaInterfaceType { None, Gpib, Usb, Sock, Vxi11, Ethernet = Sock }

    public enum ExternallSourceState { Unknown, Verified, Multiple }
}

namespace Agilent.SA.Types
{
    using System;
    using System.Collections;
    using System.Collections.Generic;

    /// <summary>
    /// Per-member support of an enum setting in a measurement: whether a member conflicts with the
    /// measurement and whether that conflict is to be reported. A member never entered is supported.
    /// </summary>
    public class MeasEnumSupportTable<T>
    {
        private readonly Dictionary<T, MeasEnumSupport> _entries = new Dictionary<T, MeasEnumSupport>();

        public MeasEnumSupport this[T member]
        {
            get
            {
                MeasEnumSupport entry;
                if (!_entries.TryGetValue(member, out entry))
                {
                    entry = new MeasEnumSupport();
                    _entries[member] = entry;
                }
                return entry;
            }
        }
    }

    public class MeasEnumSupport
    {
        public bool ConflictExists { get; set; }
        public bool RequiresWarning { get; set; }
    }

    /// <summary>Typed reads of the hardware tables.</summary>
    public static class ExtensionMethods
    {
        /// <summary>The entry under key as T; default(T) when the table has no such entry.</summary>
        public static T SafeGet<T>(this Hashtable table, string key)
        {
            object value = table == null ? null : table[key];
            return value is T ? (T)value : default(T);
        }
    }
}

namespace Agilent.SA.Types
{
    public enum Slope
    {
        Positive,
        Negative,
    }

    public enum InputCoupling
    {
        AC,
        DC,
    }

    public enum ExtRefLockBwType
    {
        Narrow,
        Wide,
    }

    public enum ServiceLoModeType
    {
        Normal,
        Service,
    }

    public enum MultiportAdapterInputPort
    {
        RFIO1,
        RFIO2,
        RFIO3,
        RFIO4,
    }

    public enum MPAdapterRfCorrectionPort
    {
        RFIO1,
        RFIO2,
        RFIO3,
        RFIO4,
    }

    public enum BbiqSignalInput
    {
        IQ,
        IOnly,
        QOnly,
        IndependentIQ,
    }

    public enum BbiqInputImpedance
    {
        Ohm50,
        Ohm1M,
    }

    public enum BbiqInputConfig
    {
        SingleEnded,
        Differential,
    }

    /// <summary>What the power range optimize command adjusts.</summary>
    public enum PowRfRangeOptCommandType
    {
        Nothing,
        [Keysight.Ccl.Api.UI.ScpiName("IMMediate")]
        Atten,
    }

    /// <summary>The form of list data in SCPI replies.</summary>
    public enum DataFormatType
    {
        Full,
        Ascii,
        Int32,
        Real32,
        Real64,
        Real64STupleWithOutCountIndex,
    }

    public enum ByteOrderType
    {
        [Keysight.Ccl.Api.UI.ScpiName("NORMal")]
        Normal,
        [Keysight.Ccl.Api.UI.ScpiName("SWAPped")]
        LittleEndian,
    }
}

namespace Agilent.SA.Types
{
    public enum WindowState
    {
        EntireScreen,
        Normal,
        Maximized,
        ZOOM = Maximized,
        TILE = Normal,
    }

    public enum AdjustAttenType
    {
        [Keysight.Ccl.Api.UI.ScpiName("AUTO")]
        Auto,
        [Keysight.Ccl.Api.UI.ScpiName("MECHanical")]
        Mechanical,
        [Keysight.Ccl.Api.UI.ScpiName("ELECtrical")]
        Electrical,
    }

    /// <summary>Whether a softkey is shown.</summary>
    public enum KeyState
    {
        Hidden,
        Visible,
    }

    /// <summary>The radio standards a measurement can be preset to; the SCPI name names the standard's preset file.</summary>
    public enum RadioStandard
    {
        [Keysight.Ccl.Api.UI.ScpiName("NONE")]
        None,
        [Keysight.Ccl.Api.UI.ScpiName("GSM")]
        GSM,
        [Keysight.Ccl.Api.UI.ScpiName("BLUEtooth")]
        BT,
        [Keysight.Ccl.Api.UI.ScpiName("TETRa")]
        TETRA,
    }
}
