/*
 * Runs the SA application's measurements end to end through console commands, against a signal of
 * two tones written to a temporary file for each test. Program.Setup builds the instrument on that
 * file with output going to a StringWriter, so error lines can be read back, and Dispose stops the
 * current measurement and deletes the file. Query sends one line and expects exactly one reply.
 * MeasureOnce switches continuous mode off and initiates, and the checks after it read the
 * finished single run. The replies checked cover the measurement catalog, switching, runs, trace
 * queries, calculations, data formats and coupling.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using Agilent.SA.Application;
using Agilent.SA.InstInterfaces;
using Agilent.SA.Types;
using Keysight.Ccl.Api.UI.Scpi;
using Keysight.SA.Data;
using Xsa.Host;
using Xunit;

namespace Xsa.Tests
{
    /// <summary>The SA application's measurement jobs at the console, on a signal of two tones.</summary>
    public class MeasurementTests : IDisposable
    {
        private readonly string _signal = Path.GetTempFileName();
        private readonly StringWriter _output = new StringWriter();
        private readonly Instrument _instrument;

        public MeasurementTests()
        {
            // Each line gives a tone's frequency in hertz and its level; the replies below find
            // -20 near 1 GHz and -35 at 1.5 GHz.
            File.WriteAllText(_signal, "1.0e9 -20\n1.5e9 -35\n");
            _instrument = Program.Setup(_signal, _output);
        }

        public void Dispose()
        {
            _instrument.Application.CurrentMeasurement.Stop();
            File.Delete(_signal);
        }

        private string Query(string line)
        {
            // Single throws unless the command gives exactly one reply line.
            return _instrument.Execute(line).Single();
        }

        private MeasurementBase Current
        {
            get { return (MeasurementBase)_instrument.Application.CurrentMeasurement; }
        }

        private void MeasureOnce()
        {
            _instrument.Execute(":INIT:CONT OFF;:INIT");
        }

        [Fact]
        public void CatalogListsTheMeasurementsButNotTheVirtualOne()
        {
            // The quoted catalog lists the two measurements, and the default measurement is SAN.
            Assert.Equal("\"SAN, LPL\"", Query(":CONFigure:CATalog?"));
            Assert.Equal("SAN", Query(":CONF?"));
        }

        [Fact]
        public void ConfigureAndInitiateSwitchTheMeasurement()
        {
            _instrument.Execute(":CONFigure:LPLot");
            Assert.Equal("LPL", Query(":CONF?"));
            MeasureOnce();
            // The log plot sees both tones above -60, so the peak reply starts with a count of 2.
            Assert.StartsWith("2,", Query(":CALC:DATA1:PEAK? -60,3"));

            _instrument.Execute(":CONF:SAN:NDEF");
            // NDEF switches back to the swept measurement, named "Swept SA".
            Assert.Equal("Swept SA", Current.Name);

            // INIT with a measurement name switches to it and starts a run.
            _instrument.Execute(":INIT:LPL");
            Assert.Equal("LPL", Query(":CONF?"));
            // The run may already be done by the time this is checked, so a completed acquisition
            // counts as well as a wait.
            Assert.True(Current.AcquisitionsCompleted > 0 || Current.WaitMeasureDone(5000));

            _instrument.Execute(":CONF:SPECtrum");
            // An unknown measurement name writes an ERROR -113 line to the output.
            Assert.Contains("ERROR -113", _output.ToString());
        }

        [Fact]
        public void SettingsAtTheConsoleReachTheCurrentMeasurement()
        {
            // A 1 MHz span around 1.5 GHz leaves only the -35 tone in view.
            _instrument.Execute(":FREQ:SPAN 1e6;:FREQ:CENT 1.5e9");
            MeasureOnce();
            Assert.Equal("1,-34.999998626640483,1500000000", Query(":CALC:DATA1:PEAK? -60,3"));

            _instrument.Execute(":CONF:LPL");
            // The span set for the swept measurement does not carry over; the log plot answers its
            // own 3 GHz span.
            Assert.Equal("3000000000", Query(":FREQ:SPAN?"));
        }

        [Fact]
        public void SingleAveragedAndContinuousRunsComplete()
        {
            MeasureOnce();
            Assert.Equal("Idle", Current.MeasState);
            Assert.True(Current.IsIdle());

            Current.AverageState.Value = true;
            Current.AverageNumber.Value = 3;
            MeasureOnce();
            // With averaging on and a count of 3, one single run goes through all three averages.
            Assert.Equal(3, Current.AverageCounter.Value);

            MessageService messages = (MessageService)InstrumentServiceProvider.GetService<IMessageService>();
            _instrument.Execute(":INIT:CONT ON");
            long completed = Current.AcquisitionsCompleted;
            // Two completed runs in a row show continuous mode starts the next run by itself.
            Assert.True(Current.WaitMeasureDone(5000) && Current.WaitMeasureDone(5000));
            Assert.True(Current.AcquisitionsCompleted >= completed + 2);
            Assert.Equal("1", Query(":INIT:CONT?"));
            // The Measuring bit stays set while continuous runs go on.
            Assert.True(messages.IsStatusBitSet(StatusOperation.Measuring));

            // Aborting with continuous off leaves the measurement Idle and clears Measuring.
            _instrument.Execute(":INIT:CONT OFF;:ABORt");
            Assert.Equal("Idle", Current.MeasState);
            Assert.False(messages.IsStatusBitSet(StatusOperation.Measuring));
        }

        [Fact]
        public void MeasureReadAndFetchReturnTheTrace()
        {
            // MEASure answers a trace of 1001 points.
            string[] measured = Query(":MEASure:SANalyzer1?").Split(',');
            Assert.Equal(1001, measured.Length);
            // Index 333 is the point the peak queries place at 999000000 Hz, the point nearest the
            // 1 GHz tone.
            Assert.Equal(-20.0, double.Parse(measured[333], System.Globalization.CultureInfo.InvariantCulture), 3);
            // FETCh matches MEASure's reply value for value.
            Assert.Equal(string.Join(",", measured), Query(":FETCh:SAN1?"));
            Assert.Equal(1001, Query(":READ:SAN1?").Split(',').Length);
        }

        [Fact]
        public void CalculateDataCompressAndPeaksWorkOnTheAcquiredTrace()
        {
            MeasureOnce();
            Assert.Equal(1001, Query(":CALC:DATA1?").Split(',').Length);
            Assert.Equal("-19.999999956570552", Query(":CALC:DATA1:COMP? MAX"));
            // Points 332 to 334 show the tone between two points at the -100 floor.
            Assert.Equal("-100,-19.999999956570552,-100", Query(":CALC:DATA1:COMP? BLOC,332,3"));
            // Both tones pass a -60 threshold and come back as count, then level and frequency
            // pairs.
            Assert.Equal("2,-19.999999956570552,999000000,-34.999998626640483,1500000000", Query(":CALC:DATA1:PEAKs? -60,3"));
            // At -30 only the -20 tone is left.
            Assert.Equal("1,-19.999999956570552,999000000", Query(":CALC:DATA1:PEAK? -30,3"));
            // A negative excursion lets a peak at or below the threshold in; sorted by amplitude, it goes after the others.
            Assert.Equal("2,-19.999999956570552,999000000,-34.999998626640483,1500000000", Query(":CALC:DATA1:PEAK? -34,-2,AMPLitude"));
            // No limit has failed, so FAIL? answers 0.
            Assert.Equal("0", Query(":CALCulate:CLIMits:FAIL?"));
        }

        [Fact]
        public void FormatChangesTheFormOfListReplies()
        {
            MeasureOnce();
            _instrument.Execute(":FORM REAL,32");
            // BLOC,333,1 picks the single peak point, so the block holds one value.
            string block = Query(":CALC:DATA1:COMP? BLOC,333,1");
            // The header is a definite-length block: '#', one length digit, then 4 bytes for a
            // 32-bit value.
            Assert.Equal("#14", block.Substring(0, 3));
            Assert.Equal(new byte[] { 0xC1, 0xA0, 0, 0 }, block.Substring(3).Select(c => (byte)c).ToArray());

            _instrument.Execute(":FORM:BORD SWAP");
            // SWAP reverses the byte order of the same value.
            Assert.Equal(new byte[] { 0, 0, 0xA0, 0xC1 }, Query(":CALC:DATA1:COMP? BLOC,333,1").Substring(3).Select(c => (byte)c).ToArray());

            _instrument.Execute(":FORM REAL,64");
            // With SWAP still in effect, the eight bytes come least significant first, the order
            // BitConverter reads on a little-endian host.
            block = Query(":CALC:DATA1:COMP? BLOC,333,1");
            // '#18' announces 8 bytes for a 64-bit value.
            Assert.Equal("#18", block.Substring(0, 3));
            Assert.Equal(-19.999999956570552, BitConverter.ToDouble(block.Substring(3).Select(c => (byte)c).ToArray(), 0));

            _instrument.Execute(":FORM:BORD NORM;:FORM ASCii");
            // Back to normal order and ASCII, the value returns as text.
            Assert.Equal("-19.999999956570552", Query(":CALC:DATA1:COMP? BLOC,333,1"));
        }

        [Fact]
        public void FormatQueryAnswersThePresetFormAfterAReset()
        {
            _instrument.Execute(":FORM REAL,64");
            Assert.Equal("REAL,64", Query(":FORM?"));

            // *RST restores the preset data format.
            _instrument.Execute("*RST");

            // The preset answers as ASC,8, and a list reply after the reset is text again.
            Assert.Equal("ASC,8", Query(":FORM?"));
            MeasureOnce();
            Assert.Equal("-19.999999956570552", Query(":CALC:DATA1:COMP? BLOC,333,1"));
        }

        [Fact]
        public void FormatDataReachesATreeWithoutAFormatNode()
        {
            // A second application is built by hand, with its data registered in the system data
            // before Initialize.
            XsaApplication app = new XsaApplication { Name = "SA2" };
            InstrumentServiceProvider.GetService<ISystemDataService>().DataDictionary.Add(app.Name, app.DataDictionary);
            app.Initialize(new ApplicationInfo(app.Name, "SA"), null);
            ParameterSchema.Default.Fill("application", app.DataDictionary);
            // Removing ByteOrder's SCPI entry before the tree is created leaves a tree in which
            // FORM must still reach FormatData.
            app.ScpiExtender.ScpiTable.Remove(app.DataDictionary["ByteOrder"]);
            ScpiTree tree = new ScpiTree();
            ((IHostedApplication)app).CreateScpi(tree);

            new ScpiParser(tree).Execute(":FORM REAL,64");

            Assert.Equal(DataFormatType.Real64, app.DataDictionary.SafeGet<IEnumParameter>("FormatData").Value);
        }

        [Fact]
        public void PowerRangeOptimizeAndCoupleAll()
        {
            MeasureOnce();
            IEnumParameter optimize = Current.DataDictionary.SafeGet<IEnumParameter>("Optimize Mechanical Atten Range");
            _instrument.Execute(":SENSe:POWer:RANGe:OPTimize IMMediate");
            // OPT IMM sets the optimize parameter to Atten.
            Assert.Equal(PowRfRangeOptCommandType.Atten, optimize.Value);
            _instrument.Execute(":POW:RANG:OPT:TYPE ELEC");
            Assert.Equal("ELEC", Query(":POW:RANG:OPT:TYPE?"));

            // A coupled parameter added to the measurement after setup is still set to auto by
            // COUPle ALL.
            BooleanParameter rbwAuto = new BooleanParameter { Key = "RBW Auto", Value = false };
            Current.DataDictionary.Add("RBW Auto", rbwAuto);
            _instrument.Execute(":COUPle ALL");
            Assert.True(rbwAuto.Value);
        }
    }
}
