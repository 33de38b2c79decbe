/*
 * Builds the parameter set that most measurement states share. It covers the RF input selection,
 * the averaging controls (mode, on/off, count, auto-increment and number of set points), the
 * running average and set-point counters, and several status flags. InitializeFactory first lets
 * the base class add its own parameters, then adds these in a fixed order through Add. Each
 * parameter carries its key, start value, range and save/recall type. The averaging controls use
 * ParameterSaveRecallType.LocalOutputState, while the counters and flags set the type with plain
 * numbers.
 */
namespace Agilent.SA.Application
{
    using Agilent.SA.Data;
    using Agilent.SA.InstInterfaces;
    using Keysight.SA.Data;

    /// <summary>
    /// Class that contains statically-defined and shared properties that are the base of most measurement states
    /// </summary>
    public class MeasBaseStateFactory : StateFactoryBase
    {
        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="name"></param>
        public MeasBaseStateFactory(string name) : base(name) 
        {
            // Every factory of this type turns on SkipDataCollect; what the flag does is defined
            // in StateFactoryBase.
            SkipDataCollect = true;
        }

        /// <summary>
        /// Add DataObjects to factory.
        /// </summary>
        protected internal override void InitializeFactory()
        {
            // The base call comes first, so its parameters are kept and the ones below are added
            // on top of them.
            base.InitializeFactory();

            // The input parameter is built from the RfInputSet set and this factory's own Key.
            SupportedInputParameter rfInputParameter = new SupportedInputParameter(SupportedInputParameter.RfInputSet, Key);
            this.Add(rfInputParameter);

            //indicates if there are no valid measurement results
            BooleanParameter measurementInvalid = new BooleanParameter { Key = "MeasurementInvalid", DefaultValue = false, Value = false, SaveRecallType = 2 };
            this.Add(measurementInvalid);

            //AverageMode
            ExpRepeatParameter averageMode = new ExpRepeatParameter() { AllowReentrantCalls = false, CustomerVisible = true, DefaultValue = ExpRepeatParameter.ExpRepeat.Exponential, DisabledErrorMessage = "", Key = "Average Mode", DisplayName = "", FormatProvider = null, FormattedValue = "Exponential", SaveRecallType = ParameterSaveRecallType.LocalOutputState, Value = ExpRepeatParameter.ExpRepeat.Exponential, WrapAround = true };
            this.Add(averageMode);

            //Average State
            BooleanParameter averageState = new BooleanParameter { AllowReentrantCalls = false, CustomerVisible = true, DisabledErrorMessage = "", DisplayName = "", FormatProvider = null, FormattedValue = "Off", Key = "Average State", SaveRecallType = ParameterSaveRecallType.LocalOutputState, Value = false, WrapAround = true };
            this.Add(averageState);

            //Average Number
            IntParameter averageNumberParameter = new IntParameter { AllowReentrantCalls = false, CustomerVisible = true, DefaultValue = 100, DisabledErrorMessage = "", DisplayName = "", EntryQuantizer = null, FormatString = "{0:G}", FormattedValue = "100", Key = "Average Number", MaxValue = 10000, MinValue = 1, SaveRecallType = ParameterSaveRecallType.LocalOutputState, Value = 100 };
            this.Add(averageNumberParameter);

            //AverageAutoIncrement
            BooleanParameter averageAutoIncrementParameter = new BooleanParameter() { AllowReentrantCalls = false, CustomerVisible = true, DefaultValue = true, DisabledErrorMessage = "", DisplayName = "", FormatProvider = null, FormattedValue = "On", Key = "AverageAutoIncrement", SaveRecallType = ParameterSaveRecallType.LocalOutputState, Value = true, WrapAround = true };
            this.Add(averageAutoIncrementParameter);

            //Number of Set Points
            IntParameter numberOfSetPoints = new IntParameter { AllowReentrantCalls = false, CustomerVisible = true, DefaultValue = 1, DisabledErrorMessage = "", DisplayName = "", EntryQuantizer = null, FormatString = "{0:A1}", FormattedValue = "1 ", Key = "Number of Set Points", MaxValue = 8192, MinValue = 0, SaveRecallType = ParameterSaveRecallType.LocalOutputState, Value = 1 };
            this.Add(numberOfSetPoints);


            //AveCounter
            IntParameter averageCounterParameter = new IntParameter { AllowReentrantCalls = false, CustomerVisible = true, DisabledErrorMessage = "", DisplayName = "", EntryQuantizer = null, FormatString = "{0:A4}", FormattedValue = "0 ", Key = "Average Counter", MaxValue = 10000, MinValue = 0, SaveRecallType = 2 };
            this.Add(averageCounterParameter);

            //CountersSurpassed
            BooleanParameter countersSurpassed = new BooleanParameter { Key = "CounterSurpassed", Value = false, DefaultValue = false, SaveRecallType = 0 };
            this.Add(countersSurpassed);

            //SetPointCounter
            IntParameter setPointCounterParameter = new IntParameter { AllowReentrantCalls = false, CustomerVisible = true, DisabledErrorMessage = "", DisplayName = "", EntryQuantizer = null, FormatString = "{0:A1}", FormattedValue = "0 ", Key = "Set Point Counter", MaxValue = 8192, MinValue = 0, SaveRecallType = 2 };
            this.Add(setPointCounterParameter);

            //IsPausing
            BooleanParameter isPausingParameter = new BooleanParameter() { AllowReentrantCalls = false, CustomerVisible = true, DisabledErrorMessage = "", DisplayName = "", FormatProvider = null, FormattedValue = "Off", Key = "m_isPausing", SaveRecallType = ParameterSaveRecallType.LocalOutputState, Value = false, WrapAround = true };
            this.Add(isPausingParameter);

            // IsDirty is the only parameter here that is explicitly hidden from the customer; it
            // and DirtyMarker both start true.
            BooleanParameter isDirty = new BooleanParameter { DisabledErrorMessage = "", DisplayName = "", FormatProvider = null, FormattedValue = "Off", WrapAround = true, AllowReentrantCalls = false, CustomerVisible = false, DefaultValue = true, Key = "IsDirty", SaveRecallType = 0, Value = true };
            this.Add(isDirty);

            BooleanParameter dirtyMarker = new BooleanParameter { CustomerVisible = true, DisabledErrorMessage = "", DisplayName = "", FormatProvider = null, FormattedValue = "Off", WrapAround = true, Key = "DirtyMarker", SaveRecallType = 0, DefaultValue = true, Value = true };
            this.Add(dirtyMarker);

            // IsGestureInPreview and MeasResultsReady both start false.
            BooleanParameter isGestureInPreview = new BooleanParameter { CustomerVisible = true, DisabledErrorMessage = "", DisplayName = "", FormatProvider = null, FormattedValue = "Off", WrapAround = true, Key = "IsGestureInPreview", SaveRecallType = 0, DefaultValue = false, Value = false };
            this.Add(isGestureInPreview);

            // Like MeasurementInvalid and CounterSurpassed, this parameter sets only its key,
            // save/recall type and values, leaving its other properties at their defaults.
            BooleanParameter measResultsReady = new BooleanParameter { Key = "MeasResultsReady", SaveRecallType = 0, DefaultValue = false, Value = false };
            this.Add(measResultsReady);
        }
    }
}
