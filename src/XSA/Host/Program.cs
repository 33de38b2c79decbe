using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;

using Agilent.SA.Application;
using Agilent.SA.Components;
using Agilent.SA.InstInterfaces;
using Agilent.SA.Physics;
using Agilent.SA.PlatformDatabase;
using Agilent.SA.Utils;
using Agilent.SAPhysics;
using Keysight.Ccl.Api.UI.Scpi;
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

            Instrument instrument = Setup(signalFile, Console.Out);
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                instrument.Execute(line);
            }
            instrument.Exit();
            return 0;
        }

        /// <summary>Does the host's part of the start and returns the running instrument.</summary>
        public static Instrument Setup(string signalFile, TextWriter output)
        {
            InstrumentServiceProvider.Clear();
            ParameterSchema schema = ParameterSchema.Default;

            DataDictionary systemDictionary = new DataDictionary("System");
            schema.Fill("system", systemDictionary);
            systemDictionary.Add("PlatformDatabase", schema.Table("platform"));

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
            InstrumentServiceProvider.AddService<IPlatformDatabase>(new PlatformDatabase(schema.Table("platform")));
            InstrumentServiceProvider.AddService<IPhysicsStatusProvider>(new PhysicsStatusProvider());
            InstrumentServiceProvider.AddService<IPhysicsRequestFactories>(new PhysicsRequestFactories((string)schema.Table("platform")["External Sources"]));
            ScpiServer scpiServer = new ScpiServer();
            InstrumentServiceProvider.AddService<IScpiServer>(scpiServer);
            InstrumentServiceProvider.AddService<IScpiInfo>(scpiServer);
            InstrumentServiceProvider.AddService(new SignalReceiver(signalFile, (double)schema.Table("platform")["ReceiverNoiseFloor"]));

            Instrument instrument = new Instrument(output, messages);
            ScpiTree tree = instrument.Tree;
            instrument.Application = CreateApplication(schema, systemDictionary, container, tree);
            tree.AddLxiMdnsNodes();
            tree.AddNetworkNodes();
            instrument.Application.Start();
            return instrument;
        }

        /// <summary>
        /// Creates the SA application with its measurements, as the host loads it: attached to the system
        /// dictionary, initialized, preset at first loading, with its SCPI in the tree.
        /// </summary>
        private static ApplicationBase CreateApplication(ParameterSchema schema, IDataDictionary systemDictionary,
            ApplicationContainer container, ScpiTree tree)
        {
            ApplicationBase app = new ApplicationBase();
            app.Name = "SA";
            systemDictionary.Add(app.Name, app.DataDictionary);
            app.Initialize(new ApplicationInfo(app.Name, "SA"), null);
            schema.Fill("application", app.DataDictionary);

            SweptMeasurement swept = new SweptMeasurement("Swept SA", "SANalyzer", app, schema);
            app.AddMeasurement(swept);
            app.AddMeasurement(new SweptMeasurement("Log Plot", "LPLot", app, schema));
            app.AddMeasurement(new VirtualMeasurement("Virtual", app, swept, new MeasConfig()));
            app.DefaultMeasurement = swept;
            app.CurrentMeasurement = swept;
            app.PostInitialize();
            container.Add(app.Name, app);
            container.CurrentApplication = app;

            ((IHostedApplication)app).CreateScpi(tree);
            new CalcDataCompPeak(6, false, app).AddScpi(tree);
            CalcClimitsFail climits = new CalcClimitsFail(app);
            climits.InitializeDataObject();
            climits.AddScpi(tree);
            app.PresetAtFirstLoading();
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

        /// <summary>Runs one line of SCPI and prints each query's reply on a line of its own.</summary>
        public IList<string> Execute(string line)
        {
            IList<string> replies = _parser.Execute(line);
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
