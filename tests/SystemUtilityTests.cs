/*
 * Tests instrument utilities through their public entry points: LAN commands sent through a
 * freshly set up instrument, login and account checks, static event hubs, an installer settings
 * reader, call counting, event connection managers, step and knob provider snapshots, and the exit
 * path that saves state. Several tests touch static state (Console.In, account flags, static
 * events, the data root) and restore it in finally blocks or by unsubscribing, so later tests
 * start clean.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Agilent.SA.Application;
using Agilent.SA.IACUI;
using Agilent.SA.InstInterfaces;
using Agilent.SA.Serialize;
using Agilent.SA.Utils;
using FrameworkCore;
using Keysight.SA.Ccl.SystemManagement;
using Keysight.SA.Data;
using Xsa.Host;
using Xunit;

namespace Xsa.Tests
{
    public class SystemUtilityTests
    {
        [Fact]
        public void LanCommandsCheckAddressesAndReportWhatThisMachineLacks()
        {
            StringWriter output = new StringWriter();
            // The instrument writes query replies and error messages to this writer, so the whole
            // command exchange can be checked afterwards, one line per reply.
            Instrument instrument = Program.Setup(null, output);

            // Each command produces exactly one output line. Both address commands are expected to
            // answer BadLanAddressFormat: the first has an octet above 255, and the second uses
            // the long-form keywords for the same command.
            instrument.Execute(":SYST:COMM:LAN:ADDR \"300.1.1.1\"");
            instrument.Execute(":SYSTem:COMMunicate:LAN:ADDRess \"127.0.0.1\"");
            instrument.Execute(":SYST:COMM:LAN:SMAS \"255.255.x.0\"");
            instrument.Execute(":SYST:COMM:LAN:HNAM?");
            // The hostname reply is quoted and compared with the local DNS name. The MAC query is
            // matched only by its -200 prefix, because its message text depends on the machine,
            // while the DHCP query has a fixed message.
            instrument.Execute(":SYST:COMM:LAN:MAC?");
            instrument.Execute(":SYST:COMM:LAN:DHCP?");

            string[] lines = output.ToString().TrimEnd().Split('\n').Trim();
            Assert.Equal(new[] { "ERROR -224,\"BadLanAddressFormat\"", "ERROR -224,\"BadLanAddressFormat\"",
                "ERROR -224,\"BadLanSubnetMask\"", "\"" + System.Net.Dns.GetHostName() + "\"" }, lines.Take(4));
            Assert.StartsWith("ERROR -200,", lines[4]);
            Assert.Equal("ERROR -200,\"LanAddressDataNotAvailable\"", lines[5]);
        }

        [Fact]
        public void LoginDialogChecksTheCodeTable()
        {
            Program.Setup(null, new StringWriter());
            TextReader input = Console.In;
            // Successive property reads below take their login answers from these queued lines, in
            // order.
            Console.SetIn(new StringReader("fieldtech\nwrong\nSAService\n<SERVICE-CODE>\n"));
            try
            {
                // Two calls are expected to fail and the next to succeed. The fourth read is
                // expected to still report success.
                Assert.False(Account.Authorize);
                Assert.False(Account.AuthorizeWithLogin);
                Assert.True(Account.AuthorizeWithLogin);
                Assert.True(Account.AuthorizeWithLogin);
                // This failing validation is expected to drop the earlier authorization, so
                // IsAuthorized reads false afterwards.
                Assert.False(Account.ValidateUser("saservice", "<user-code>"));
                Assert.False(Account.IsAuthorized);
            }
            finally
            {
                // Console.In is process-wide, so it is restored even when an assertion fails.
                Console.SetIn(input);
            }
        }

        [Fact]
        public void AccountModesAuthorize()
        {
            // With both AccountUtils flags false, the guest login is refused. With both flags
            // true, the same call is accepted.
            Assert.False(Account.ValidateUser("guest", "<user-code>"));
            AccountUtils.IsAgilent = true;
            AccountUtils.IsService = true;
            try
            {
                Assert.True(Account.ValidateUser("guest", "<user-code>"));
                Assert.True(Account.Authorize);
                Assert.False(Account.IsFactory);
            }
            finally
            {
                // Account state is static. The flags are reset, and the account is validated with
                // nulls so that later tests see the refused, unauthorized state shown in the login
                // test.
                AccountUtils.IsAgilent = false;
                AccountUtils.IsService = false;
                Account.ValidateUser(null, null);
            }
        }

        [Fact]
        public void EventLogEventsReachTheirSubscribers()
        {
            string log = "";
            EventHandler clear = (s, e) => log += "C", active = (s, e) => log += "A", focus = (s, e) => log += "F";
            LxiEventLogEvents.ClearEventLog += clear;
            LxiEventLogEvents.ActiveFunctionSelected += active;
            LxiEventLogEvents.LogFocused += focus;

            // Events are raised in a different order from the subscriptions, so "FCA" proves that
            // each raise reaches only its own handler, at the moment it is raised.
            LxiEventLogEvents.RaiseLogFocused();
            LxiEventLogEvents.RaiseEventLogClear();
            LxiEventLogEvents.RaiseActiveFunction();

            // Static events would otherwise keep these handlers alive for other tests.
            LxiEventLogEvents.ClearEventLog -= clear;
            LxiEventLogEvents.ActiveFunctionSelected -= active;
            LxiEventLogEvents.LogFocused -= focus;
            Assert.Equal("FCA", log);
        }

        [Fact]
        public void InstallerSettingsComeFromTheConfigFile()
        {
            string file = Path.GetTempFileName();
            // Only the CFGnumber and Slots keys are written. Missing keys and missing files must
            // both read as an empty string rather than throw.
            File.WriteAllText(file, "<configuration><assemblySettings><add key=\"CFGnumber\" value=\"1KB1F00055-1B334\"/>"
                + "<add key=\"Slots\" value=\"12\"/></assemblySettings></configuration>");
            try
            {
                AssemblySettings settings = new AssemblySettings(file);

                Assert.Equal("1KB1F00055-1B334", settings["CFGnumber"]);
                Assert.Equal(12, settings.GetInt("Slots"));
                Assert.Equal("", settings["VersionNumber"]);
                Assert.Equal("", new AssemblySettings(file + ".missing")["CFGnumber"]);
                // The assembly-based constructor is expected to report ApplicationVersion as the
                // assembly's own version.
                Assert.Equal(typeof(Program).Assembly.GetName().Version.ToString(),
                    new AssemblySettings(typeof(Program).Assembly)["ApplicationVersion"]);
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void TestAidCountsHitsPerMethodAndReportsThem()
        {
            List<string> registered = new List<string>();
            // The sender is the per-method CalledInfo, so each event carries that method's running
            // count: 1 and 2 for Sweep, then 1 for Preset.
            EventHandler handler = (s, e) => registered.Add(((TestAid.CalledInfo)s).Method + "=" + ((TestAid.CalledInfo)s).HitCount);
            TestAid.MethodRegistered += handler;
            TestAid.RegisterMethodCall("Sweep");
            TestAid.RegisterMethodCall("Sweep");
            TestAid.RegisterMethodCall("Preset");
            TestAid.MethodRegistered -= handler;

            Assert.Equal(new[] { "Sweep=1", "Sweep=2", "Preset=1" }, registered);
            // The report starts with a heading built from the test assembly's file name and lists
            // the methods in the order they were first registered.
            Assert.Contains("#### Xsa.Tests.dll ####\n\nSweep called : 2 times\nPreset called : 1 times\n", TestAid.GetMessages());
            // A method that was never registered reports zero hits rather than failing.
            Assert.Equal(0, TestAid.GetCalledInfo("Restart").HitCount);
        }

        [Fact]
        public void ConnectionActionsRunOncePerTransition()
        {
            string log = "";
            // The two actions run only on a real state change: connect, disconnect, connect, then
            // Dispose disconnects. Trace: C, second Connect ignored, D, second Disconnect ignored,
            // C, D from Dispose, and the Connect after disposal does nothing, giving "CDCD".
            SingleEventConnectionManager manager = new SingleEventConnectionManager(() => log += "C", () => log += "D");

            manager.Connect();
            manager.Connect();
            manager.Disconnect();
            manager.Disconnect();
            manager.Connect();
            manager.Dispose();
            manager.Connect();

            Assert.Equal("CDCD", log);
        }

        [Fact]
        public void AHandlerAddedWhileConnectedIsBoundAtOnce()
        {
            EventConnectionManager manager = new EventConnectionManager();
            BooleanParameter p = new BooleanParameter();
            int calls = 0;
            // Events are connected before the handler is added, so Add must bind the handler by
            // event name at once, with no second ConnectEvents call.
            manager.ConnectEvents();

            manager.Add(p, (s, e) => calls++, "EnabledChanged");
            p.Enabled = false;

            Assert.Equal(1, calls);
        }

        /// <summary>
        /// Empty implementer whose instances serve only as distinct identities for Assert.Same.
        /// </summary>
        private class Steps : INumericStepProvider
        {
        }

        [Fact]
        public void StepAndKnobProvidersAreKeptAndRestored()
        {
            Steps step = new Steps(), knob = new Steps();
            IntParameter span = new IntParameter { StepProvider = step, RpgProvider = knob };
            IntParameterArray points = new IntParameterArray(2);
            points[1].StepProvider = step;
            // The snapshots record the providers at construction time: span's step and knob
            // providers, and the point array's per-element step providers.
            StepRPGProviderInfo spanProviders = new StepRPGProviderInfo(span);
            StepRPGProviderInfo pointProviders = new StepRPGProviderInfo(points);
            span.StepProvider = span.RpgProvider = null;
            points[1].StepProvider = knob;

            spanProviders.RecallStepRPGProvider(span);
            pointProviders.RecallStepRPGProvider(points);
            // Recalling a snapshot taken from a two-element array is expected to leave a
            // three-element array's providers as they are.
            IntParameterArray larger = new IntParameterArray(3);
            larger[1].StepProvider = knob;
            pointProviders.RecallStepRPGProvider(larger);

            Assert.Same(step, span.StepProvider);
            Assert.Same(knob, span.RpgProvider);
            Assert.Same(step, points[1].StepProvider);
            Assert.Same(knob, larger[1].StepProvider);
        }

        [Fact]
        public void ClosingSavesThePowerDownStateAndPassesARebootOn()
        {
            // A random folder under the temp path keeps the saved state files away from real data,
            // and the finally block deletes it.
            SaveRecallHelper.DataRoot = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            try
            {
                Instrument instrument = Program.Setup(null, new StringWriter());
                IDataDictionary system = InstrumentServiceProvider.GetService<ISystemApplication>().DataDictionary;
                // Each parameter has a different save-recall type, and each is expected in a
                // different file: power-on persistent in the PonPersistentFile, setting in the
                // power-on settings file, and the untyped one under "System" in the last-state
                // file.
                system.Add("Theme", new IntParameter { Value = 2, SaveRecallType = SaveRecallType.PowerOnPersistent });
                system.Add("Power On", new IntParameter { Value = 1, SaveRecallType = SaveRecallType.Setting });
                system.Add("Points", new IntParameter { Value = 1001 });
                instrument.LifeCycle.SystemReboot = true;
                instrument.LifeCycle.SystemShutdownForced = true;
                // The count taken before Exit means only the requests made by this exit are
                // compared.
                int requests = PowerManagement.Requests.Count;

                Assert.True(instrument.Exit());

                // With both reboot and forced shutdown set, Exit is expected to issue a single
                // request, "Reboot ShutdownNormal".
                Assert.Equal(new[] { "Reboot ShutdownNormal" }, PowerManagement.Requests.Skip(requests));
                string folder = StateManager.SystemStateDirectory;
                Assert.Equal(2, SerializeService.Recall(Path.Combine(folder, SaveRecallHelper.PonPersistentFile))["Theme"]);
                Assert.Equal(1, SerializeService.Recall(Path.Combine(folder, StateManager.PowerOnSettingsFile))["Power On"]);
                Assert.Equal(1001, ((System.Collections.Hashtable)SerializeService.Recall(Path.Combine(folder, StateManager.LastStateFile))["System"])["Points"]);
            }
            finally
            {
                Directory.Delete(SaveRecallHelper.DataRoot, true);
            }
        }
    }
}
