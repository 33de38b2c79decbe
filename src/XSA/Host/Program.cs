using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;

using Agilent.SA.Application;
using Agilent.SA.Components;
using Agilent.SA.InstInterfaces;
using Agilent.SA.Physics;
using Agilent.SA.PlatformDatabase;
using Agilent.SA.Types;
using Agilent.SA.Utils;
using Agilent.SAPhysics;
using Keysight.Ccl.Api.UI.Scpi;
using Keysight.Ccl.Api.UI.UIAdapters;
using Keysight.SA.Ccl.ScpiCommands;
using Keysight.SA.Ccl.SystemManagement;
using Keysight.SA.Data;
using Xsa.Measurement.Core;
using Xsa.Host.Services;

namespace Xsa.Host
{
    /// <summary>
    /// The start: registers the host services, fills the system dictionary from the parameter schema,
    /// creates the host life cycle and the SCPI tree, then reads SCPI from standard input until it ends.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            string signalFile = null;
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--signal" && i + 1 < args.Length)
                {
                    signalFile = args[++i];
                }
            }

            // One byte a char, so that a binary block reply (FORMat REAL) reaches the output as its bytes.
            TextWriter output = new StreamWriter(Console.OpenStandardOutput(), System.Text.Encoding.GetEncoding(28591)) { AutoFlush = true };
            Instrument instrument = Setup(signalFile, output);
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                instrument.Execute(line);
            }
            instrument.Exit();
            return 0;
        }

        private static Instrument _running;

        /// <summary>
        /// Does the host's part of the start and returns the running instrument. The host services are the
        /// process's, so an instrument started before is stopped.
        /// </summary>
        public static Instrument Setup(string signalFile, TextWriter output)
        {
            if (_running != null && _running.Application != null)
            {
                _running.Application.Stop();
            }
            InstrumentServiceProvider.Clear();
            StaticResetHandler.ResetAll();
            ParameterSchema schema = ParameterSchema.Default;

            DataDictionary systemDictionary = new DataDictionary("System");
            schema.Fill("system", systemDictionary);
            Hashtable platform = schema.Table("platform");
            systemDictionary.Add("PlatformDatabase", platform);

            MessageService messages = new MessageService();
            InstrumentServiceProvider.AddService<IMessageService>(messages);
            InstrumentServiceProvider.AddService<ISystemDataService>(new SystemDataService(systemDictionary));
            InstrumentServiceProvider.AddService<IIQCalibrationService>(new IQCalibrationService(systemDictionary));
            SystemApplication systemApplication = new SystemApplication(systemDictionary);
            InstrumentServiceProvider.AddService<ISystemApplication>(systemApplication);
            InstrumentServiceProvider.AddService<IStateManager>(new StateManager(systemApplication));
            InstrumentServiceProvider.AddService<IContainerForm>(new ConsoleContainerForm());

            ApplicationContainer container = new ApplicationContainer();
            InstrumentServiceProvider.AddService<IApplicationContainer>(container);
            InstrumentServiceProvider.AddService<CodeTimer.Timer>(new CodeTimer.Timer());
            InstrumentServiceProvider.AddService<IUndoRedoManager>(new UndoRedoManager());
            InstrumentServiceProvider.AddService<IVirtualViewManager>(new VirtualViewManager());
            InstrumentServiceProvider.AddService<IPresentation>(new Presentation());
            InstrumentServiceProvider.AddService<IPhysicsResourceLockProvider>(new PhysicsResourceLockProvider());
            InstrumentServiceProvider.AddService<IPlatformDatabase>(new PlatformDatabase(platform));
            InstrumentServiceProvider.AddService<IPhysicsStatusProvider>(new PhysicsStatusProvider());
            InstrumentServiceProvider.AddService<IPhysicsRequestFactories>(new PhysicsRequestFactories((string)platform["External Sources"]));
            ScpiServer scpiServer = new ScpiServer();
            InstrumentServiceProvider.AddService<IScpiServer>(scpiServer);
            InstrumentServiceProvider.AddService<IScpiInfo>(scpiServer);
            InstrumentServiceProvider.AddService<ISaveRecallService>(new SaveRecallService(container, messages));
            InstrumentServiceProvider.AddService(new SignalReceiver(signalFile, (double)platform["ReceiverNoiseFloor"]));
            InstrumentServiceProvider.AddService<IMeasurementServer>(new MeasurementServer(container));
            InstrumentServiceProvider.AddService<IInternalSourceCtrl>(new InternalSourceCtrl());
            systemDictionary.Add("Global Center Frequency", new InputFreqSetParameter(new[] { SignalInput.RF1 }, "Global Center Frequency"));
            DutDtmControl dut = new DutDtmControl(systemDictionary);
            InstrumentServiceProvider.AddService<IDutDtmControl>(dut);
            SweptMeasurement.AddSystemOptionRules(systemApplication.Resolver, systemDictionary, dut);
            systemDictionary.Add("ActiveDB", CreateActiveDatabase(systemDictionary, container));

            Instrument instrument = new Instrument(output, messages);
            ScpiTree tree = instrument.Tree;
            instrument.Application = CreateApplication(schema, systemDictionary, container, tree);
            tree.AddNodeToRoot(new ScpiNode("*RST",
                new ScpiCommand(null, new CommandUIAction(new Action(() => instrument.Application.Preset(true)), null, null)), null));
            tree.AddLxiMdnsNodes();
            tree.AddNetworkNodes();
            instrument.Application.Start();
            _running = instrument;
            return instrument;
        }

        /// <summary>
        /// The instrument's active database, over the hardware table and following the applications: its current
        /// center-frequency limits are the RF ones, or the external mixer's while the mixer is the input.
        /// </summary>
        private static ActiveDatabase CreateActiveDatabase(IDataDictionary systemDictionary, ApplicationContainer container)
        {
            ActiveDatabase adb = new InstrumentActiveDatabase(InstrumentServiceProvider.GetService<IPlatformDatabase>());
            adb.Initialize(container);
            IEnumParameter input = systemDictionary.SafeGet<IEnumParameter>("Input Port");
            Func<string, string, Func<double>> current =
                (rf, mixer) => () => (double)adb[SignalInput.ExternalMixer.Equals(input.Value) ? mixer : rf];
            adb.SubscribeToGlobalParameter(input, ActiveDatabase.NameStrings.CurrentCfHwClipMin,
                current(ActiveDatabase.NameStrings.RfCfHwClipMin, ActiveDatabase.NameStrings.ExmCfHwClipMin));
            adb.SubscribeToGlobalParameter(input, ActiveDatabase.NameStrings.CurrentCfHwClipMax,
                current(ActiveDatabase.NameStrings.RfCfHwClipMax, ActiveDatabase.NameStrings.ExmCfHwClipMax));
            return adb;
        }

        /// <summary>
        /// One active database for each instrument the start builds: ActiveDatabase.CreateActiveDatabase keeps one for
        /// the process, which would carry an earlier instrument's subscribers into the next.
        /// </summary>
        private class InstrumentActiveDatabase : ActiveDatabase
        {
            public InstrumentActiveDatabase(IPlatformDatabase pdb)
                : base(pdb)
            {
            }
        }

        /// <summary>
        /// Creates the SA application with its measurements, as the host loads it: attached to the system
        /// dictionary, initialized, its measurements sharing state before one is made current, preset at first
        /// loading, its power-on persistent values recalled, with its SCPI in the tree.
        /// </summary>
        private static ApplicationBase CreateApplication(ParameterSchema schema, IDataDictionary systemDictionary,
            ApplicationContainer container, ScpiTree tree)
        {
            XsaApplication app = new XsaApplication();
            app.Name = "SA";
            systemDictionary.Add(app.Name, app.DataDictionary);
            app.Initialize(new ApplicationInfo(app.Name, "SA"), null);
            schema.Fill("application", app.DataDictionary);

            SweptMeasurement swept = new SweptMeasurement("Swept SA", "SANalyzer", app, schema);
            app.AddMeasurement(swept);
            app.AddMeasurement(new SweptMeasurement("Log Plot", "LPLot", app, schema));
            app.AddMeasurement(new VirtualMeasurement("Virtual", app, swept, new MeasConfig()));
            app.CurrentMeasurement = swept;
            app.DefaultMeasurement = swept;
            app.PostInitialize();
            container.Add(app.Name, app);
            container.CurrentApplication = app;
            InstrumentServiceProvider.GetService<IVirtualViewManager>().Update();

            ((IHostedApplication)app).CreateScpi(tree);
            new CalcDataCompPeak(6, false, app).AddScpi(tree);
            CalcClimitsFail climits = new CalcClimitsFail(app);
            climits.InitializeDataObject();
            climits.AddScpi(tree);
            app.PresetAtFirstLoading();
            app.LoadPonPersistents();
            return app;
        }
    }

    /// <summary>The running program as the start wires it: SCPI tree and parser, life cycle, services.</summary>
    public class Instrument
    {
        private readonly TextWriter _output;
        private readonly ScpiParser _parser;

        public Instrument(TextWriter output, MessageService messages)
        {
            _output = output;
            Tree = new ScpiTree();
            _parser = new ScpiParser(Tree);
            _parser.Error += PrintError;
            messages.ErrorPosted += PrintError;
            HostUI = new ConsoleHostUI(this);
            LifeCycle = new ConsoleHostLifeCycle(HostUI);
        }

        public ScpiTree Tree { get; private set; }
        public ApplicationBase Application { get; internal set; }
        public ConsoleHostUI HostUI { get; private set; }
        public HostLifeCycleAppOnly LifeCycle { get; private set; }

        /// <summary>
        /// Runs one line of SCPI as one user action, which can be undone, and prints each query's reply on a line of
        /// its own.
        /// </summary>
        public IList<string> Execute(string line)
        {
            UndoRedoManager undo = (UndoRedoManager)InstrumentServiceProvider.GetService<IUndoRedoManager>();
            undo.Begin(new UndoRedoItem(line, Application.CurrentMeasurement, () => line));
            IList<string> replies;
            try
            {
                replies = _parser.Execute(line);
            }
            finally
            {
                undo.End();
            }
            foreach (string reply in replies)
            {
                _output.WriteLine(reply);
            }
            return replies;
        }

        /// <summary>Exits through the host life cycle; true when the exit completed.</summary>
        public bool Exit()
        {
            LifeCycle.Exit();
            return LifeCycle.WaitForExitComplete(10000);
        }

        private void PrintError(int number, string text)
        {
            _output.WriteLine("ERROR {0},\"{1}\"", number, text);
        }
    }

    /// <summary>
    /// The console's life cycle: once the user interface has closed and the state is saved, the program's close is
    /// complete; a requested reboot or shutdown then goes to the power management, and the forced one, kept for a
    /// close that does not complete, is not needed.
    /// </summary>
    public class ConsoleHostLifeCycle : HostLifeCycleAppOnly
    {
        public ConsoleHostLifeCycle(IHostUI hostUI)
            : base(hostUI)
        {
        }

        public override void OnHostUIClosing(CancelEventArgs e)
        {
            base.OnHostUIClosing(e);
            if (SystemReboot)
            {
                PowerManagement.RebootSystem(PowerManagement.ShutdownForceFlag.ShutdownNormal);
            }
            else if (SystemShutdown)
            {
                PowerManagement.ShutdownSystem(PowerManagement.ShutdownForceFlag.ShutdownNormal);
            }
            _xSACloseCompleting.Set();
        }
    }

    /// <summary>The console's user interface: questions are asked on the console, closing ends the program.</summary>
    public class ConsoleHostUI : IHostUI
    {
        private readonly Instrument _instrument;

        public ConsoleHostUI(Instrument instrument)
        {
            _instrument = instrument;
        }

        public bool IsClosed { get; private set; }

        public void SafeClose()
        {
            if (IsClosed)
            {
                return;
            }
            CancelEventArgs e = new CancelEventArgs();
            _instrument.LifeCycle.OnHostUIClosing(e);
            IsClosed = !e.Cancel;
        }

        public bool ShowOkCancelMessage(string msg, string title)
        {
            Console.Error.Write("{0}: {1} [OK/Cancel] ", title, msg);
            string answer = Console.ReadLine();
            return answer != null && answer.Trim().StartsWith("o", StringComparison.OrdinalIgnoreCase);
        }
    }
}
