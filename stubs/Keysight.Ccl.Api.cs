// Stands in for the core of the Keysight CCL library (namespace Keysight.Ccl.Api): the SCPI error
// numbers a handler reports (ScpiStatusNumber) and the exception that carries one (InstrumentException).
using System;

namespace Keysight.Ccl.Api
{
    /// <summary>
    /// SCPI error numbers (SCPI-1999, chapter 21). The program's files use the member names of
    /// several CCL generations, so several names share one number.
    /// </summary>
    public enum ScpiStatusNumber
    {
        CommandError = -100,
        DataTypeError = -104,
        ParameterNotAllowed = -108,
        MissingParameter = -109,
        SCPI_ERROR_MISSING_PARAMETER = -109,
        UndefinedHeader = -113,
        HeaderSuffixOutOfRange = -114,
        InvalidSuffix = -131,
        ExecutionError = -200,
        SCPI_ERROR_EXECUTION_ERROR = -200,
        SCPI_STATUSNUMBER_CANNOT_EXECUTE = -200,
        SettingsConflict = -221,
        SettingConflict = -221,
        SettingsConflict_221 = -221,
        SCPI_ERROR_SETTINGS_CONFLICT = -221,
        IN_THIS_MODE = -221,
        PARAMETER_SPECIFIED_NOT_ACCEPTABLE_BECAUSE_OF_CURRENT_STATE_OF_INSTRUMENT = -221,
        DataOutOfRange = -222,
        IllegalParameterValue = -224,
        SCPI_ERROR_ILLEGAL_PARAMETER_VALUE = -224,
        SCPI_STATUSNUMBER_INVALID_FORMAT = -224,
        PARAMETER_SPECIFIED_IS_NOT_SUPPORTED = -224,
        DATA_QUESTIONABLE = -231,
        HardwareMissing = -241,
        SCPI_STATUSNUMBER_HARDWARE_MISSING = -241,

        // The instrument's own number for this message is not known here; it reports missing hardware.
        ERROR_EXT2_TRIG_NOT_AVAILABLE = -241,
        MassStorageError = -250,
        FileNameNotFound = -256,
        SCPI_ERROR_PROGRAM_RUNTIME_ERROR = -286,
        SystemError = -310,
        CommunicationError = -360,
        SCPI_ERROR_QUERY_ERROR = -400,
    }

    /// <summary>
    /// Thrown by a SCPI handler; the SCPI parser turns it into an error with its number and message.
    /// </summary>
    public class InstrumentException : Exception
    {
        public InstrumentException(ScpiStatusNumber statusNumber, string message)
            : base(message)
        {
            StatusNumber = statusNumber;
        }

        public InstrumentException(ScpiStatusNumber statusNumber, Exception innerException)
            : base(innerException == null ? null : innerException.Message, innerException)
        {
            StatusNumber = statusNumber;
        }

        /// <summary>The message is a member of a message-catalogue enum; its name is the text.</summary>
        public InstrumentException(ScpiStatusNumber statusNumber, Enum message)
            : this(statusNumber, message == null ? null : message.ToString())
        {
        }

        public ScpiStatusNumber StatusNumber { get; private set; }
    }
}
