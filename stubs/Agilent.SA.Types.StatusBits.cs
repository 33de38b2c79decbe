// Stand-in for the instrument's SCPI status registers (Agilent.SA.Types): each status bit is one object of its
// register; an alias bit reports through its base bit with a message of its own.
using System;

namespace Agilent.SA.Types
{
    public class StatusBit : IComparable<StatusBit>, IComparable
    {
        private static int _count;
        private readonly int _order;

        public StatusBit(string register, string name, int bitNumber)
        {
            Register = register;
            Name = name;
            BitNumber = bitNumber;
            _order = System.Threading.Interlocked.Increment(ref _count);
            BitSetValue = new BitValue(name + "Set");
        }

        public string Register { get; private set; }
        public string Name { get; private set; }
        public int BitNumber { get; private set; }

        /// <summary>The bit an alias reports through; the bit itself otherwise.</summary>
        public virtual StatusBit BaseStatusBit
        {
            get { return this; }
        }

        public virtual string AliasMsg
        {
            get { return string.Empty; }
        }

        /// <summary>The value that sets this bit; its m_value names the bit with "Set" appended.</summary>
        public BitValue BitSetValue { get; private set; }

        public int CompareTo(StatusBit other)
        {
            return other == null ? 1 : _order.CompareTo(other._order);
        }

        int IComparable.CompareTo(object obj)
        {
            return CompareTo(obj as StatusBit);
        }

        public override string ToString()
        {
            return Register + ":" + Name;
        }

        public class BitValue
        {
            public readonly object m_value;

            public BitValue(object value)
            {
                m_value = value;
            }
        }
    }

    public class StatusBitAlias : StatusBit
    {
        private readonly StatusBit _base;
        private readonly string _aliasMsg;

        public StatusBitAlias(string name, StatusBit baseBit, string aliasMsg)
            : base(baseBit.Register, name, baseBit.BitNumber)
        {
            _base = baseBit;
            _aliasMsg = aliasMsg;
        }

        public override StatusBit BaseStatusBit
        {
            get { return _base; }
        }

        public override string AliasMsg
        {
            get { return _aliasMsg; }
        }
    }

    public static class StatusOperation
    {
        private const string Register = "STATus:OPERation";
        public static readonly StatusBit Measuring = new StatusBit(Register, "Measuring", 4);
    }

    public static class StatusOperationInstrument
    {
        private const string Register = "STATus:OPERation:INSTrument";
        public static readonly StatusBit InstrumentLocked = new StatusBit(Register, "InstrumentLocked", 0);
    }

    public static class StatusQuestionableIntegrityUncal
    {
        private const string Register = "STATus:QUEStionable:INTegrity:UNCalibrated";
        public static readonly StatusBit MeasUncal = new StatusBit(Register, "MeasUncal", 0);
        public static readonly StatusBit TgUncal = new StatusBit(Register, "TgUncal", 4);
        public static readonly StatusBit ACCoupledUnspec = new StatusBit(Register, "ACCoupledUnspec", 5);
    }

    public static class StatusQuestionableIntegritySignal
    {
        private const string Register = "STATus:QUEStionable:INTegrity:SIGNal";
        public static readonly StatusBit SyncError = new StatusBit(Register, "SyncError", 0);
        public static readonly StatusBit DemodError = new StatusBit(Register, "DemodError", 1);
        public static readonly StatusBit SignalTooNoisy = new StatusBit(Register, "SignalTooNoisy", 2);
        public static readonly StatusBit BurstNotFound = new StatusBit(Register, "BurstNotFound", 3);
        public static readonly StatusBit TimingError = new StatusBit(Register, "TimingError", 4);
        public static readonly StatusBit IncorrectCarrier = new StatusBit(Register, "IncorrectCarrier", 5);
        public static readonly StatusBit FreqOutOfRange = new StatusBit(Register, "FreqOutOfRange", 6);
        public static readonly StatusBit SlotError = new StatusBit(Register, "SlotError", 7);
    }

    public static class StatusQuestionableIntegrity
    {
        private const string Register = "STATus:QUEStionable:INTegrity";
        public static readonly StatusBit InputOverload = new StatusBit(Register, "InputOverload", 4);
        public static readonly StatusBit InputOverloadNoScpi = new StatusBit(Register, "InputOverloadNoScpi", 4);
        public static readonly StatusBit ADCOverRange = new StatusBit(Register, "ADCOverRange", 5);
        public static readonly StatusBit ADCOverRangeIQ = new StatusBit(Register, "ADCOverRangeIQ", 5);
        public static readonly StatusBit OverVoltageIQ = new StatusBit(Register, "OverVoltageIQ", 6);
        public static readonly StatusBit UsbPreampOverload = new StatusBit(Register, "UsbPreampOverload", 7);
        public static readonly StatusBit InsufficientData = new StatusBit(Register, "InsufficientData", 8);
        public static readonly StatusBit NoResultAvailable = new StatusBit(Register, "NoResultAvailable", 9);
        public static readonly StatusBit TriggerProblem = new StatusBit(Register, "TriggerProblem", 10);
        public static readonly StatusBit SettingModified = new StatusBit(Register, "SettingModified", 11);
        public static readonly StatusBit MeasurementError = new StatusBit(Register, "MeasurementError", 12);
        public static readonly StatusBit MemoryProblem = new StatusBit(Register, "MemoryProblem", 13);
        public static readonly StatusBit PreselMeasBWConflict = new StatusBit(Register, "PreselMeasBWConflict", 14);
        public static readonly StatusBit RFPreselectorOverRange = new StatusBit(Register, "RFPreselectorOverRange", 14);
        public static readonly StatusBit AnalogOutSettingsConflict = new StatusBit(Register, "AnalogOutSettingsConflict", 11);

        // Reasons for no result: each reports through the No Result Available bit with its own message.
        public static readonly StatusBit MeasInvalidFreqOutOfRange = new StatusBitAlias("MeasInvalidFreqOutOfRange", NoResultAvailable, "Meas invalid: frequency out of range");
        public static readonly StatusBit MeasInvalidIQ = new StatusBitAlias("MeasInvalidIQ", NoResultAvailable, "Meas invalid with I/Q input");
        public static readonly StatusBit MeasInvalidExtMixing = new StatusBitAlias("MeasInvalidExtMixing", NoResultAvailable, "Meas invalid with external mixing");
        public static readonly StatusBit MeasInvalidInputPortNone = new StatusBitAlias("MeasInvalidInputPortNone", NoResultAvailable, "Meas invalid: no input port");
        public static readonly StatusBit MeasInvalidUsbPreamp = new StatusBitAlias("MeasInvalidUsbPreamp", NoResultAvailable, "Meas invalid with USB preamp");
        public static readonly StatusBit MeasInvalid_RF2_Input_75ohm = new StatusBitAlias("MeasInvalid_RF2_Input_75ohm", NoResultAvailable, "Meas invalid with RF2 75 ohm input");
        public static readonly StatusBit MeasInvalid_RF2_Input_MXE = new StatusBitAlias("MeasInvalid_RF2_Input_MXE", NoResultAvailable, "Meas invalid with RF2 input");
        public static readonly StatusBit MeasInvalid_RF2_Input_mmWave = new StatusBitAlias("MeasInvalid_RF2_Input_mmWave", NoResultAvailable, "Meas invalid with mmWave input");
        public static readonly StatusBit MeasInvalid_Ext_IF_Out_On = new StatusBitAlias("MeasInvalid_Ext_IF_Out_On", NoResultAvailable, "Meas invalid with Ext IF Out on");
        public static readonly StatusBit MeasInvalid_IF2_Out_On = new StatusBitAlias("MeasInvalid_IF2_Out_On", NoResultAvailable, "Meas invalid with IF2 Out on");
        public static readonly StatusBit MeasInvalidAudio = new StatusBitAlias("MeasInvalidAudio", NoResultAvailable, "Meas invalid with audio input");
    }
}
