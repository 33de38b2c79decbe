/*
 * Runs the program on a two-tone signal file in a fresh temporary folder and takes one sweep, then
 * checks what the save/recall service and the serializers export. The tests cover the CSV result
 * and trace files, XML, the order in which locks are taken, how NaN and infinities are written,
 * and stable sorting. xUnit creates the class for each test, so each test gets its own folder, and
 * Dispose deletes it.
 */
using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using Agilent.SA.Application;
using Agilent.SA.InstInterfaces;
using Agilent.SA.Serialize;
using Keysight.SA.Data;
using Xunit;

namespace Xsa.Tests
{
    public class ExportTests : IDisposable
    {
        private readonly string _folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        private readonly Xsa.Host.Instrument _instrument;
        private readonly Xsa.Host.SweptMeasurement _measurement;

        /// <summary>The program on a signal of two tones, measured once.</summary>
        public ExportTests()
        {
            Directory.CreateDirectory(_folder);
            string signal = Path.Combine(_folder, "tones.txt");
            // Each line gives a frequency and a level. With 1001 points from 0 to 3 GHz the
            // spacing is 3 MHz, so 0.9e9 falls on point 300 and 2.1e9 on point 700, the points the
            // tests check.
            File.WriteAllText(signal, "0.9e9 -20\n2.1e9 -40.5\n");
            _instrument = Xsa.Host.Program.Setup(signal, new StringWriter());
            // Continuous sweep is turned off first, so INIT takes one sweep. WaitMeasureDone
            // blocks until it is done, so Trace is filled before any test reads it.
            _instrument.Execute(":INIT:CONT OFF");
            _instrument.Execute(":INIT");
            _measurement = (Xsa.Host.SweptMeasurement)_instrument.Application.CurrentMeasurement;
            _measurement.WaitMeasureDone();
        }

        public void Dispose()
        {
            Directory.Delete(_folder, true);
        }

        private string[] Export(string file, DataContainerType type)
        {
            string path = Path.Combine(_folder, file);
            // The path is passed by ref, and the lines are read from whatever path comes back.
            InstrumentServiceProvider.GetService<ISaveRecallService>().DoExportDataToFile(ref path, type, 1);
            return File.ReadAllLines(path);
        }

        private static double[] Column(string[] lines, string header)
        {
            // Parses every line after the header in the invariant culture, so the header must be
            // followed only by numbers up to the end of the file.
            return lines.Skip(Array.IndexOf(lines, header) + 1).Select(l => double.Parse(l, CultureInfo.InvariantCulture)).ToArray();
        }

        [Fact]
        public void MeasResultCsvHoldsHeaderSortedParametersAndTheResultColumn()
        {
            string[] lines = Export("result.csv", DataContainerType.MeasResult);

            // The first lines are the container type, application and measurement, firmware and
            // model, and options with "01". Then come the parameters sorted by name as name,value,
            // and finally the column header.
            Assert.Equal(new[] { "MeasResult", "SA:Swept SA", SerializeService.FirmwareVersion + "," + SerializeService.Model,
                SerializeService.Options + ",01", "Center Frequency,1500000000", "Span,3000000000", "Start Frequency,0",
                "Stop Frequency,3000000000", "Sweep Points,1001", "MeasResult1" }, lines.Take(10));
            // Compares within a relative 1e-9, because the CSV holds rounded text.
            Assert.Equal(_measurement.Trace, Column(lines, "MeasResult1"), new Tolerance());
            Assert.Equal(-20, _measurement.Trace[300], 6);
            MeasResultSerializerBase serializer = (MeasResultSerializerBase)_instrument.Application.FindDataSerializer(DataContainerType.MeasResult);
            Assert.Equal(File.ReadAllText(Path.Combine(_folder, "result.csv")), serializer.GetResults());
            Assert.Equal(_measurement.Trace, (double[])serializer.GetResultsList()["1"]);
        }

        [Fact]
        public void TraceCsvIsWrittenInUsCultureWhateverTheThreadCulture()
        {
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            // German culture uses a comma as its decimal sign. The export must still write points,
            // since Column parses in the invariant culture, and must leave the thread's culture
            // unchanged; finally restores the original culture.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            string[] lines;
            try
            {
                lines = Export("trace.csv", DataContainerType.Trace);
                Assert.Equal("de-DE", Thread.CurrentThread.CurrentCulture.Name);
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }

            Assert.Equal(new[] { "Trace", "SA:Swept SA" }, lines.Take(2));
            double[] trace = Column(lines, "Trace1");
            Assert.Equal(_measurement.Trace, trace, new Tolerance());
            Assert.Equal(-40.5, trace[700], 4);
        }

        [Fact]
        public void XmlExportListsTheParameters()
        {
            _measurement.DataDictionary.SafeGet<IFrequencyParameter>("Center Frequency").Value = 2e9;

            // Each exported parameter becomes an Item with Key and Value attributes, in ExportKeys
            // order, and 2e9 is written as the integer string.
            XElement state = XElement.Parse(string.Join("\n", Export("result.xml", DataContainerType.MeasResult)));

            Assert.Equal(ExportKeys, state.Elements("Item").Select(i => (string)i.Attribute("Key")));
            Assert.Equal("2000000000", (string)state.Elements("Item").Single(i => (string)i.Attribute("Key") == "Center Frequency").Attribute("Value"));
        }

        [Fact]
        public void TraceResultsTakeTheLocksInTheOrderOfAnExport()
        {
            TraceSerializerBase serializer = (TraceSerializerBase)_instrument.Application.FindDataSerializer(DataContainerType.Trace);
            string results = null;
            Thread reader = new Thread(() => results = serializer.GetResults(null, 1));
            bool exportGetsTheDataLock;
            // The reader thread starts while the test holds the dictionary's lock. After 300 ms
            // the test tries DataObject.SyncRoot for up to 2 s. Getting it shows that the reader
            // is blocked on the dictionary lock without holding DataObject's lock, so the
            // dictionary lock is taken first.
            lock (_measurement.DataDictionary.SyncRoot)
            {
                reader.Start();
                Thread.Sleep(300);
                exportGetsTheDataLock = Monitor.TryEnter(DataObject.SyncRoot, 2000);
                if (exportGetsTheDataLock)
                {
                    Monitor.Exit(DataObject.SyncRoot);
                }
            }
            reader.Join();

            Assert.True(exportGetsTheDataLock);
            Assert.StartsWith("Trace", results);
        }

        private static readonly string[] ExportKeys = { "Center Frequency", "Span", "Start Frequency", "Stop Frequency", "Sweep Points" };

        [Fact]
        public void NotANumberInfinitiesAndArrayParametersInResults()
        {
            DataDictionary dictionary = new DataDictionary("Meas");
            ParameterArray limits = new ParameterArray(2, () => new DoubleParameter()) { Key = "Limits" };
            limits[0].Value = -10.0;
            limits[1].Value = double.NaN;
            dictionary.Add("Limits", limits);
            // The numeric array becomes MeasResult1 and the parameter array MeasResult2.
            ResultSerializer serializer = new ResultSerializer(dictionary, new object[] { new[] { double.NaN, double.NegativeInfinity, double.PositiveInfinity }, limits });

            string[] lines = serializer.GetResults().Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
            SortedList list = serializer.GetResultsList();

            // NaN is written as 9.91E+37, negative infinity as -9.9E+37 and positive infinity as
            // 9.9E+37. The columns sit side by side, so the shorter MeasResult2 leaves an empty
            // cell on the third row. The Limits line comes from the parameter keys.
            Assert.Equal(new[] { "Limits,-10,9.91E+37", "MeasResult1,MeasResult2", "9.91E+37,-10", "-9.9E+37,9.91E+37", "9.9E+37," },
                lines.Skip(4).Take(5));
            Assert.Equal(new object[] { -10.0, 9.91E+37 }, (object[])list["Limits"]);
            Assert.Equal(new object[] { -10.0, 9.91E+37 }, (object[])list["2"]);
        }

        [Fact]
        public void StableIncrementalSortKeepsEqualKeysInOrder()
        {
            double[] keys = { 3, 1, 2, 1, 0 }, two = { 30, 10, 20, 11, 0 }, three = { 3, 1, 2, 1.1, 0 };
            double[] keys2 = (double[])keys.Clone(), two2 = (double[])two.Clone();

            // Sorts keys ascending and moves the other arrays in step. The two keys of 1 (indexes
            // 1 and 3) keep their order, giving 10 then 11, and passing fewer arrays gives the
            // same order.
            new ArraySorting().StableIncremental(keys, two, three);
            new ArraySorting().StableIncremental(keys2, two2);

            Assert.Equal(new double[] { 0, 1, 1, 2, 3 }, keys);
            Assert.Equal(new double[] { 0, 10, 11, 20, 30 }, two);
            Assert.Equal(new double[] { 0, 1, 1.1, 2, 3 }, three);
            Assert.Equal(two, two2);
        }

        private class ResultSerializer : MeasResultSerializerBase
        {
            private readonly object[] _results;

            public ResultSerializer(DataDictionary dictionary, object[] results)
                : base(new object(), new[] { "Limits" }, dictionary, "SA", "Meas")
            {
                _results = results;
            }

            /// <summary>
            /// Numbers the results from 1, so index 0 is added as MeasResult1.
            /// </summary>
            protected override void AddResults()
            {
                for (int i = 0; i < _results.Length; i++)
                {
                    AddMeasResult(i + 1, _results[i]);
                }
            }
        }

        /// <summary>
        /// Equality is relative to x. GetHashCode returns 0 for every value, so Equals alone
        /// decides.
        /// </summary>
        private class Tolerance : System.Collections.Generic.IEqualityComparer<double>
        {
            public bool Equals(double x, double y) { return Math.Abs(x - y) <= 1e-9 * Math.Abs(x); }
            public int GetHashCode(double value) { return 0; }
        }
    }
}
