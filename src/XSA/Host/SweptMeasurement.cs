using System;
using System.Collections;
using System.Globalization;
using System.Linq;

using Agilent.SA.Application;
using Agilent.SA.InstInterfaces;
using Agilent.SA.Measurements;
using Agilent.SA.Physics;
using Agilent.SA.StateMachine;
using Keysight.Ccl.Api.UI;
using Keysight.Ccl.Api.UI.Scpi;
using Keysight.SA.Data;
using Xsa.Measurement.Core;

namespace Xsa.Host
{
    /// <summary>
    /// The program's measurement: a swept spectrum over its center frequency and span, acquired from the receiver
    /// stand-in, averaged when averaging is on; the trace is its result.
    /// </summary>
    public partial class SweptMeasurement : MeasurementBase
    {
        /// <summary>The last measurement's trace, with the frequency of its first point and the step between its points.</summary>
        private Tuple<double[], double, double> _result = Tuple.Create(new double[0], 0.0, 0.0);
        private double _start;
        private double _step;
        private double[] _sweep;

        public SweptMeasurement(string name, string scpiName, IApplication parent, ParameterSchema schema)
            : base(name, parent, true, new MeasConfig())
        {
            ScpiName = scpiName;
            schema.Fill("measurement", DataDictionary);
            ScpiExtender.SetScpiCommand(DataDictionary.SafeGet<IParameter>("Center Frequency"), "[:SENSe]:FREQuency:CENTer");
            ScpiExtender.SetScpiQuery(DataDictionary.SafeGet<IParameter>("Center Frequency"), "[:SENSe]:FREQuency:CENTer");
            ScpiExtender.SetScpiCommand(DataDictionary.SafeGet<IParameter>("Span"), "[:SENSe]:FREQuency:SPAN");
            ScpiExtender.SetScpiQuery(DataDictionary.SafeGet<IParameter>("Span"), "[:SENSe]:FREQuency:SPAN");
            ViewAdapter.InitializeDisplayTitle(string.Empty, MeasurementViewAdapter.DisplayTitleScpi.MeasNodeRequired);

            IMessageService messages = InstrumentServiceProvider.GetService<IMessageService>();
            NoResultsStatusBits = new NoResultsStatusBitsManager(Name, messages);
            StatusBitsManager = new MeasurementStatusBitsManager(Name, messages, NoResultsStatusBits);

            // The rules read system settings through the measurement's dictionary, so it reaches the application's
            // and the system's from now on (the application adds it later).
            ((DataDictionary)DataDictionary).Parent = ParentApplication.DataDictionary;
            AddSystemIORules();
            AddSourceRules();
            AddOptionRules();
            AddExportSerializers();
        }

        /// <summary>The measurement's "no result" status bits, shared with the dependency rules.</summary>
        public INoResultsStatusBitsManager NoResultsStatusBits { get; private set; }

        /// <summary>The measurement's status bits.</summary>
        public IMeasurementStatusBitsManager StatusBits
        {
            get { return StatusBitsManager; }
        }

        /// <summary>The trace of the last measurement, in dBm.</summary>
        public double[] Trace
        {
            get { return _result.Item1; }
        }

        /// <summary>Takes the sweep's frequencies from center frequency, span and points.</summary>
        protected override void OnSetup()
        {
            double center = DataDictionary.SafeGetValue<double>("Center Frequency");
            double span = DataDictionary.SafeGetValue<double>("Span");
            // At least two points, so the step below never divides by zero.
            int points = Math.Max(2, DataDictionary.SafeGetValue<int>("Sweep Points"));
            // For example, a 1 GHz center, a 100 MHz span and 1001 points give a start of 950 MHz
            // and a step of 100 kHz.
            _start = center - span / 2;
            _step = span / (points - 1);
            // Only the length matters until OnAcquisition replaces the array; it tells the
            // acquisition how many points to sweep.
            _sweep = new double[points];
            DataDictionary.SafeGet<IFrequencyParameter>("Start Frequency").Value = _start;
            DataDictionary.SafeGet<IFrequencyParameter>("Stop Frequency").Value = center + span / 2;
        }

        /// <summary>Sweeps the receiver; with averaging on, each sweep is averaged into the trace.</summary>
        protected override void OnAcquisition()
        {
            SignalReceiver receiver = InstrumentServiceProvider.GetService<SignalReceiver>();
            // Start plus step times (points - 1) is the same stop frequency that OnSetup wrote,
            // center + span / 2.
            double[] sweep = receiver.Sweep(_start, _start + _step * (_sweep.Length - 1), _sweep.Length);
            int count = StateMachine.AverageCounter;
            // Averaging also needs a previous trace of the same length. After a change of sweep
            // points, the sweep is taken as it is and the average starts again.
            if (AverageState.Value && count > 0 && Trace.Length == sweep.Length)
            {
                for (int i = 0; i < sweep.Length; i++)
                {
                    // Running mean over count + 1 sweeps. For example, old -50 dBm, new -40 dBm
                    // and count 1 give -45 dBm.
                    sweep[i] = Trace[i] + (sweep[i] - Trace[i]) / (count + 1);
                }
            }
            _sweep = sweep;
        }

        protected override void OnProcessResults()
        {
            // Trace, start and step are published together, so readers never combine one sweep's
            // trace with another sweep's axis.
            _result = Tuple.Create(_sweep, _start, _step);
            DataDictionary.SafeGet<IBooleanParameter>("MeasResultsReady").Value = true;
        }

        protected override void OnAbort(MeasStateMachine.MeasState lastState)
        {
        }

        protected override double[] GetTraceData(int index, out Func<int, double> x)
        {
            // A local copy, so the returned x function keeps this result's axis even if a later
            // sweep replaces _result.
            Tuple<double[], double, double> result = _result;
            x = point => result.Item2 + point * result.Item3;
            // Only trace 1 exists; any other index has no data.
            return index == 1 ? result.Item1 : null;
        }

        public override string GetResults()
        {
            // "R" with the invariant culture round-trips each value and always uses '.', so the
            // ',' separator stays unambiguous.
            return string.Join(",", Trace.Select(v => v.ToString("R", CultureInfo.InvariantCulture)));
        }

        public override SortedList GetResultsList()
        {
            SortedList results = new SortedList();
            for (int i = 0; i < Trace.Length; i++)
            {
                results.Add(i, Trace[i]);
            }
            return results;
        }

        /// <summary>Adds MEASure, READ and FETCh of the trace: :MEASure:&lt;ScpiName&gt;1? and so on.</summary>
        public override void AddScpi(ScpiTree tree)
        {
            base.AddScpi(tree);
            MeasReadFetch measReadFetch = new MeasReadFetch(ScpiName, 1, false, index => GetCalcDataTrace(index));
            measReadFetch.OnMeasureQuery += index => ReadTrace(index, true);
            measReadFetch.OnReadQuery += index => ReadTrace(index, false);
            // FETCh starts no measurement; only MEASure and READ run one.
            measReadFetch.OnFetchQuery += index => measReadFetch.OnUpdate(index);
            measReadFetch.ConnectScpi(tree);
        }

        /// <summary>Makes this the current measurement (with its default settings for MEASure), measures once, returns the trace.</summary>
        private ListValue ReadTrace(int index, bool configure)
        {
            ApplicationBase app = (ApplicationBase)ParentApplication;
            if (configure)
            {
                // MEASure first applies the measurement's default configuration; READ keeps the
                // current settings.
                app.ExecConfCommand(this);
            }
            else
            {
                app.CurrentMeasurement = this;
            }
            // A single measurement, awaited before the trace is read, so the result belongs to
            // this request.
            ContinuousMode.Value = false;
            InitiateMeasurement();
            WaitMeasureDone();
            return GetCalcDataTrace(index);
        }
    }
}
