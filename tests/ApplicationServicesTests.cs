/*
 * Drives the running program end to end. Each test builds an instrument with Program.Setup over
 * its own random data root, then works it through SCPI strings via Execute and through the
 * application's Api, and checks dictionaries, files and posted errors. SaveRecallHelper.DataRoot
 * is set before Setup is called. Errors are read back from the StringWriter handed to Setup.
 * Dispose stops the application and then deletes the whole data root.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Agilent.SA.Application;
using Agilent.SA.InstInterfaces;
using Agilent.SA.Serialize;
using Agilent.SA.Types;
using Agilent.SA.Utils;
using Keysight.SA.Data;
using Xsa.Host;
using Xunit;

namespace Xsa.Tests
{
    /// <summary>The application's services in the running program; each test has its own data folder.</summary>
    public class ApplicationServicesTests : IDisposable
    {
        /// <summary>
        /// The program's output; Errors() picks the posted error lines out of it, in the form ERROR
        /// -250,"text".
        /// </summary>
        private readonly StringWriter _output = new StringWriter();
        private readonly Instrument _instrument;
        private readonly XsaApplication _app;

        public ApplicationServicesTests()
        {
            // A random folder name under the temp path, so one test's saved files do not meet
            // another's.
            SaveRecallHelper.DataRoot = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            _instrument = Program.Setup(null, _output);
            _app = (XsaApplication)_instrument.Application;
        }

        public void Dispose()
        {
            _app.Stop();
            // The recursive delete removes every file the test left, state files and standard
            // files included.
            Directory.Delete(SaveRecallHelper.DataRoot, true);
        }

        private string Query(string query)
        {
            // Single throws unless the command gave exactly one response, so Query takes one query
            // at a time.
            return _instrument.Execute(query).Single();
        }

        private IDataDictionary Meas(string name)
        {
            return _app.Measurements[name].DataDictionary;
        }

        private string[] Errors()
        {
            return _output.Errors();
        }

        /// <summary>
        /// Inside this class the name System means this property, the system data dictionary, not
        /// the namespace.
        /// </summary>
        private static IDataDictionary System
        {
            get { return InstrumentServiceProvider.GetService<ISystemDataService>().DataDictionary; }
        }

        [Fact]
        public void RstPresetsAllDictionariesAndStopsContinuousUnlessLegacyRst()
        {
            // Every value set here differs from its preset: 2 GHz center, menu bar off, 11 sweep
            // points and a 1 MHz aux IF.
            _instrument.Execute(":FREQ:CENT 2e9;:DISP:ANN:MBAR OFF");
            Meas("Swept SA").SafeGet<IIntParameter>("Sweep Points").Value = 11;
            System.SafeGet<IFrequencyParameter>("Aux IF Freq").Value = 1e6;

            _instrument.Execute("*RST");

            // After *RST they read back as 1.5 GHz, 1, 1001 and 322.5 MHz, and continuous sweep is
            // off.
            Assert.Equal(new[] { "1500000000", "1", "0" }, _instrument.Execute(":FREQ:CENT?;:DISP:ANN:MBAR?;:INIT:CONT?"));
            Assert.Equal(1001, Meas("Swept SA").SafeGetValue<int>("Sweep Points"));
            Assert.Equal(322.5e6, System.SafeGetValue<double>("Aux IF Freq"));
            // With LegacyRST on, *RST leaves continuous sweep on instead.
            System.SafeGet<IBooleanParameter>("LegacyRST").Value = true;
            _instrument.Execute("*RST");
            Assert.Equal("1", Query(":INIT:CONT?"));
        }

        [Fact]
        public void SavedStateComesBackWithItsMeasurementAndBadFilesGiveErrors()
        {
            string file = Path.Combine(SaveRecallHelper.DataRoot, "mine.state");
            _instrument.Execute(":FREQ:CENT 2e9;:CONF:LPL:NDEF");
            // SaveState and LoadState both use the file named by the Statefile property.
            _app.Api.SetProperty("Statefile", file);
            _app.Api.DoAction("SaveState", null);
            _instrument.Execute(":CONF:SAN:NDEF;:FREQ:CENT 3e9");

            // Recalling brings back the Log Plot measurement together with its 2 GHz center,
            // undoing the switch to Swept SA and 3 GHz.
            _app.Api.DoAction("LoadState", null);

            Assert.Equal("Log Plot", _app.CurrentMeasurement.Name);
            Assert.Equal("2000000000", Query(":FREQ:CENT?"));
            // Text that does not deserialize makes StateManager.Recall post -250; the missing file
            // below gives FileNotFoundException and so -256.
            File.WriteAllText(file, "not a state");
            _app.Api.DoAction("LoadState", null);
            InstrumentServiceProvider.GetService<IStateManager>().RecallState(file + ".missing");
            Assert.Equal(new[] { "ERROR -250,\"Mass storage error;not a state file " + file + "\"",
                "ERROR -256,\"File name not found;" + file + ".missing\"" }, Errors());
            // Both failed recalls return before touching any dictionary, so the center stays 2
            // GHz.
            Assert.Equal("2000000000", Query(":FREQ:CENT?"));
        }

        [Fact]
        public void PowerOnPersistentChangeIsSavedAndRecalledAtTheNextStart()
        {
            // Setting this power-on persistent value is expected to write the SA folder's
            // persistent file.
            _app.DataDictionary.SafeGet<IBooleanParameter>("UseGlobalCF").Value = true;
            string file = Path.Combine(SaveRecallHelper.GetStateDefaultDirectory("SA"), SaveRecallHelper.PonPersistentFile);
            // Polls up to 50 times 100 ms, 5 s in all, for the file, then waits 200 ms more before
            // going on.
            for (int i = 0; i < 50 && !File.Exists(file); i++)
            {
                Thread.Sleep(100);
            }
            Thread.Sleep(200);
            _instrument.Execute("*RST");

            // A second instrument built now reads the persistent file; *RST above did not reset
            // the value in either instrument.
            Instrument next = Program.Setup(null, new StringWriter());

            Assert.True(_app.DataDictionary.SafeGetValue<bool>("UseGlobalCF"));
            Assert.True(next.Application.DataDictionary.SafeGetValue<bool>("UseGlobalCF"));
            next.Application.Stop();
        }

        [Fact]
        public void MeasurementSwitchIsUndoneAndRedoneAndStateSnapshotsRestore()
        {
            UndoRedoManager undo = (UndoRedoManager)InstrumentServiceProvider.GetService<IUndoRedoManager>();
            _instrument.Execute(":FREQ:CENT 2e9");
            // A center frequency change alone gives Undo nothing to undo, but the measurement
            // switch below can be undone and redone.
            Assert.False(undo.Undo());
            _instrument.Execute(":CONF:LPL:NDEF");

            Assert.True(undo.Undo());
            Assert.Equal("Swept SA", _app.CurrentMeasurement.Name);
            Assert.True(undo.Redo());
            Assert.Equal("Log Plot", _app.CurrentMeasurement.Name);

            // The snapshot is taken while the center is still 2 GHz; its first Undo brings that
            // back, a second Undo posts -256.
            SaveRecallUndoRedoItem snapshot = new SaveRecallUndoRedoItem(":FREQ:CENT 3e9", () => "CF", null);
            _instrument.Execute(":FREQ:CENT 3e9");
            snapshot.Undo();
            Assert.Equal("2000000000", Query(":FREQ:CENT?"));
            snapshot.Undo();
            Assert.StartsWith("ERROR -256,", Errors().Single());
        }

        [Fact]
        public void RadioStandardLoadsItsPresetFileAndAMissingFileChangesNothing()
        {
            string standards = Path.Combine(SaveRecallHelper.GetDataDefaultDirectory("SA"), "standard");
            // The preset file nests tables as application, then measurement, then parameter name
            // with its value.
            Hashtable tetra = new Hashtable { { "SA", new Hashtable { { "Swept SA", new Hashtable { { "Span", 25e3 } } } } } };
            SerializeService.Save(tetra, Path.Combine(standards, "TETRA.BIN"), FileType.Binary);

            _instrument.Execute(":RAD:STAN GSM");
            // GSM leaves Span at 3 GHz; TETR then loads the file and sets 25 kHz, and the query
            // answers with the short form.
            Assert.Equal(3e9, Meas("Swept SA").SafeGetValue<double>("Span"));
            _instrument.Execute(":RAD:STAN TETR");

            Assert.Equal(25e3, Meas("Swept SA").SafeGetValue<double>("Span"));
            Assert.Equal("TETR", Query(":RAD:STAN?"));
        }

        [Fact]
        public void ApiReachesPropertiesMeasurementsStateAndActions()
        {
            List<string> changed = new List<string>();
            // Records each change as name=value, so the order of changes can be compared below.
            _app.Api.PropertyChanged += (name, value) => changed.Add(name + "=" + value);

            Assert.True(_app.Api.SetProperty("CenterFrequency", 2e9));
            Assert.True(_app.Api.SetProperty("ActiveMeasurement", "Measurement.LPLot"));
            Hashtable state = _app.Api.GetProperty<Hashtable>("State");
            _instrument.Execute(":FREQ:CENT 3e9");
            _app.Api.SetProperty("State", state);

            // Three changes: 2 GHz through the Api, 3 GHz through SCPI, then 2 GHz again when the
            // saved State table is set back.
            Assert.Equal(new[] { "CenterFrequency=2000000000", "CenterFrequency=3000000000", "CenterFrequency=2000000000" }, changed);
            Assert.Equal(2e9, _app.Api.GetProperty<double>("CenterFrequency"));
            Assert.Equal("Log Plot", _app.CurrentMeasurement.Name);
            Assert.Equal("Measurement.LPLot", _app.Api.GetProperty<string>("ActiveMeasurement"));
            // The catalogue lists the three measurements in this order, Virtual included.
            Assert.Equal(new[] { "Measurement.SANalyzer", "Measurement.LPLot", "Measurement.Virtual" },
                _app.Api.GetProperty<List<string>>("Measurements"));
            Assert.NotNull(_app.Api.GetProperty<Agilent.Instrument.Api.Measurement>("Measurement.SANalyzer"));
            Assert.Contains("ScpiCoupleCmd", _app.Api.Actions);
            _app.Api.DoAction("Preset", null);
            Assert.Equal("1500000000", Query(":FREQ:CENT?"));
        }

        [Fact]
        public void LeasedMeasurementIsSavedAndPresetWithTheApplication()
        {
            // Builds a second application by hand: its dictionary goes into the system dictionary,
            // it is initialized, given one measurement and registered with the container before SA
            // leases it.
            ApplicationBase other = new ApplicationBase { Name = "Monitor" };
            System.Add(other.Name, other.DataDictionary);
            other.Initialize(new ApplicationInfo("Monitor", "MON"), null);
            other.AddMeasurement(new SweptMeasurement("Monitor", "MONitor", other, ParameterSchema.Default));
            ((ApplicationContainer)InstrumentServiceProvider.GetService<IApplicationContainer>()).Add(other.Name, other);
            _app.AddLeasedMeasurements("Monitor", "Monitor");
            _instrument.Execute(":CONF:LPL:NDEF");

            IDataDictionary leased = _app.GetLeasedDictionary("Monitor", "Monitor");
            leased.SafeGet<IFrequencyParameter>("Center Frequency").Value = 2e9;
            string file = Path.Combine(SaveRecallHelper.DataRoot, "leased.state");
            _app.SaveState((int)SaveRecallType.State, file, FileType.Binary);
            _instrument.Execute("*RST");

            // The leased dictionary is the other application's own measurement dictionary, not a
            // copy.
            Assert.Same(other.Measurements["Monitor"].DataDictionary, leased);
            // The saved file holds leased values under "Leased:Monitor", then "Monitor:Monitor".
            Hashtable saved = (Hashtable)((Hashtable)SerializeService.Recall(file)["Leased:Monitor"])["Monitor:Monitor"];
            Assert.Equal(2e9, saved["Center Frequency"]);
            // *RST on SA also presets the leased measurement, to 1.5 GHz, while the file keeps 2
            // GHz.
            Assert.Equal(1.5e9, leased.SafeGetValue<double>("Center Frequency"));
            _instrument.Execute(":CONF:MON:NDEF");
            // Selecting the leased measurement by SCPI makes the other application's measurement
            // object current.
            Assert.Same(other.Measurements["Monitor"], _app.CurrentMeasurement);
        }

        [Fact]
        public void RemovingAMeasurementByKeyRemovesItsDictionary()
        {
            // The key "Spare" differs from the measurement name "Spare Plot"; removing by key must
            // still drop the dictionary held under the name.
            _app.AddMeasurement("Spare", new SweptMeasurement("Spare Plot", "SPARe", _app, ParameterSchema.Default));
            _app.RemoveMeasurement("Spare");
            Assert.False(_app.DataDictionary.Contains("Spare Plot", false));
        }

        [Fact]
        public void SharedCenterFrequencyKeepsOneValueAndFollowsEnabledAndLimits()
        {
            _instrument.Execute(":FREQ:CENT 2e9;:CONF:LPL:NDEF");
            // The center set in Swept SA is shared, so Log Plot holds the same 2 GHz.
            Assert.Equal(2e9, Meas("Log Plot").SafeGetValue<double>("Center Frequency"));

            IFrequencyParameter local = Meas("Log Plot").SafeGet<IFrequencyParameter>("Center Frequency");
            // Limits 3 GHz to 2.5 GHz; disabling the parameter then keeps the shared value from
            // taking 1 GHz.
            local.MaxValue = 2.5e9;
            _instrument.Execute(":FREQ:CENT 3e9");
            local.Enabled = false;
            _instrument.Execute(":FREQ:CENT 1e9;:CONF:SAN:NDEF");

            // Exactly one -221 error results, and the shared value, seen from Swept SA after the
            // switch, stays at the 2.5 GHz limit.
            Assert.StartsWith("ERROR -221,", Errors().Single());
            Assert.Equal(2.5e9, Meas("Swept SA").SafeGetValue<double>("Center Frequency"));
            Assert.Equal("2500000000", Query(":FREQ:CENT?"));
        }

        [Fact]
        public void SharedNumericFollowsTheLimitsOfAMeasurementsSetParameterUntilDisconnected()
        {
            // The shared parameter follows the RF limit of the current measurement's set parameter
            // of the same key.
            IFrequencyParameter common = (IFrequencyParameter)_app.StateSharingManager.Add(new FrequencyParameter { Key = "Shared Span" }, "Shared Span");
            FrequencySetParameter local = new FrequencySetParameter(new[] { SignalInput.RF }, "Shared Span");
            Meas("Log Plot").Add("Shared Span", local);

            _instrument.Execute(":CONF:LPL:NDEF");
            local.GetFreqParm(SignalInput.RF).MaxValue = 2.5e9;
            // Once the wiring is disconnected, the 2 GHz limit no longer reaches the shared
            // parameter, which keeps 2.5 GHz.
            _app.StateSharingManager.DisconnectEventWiring();
            local.GetFreqParm(SignalInput.RF).MaxValue = 2e9;

            Assert.Equal(2.5e9, common.MaxValue);
        }

        [Fact]
        public void SharedActionCallsTheMeasurementsCallbackUntilDisconnected()
        {
            Action callback = () => { };
            // The shared action takes the callback of the current measurement's action and loses
            // it on disconnect.
            ImmediateAction common = _app.StateSharingManager.Add(new ImmediateAction(), "Shared Action", ":SHARed:ACTion");
            Meas("Log Plot").Add("Shared Action", new ImmediateAction { CallbackDelegate = callback });

            _instrument.Execute(":CONF:LPL:NDEF");
            Assert.Same(callback, common.CallbackDelegate);
            _app.StateSharingManager.DisconnectEventWiring();

            Assert.Null(common.CallbackDelegate);
        }

        [Fact]
        public void GlobalCenterFrequencyCarriesOverStopAndStartAndOffsetIsAddedOnce()
        {
            _app.UnbindPonPersistentHandlers();
            _app.DataDictionary.SafeGet<IBooleanParameter>("UseGlobalCF").Value = true;
            _instrument.Execute(":FREQ:CENT 2e9");
            _app.Stop();
            // A value set while stopped is replaced on Start by the global center of 2 GHz.
            _app.DataDictionary.SafeGet<IFrequencyParameter>("Center Frequency").Value = 3e9;
            _app.Start();
            Assert.Equal("2000000000", Query(":FREQ:CENT?"));

            _app.DataDictionary.Add("Frequency Offset", new FrequencyParameter { Key = "Frequency Offset", Value = 1e6 });
            // Copied twice, the 1 MHz offset is still added only once, giving 2.001 GHz; the
            // global RF1 value stays 2 GHz.
            _app.GlobalStateSharingManager.CopyGlobalParmsToAppParms();
            _app.GlobalStateSharingManager.CopyGlobalParmsToAppParms();

            Assert.Equal(2.001e9, _app.DataDictionary.SafeGetValue<double>("Center Frequency"));
            Assert.Equal(2e9, System.SafeGet<InputFreqSetParameter>("Global Center Frequency").GetFreqParm(SignalInput.RF1).Value);
        }

        [Fact]
        public void DisplayCommandsKeepWindowStateAndTitlePerMeasurement()
        {
            // Zoom and the Wide title belong to Swept SA; tile and the menu bar setting are given
            // after switching to Log Plot.
            _instrument.Execute(":DISP:WIND:FORM:ZOOM;:DISP:SAN:ANN:TITL:DATA \"Wide\"");
            _instrument.Execute(":CONF:LPL:NDEF;:DISP:WIND:FORM:TILE;:DISP:ANN:MBAR OFF");
            _instrument.Execute(":DISP:VIEW:ADV:NAME \"Mine\"");

            Assert.Equal(WindowState.ZOOM, Meas("Swept SA").SafeGetValue<WindowState>("WindowState"));
            Assert.Equal(WindowState.TILE, Meas("Log Plot").SafeGetValue<WindowState>("WindowState"));
            // Titles are per measurement, window 1 is selected, and the view catalogue lists
            // Normal and the new Mine.
            Assert.Equal(new[] { "\"Wide\"", "\"\"", "0", "1", "\"Normal,Mine\"", "\"Mine\"" }, _instrument.Execute(
                ":DISP:SAN:ANN:TITL:DATA?;:DISP:LPL:ANN:TITL:DATA?;:DISP:ANN:MBAR?;:DISP:WIND:SEL?;:DISP:VIEW:ADV:CAT?;:DISP:VIEW:ADV:SEL?"));
        }

        [Fact]
        public void SequenceFileIsSplitIntoSourceAndAnalyzerAndWrittenBack()
        {
            string file = Path.Combine(SaveRecallHelper.DataRoot, "seq.txt");
            // A comment line, two section headers and a blank line; only the lines under each
            // header are commands.
            File.WriteAllLines(file, new[] { "# list", "### Source ###", ":LIST:FREQ 1e9", "", "### Analyzer ###", ":FREQ:CENT 1e9" });
            _app.ImportSequence(file, true, true);
            _app.ExportSequence(file + ".out", true, true);

            // Source lines go to the internal source's Sequence; the export writes the headers and
            // commands without the comment or blank line.
            Assert.Equal(new[] { ":LIST:FREQ 1e9" }, ((InternalSourceCtrl)InstrumentServiceProvider.GetService<IInternalSourceCtrl>()).Sequence);
            Assert.Equal(new[] { "### Source ###", ":LIST:FREQ 1e9", "### Analyzer ###", ":FREQ:CENT 1e9" }, File.ReadAllLines(file + ".out"));
            File.WriteAllLines(file, new[] { ":FREQ:CENT 1e9" });
            // A file with no section header is refused with InvalidDataException.
            Assert.Throws<InvalidDataException>(() => _app.ImportSequence(file, true, true));
        }
    }
}
