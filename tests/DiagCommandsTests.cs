/*
 * Sends diagnostic SCPI commands through the program that Setup builds. The tests check the trace
 * switches those commands set, the measurement cycle count, and the call made on the physics
 * status provider.
 */
using System.Diagnostics;
using System.IO;
using Agilent.SA.Application;
using Agilent.SA.InstInterfaces;
using Agilent.SA.StateMachine;
using Xunit;

namespace Xsa.Tests
{
    public class DiagCommandsTests
    {
        private readonly StringWriter _output = new StringWriter();
        private readonly Xsa.Host.Instrument _instrument;

        public DiagCommandsTests()
        {
            _instrument = Xsa.Host.Program.Setup(null, _output);
        }

        /// <summary>
        /// Maps a node to its trace switch; any other node, including "MSM", gets the state
        /// machine's switch.
        /// </summary>
        private static TraceSwitch Switch(string node)
        {
            switch (node)
            {
                case "MAC": return Agilent.SA.MAC.Diagnostics.TraceSwitch;
                case "APP": return ApplicationBase.DebugSwitch;
                case "MEAS": return MeasurementBase._debug;
                default: return MeasStateMachine.m_debug;
            }
        }

        /// <summary>
        /// The cases mix long and short mnemonics, with and without LEVel. The query answers with
        /// the short level name, and that answer is also the only text written to _output.
        /// </summary>
        [Theory]
        [InlineData("MAC", ":DIAGnostic:TRACe:LEVel:MAC WARNing", "WARN", TraceLevel.Warning)]
        [InlineData("APP", ":DIAG:TRAC:LEV:APP INF", "INF", TraceLevel.Info)]
        [InlineData("MEAS", ":DIAG:TRAC:MEAS VERB", "VERB", TraceLevel.Verbose)]
        [InlineData("MSM", ":DIAG:TRAC:MSM ERRor", "ERR", TraceLevel.Error)]
        public void TraceLevelCommandSetsTheSwitchAndItsQueryAnswersTheLevel(string node, string command, string reply, TraceLevel level)
        {
            _instrument.Execute(command);
            TraceLevel set = Switch(node).Level;
            string answer = _instrument.Execute(":DIAG:TRAC:" + node + "?")[0];
            // These switches are static fields, so each test sets its switch back to Off to keep
            // the level from carrying into other tests.
            _instrument.Execute(":DIAG:TRAC:" + node + " OFF");

            Assert.Equal(level, set);
            Assert.Equal(reply, answer);
            Assert.Equal(TraceLevel.Off, Switch(node).Level);
            Assert.Equal(reply, _output.ToString().Trim());
        }

        [Fact]
        public void CyclesCommandAndQuery()
        {
            _instrument.Execute(":DIAG:CYCL 5");

            Assert.Equal(new[] { "5" }, _instrument.Execute(":DIAGnostic:CYCLes?"));
            Assert.Equal(5, _instrument.Application.DiagCommands.MeasCycles.Value);
        }

        [Fact]
        public void PhysicsStatusAsksTheProviderForAnUpdate()
        {
            PhysicsStatusProvider provider = (PhysicsStatusProvider)InstrumentServiceProvider.GetService<IPhysicsStatusProvider>();

            _instrument.Execute(":DIAG:PHYS:STAT");

            // The command makes exactly one ProcessDataCalls call and writes nothing to the
            // output.
            Assert.Equal(1, provider.ProcessDataCalls);
            Assert.Equal(string.Empty, _output.ToString());
        }
    }
}
