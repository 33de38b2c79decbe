/*
 * Starts the program with Program.Setup on a StringWriter and checks its answers at the command
 * interface, how its services share state, how feature SCPI commands hang on its tree, and how it
 * exits. The assembly attribute runs every test here one after another, since the program's
 * services live for the whole process. LineExtensions splits captured output into lines without
 * trailing carriage returns and picks out the ERROR lines.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using Agilent.SA.InstInterfaces;
using Agilent.SA.PlatformDatabase;
using Keysight.Ccl.Api.UI.Scpi;
using Keysight.Ccl.Api.UI.UIAdapters;
using Xunit;

// The program's services are process-wide, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Xsa.Tests
{
    public class StartTests
    {
        [Fact]
        public void LxiMdnsCommandsAtTheConsole()
        {
            StringWriter output = new StringWriter();
            // Setup writes answers and errors to output, one line each.
            Xsa.Host.Instrument instrument = Xsa.Host.Program.Setup(null, output);

            // Queries answer in order: the desired name quoted, 0 for the disabled state, an
            // undefined header error naming the unknown header, then the service name, here equal
            // to the desired name.
            instrument.Execute(":LXI:MDNS:SNAMe:DESired \"bench 7\"");
            instrument.Execute(":LXI:MDNS:SNAMe:DESired?");
            instrument.Execute(":LXI:MDNS:ENAB OFF");
            instrument.Execute(":LXI:MDNS:ENAB?");
            instrument.Execute(":LXI:MDNS:BOGus");
            instrument.Execute(":LXI:MDNS:SNAMe?");

            Assert.Equal(new[] { "\"bench 7\"", "0", "ERROR -113,\"Undefined header;:LXI:MDNS:BOGus\"", "\"bench 7\"" },
                output.ToString().TrimEnd().Split('\n').Trim());
            // Turns mDNS back on, as the setting stays in the process-wide services after this
            // test.
            instrument.Execute(":LXI:MDNS:ENAB ON");
        }

        [Fact]
        public void TheViewsAnswerFromTheStart()
        {
            Xsa.Host.Instrument instrument = Xsa.Host.Program.Setup(null, new StringWriter());

            // Execute also returns the answers as an array; the view catalog holds only the Normal
            // view.
            Assert.Equal(new[] { "\"Normal\"" }, instrument.Execute(":DISP:VIEW:ADV:CAT?"));
        }

        [Fact]
        public void TheInstrumentHasOneHardwareTable()
        {
            Xsa.Host.Program.Setup(null, new StringWriter());
            IDataDictionary system = InstrumentServiceProvider.GetService<ISystemDataService>().DataDictionary;

            // Writing into the system dictionary's PlatformDatabase table is visible through the
            // IPlatformDatabase service, so both read the same table.
            system.SafeGet<Hashtable>("PlatformDatabase")["IsEmbeddedMpa"] = true;

            Assert.Equal(true, InstrumentServiceProvider.GetService<IPlatformDatabase>()["IsEmbeddedMpa"]);
        }

        /// <summary>
        /// Exposes the protected AddSimpleParameterlessCommand of the framework's builder, so a
        /// test can hang commands on the program's SCPI tree.
        /// </summary>
        private class FeatureBuilder : Keysight.Ccl.Api.ApplicationFramework.FeatureScpiBuilder
        {
            public FeatureBuilder(ScpiTree tree)
                : base(tree, null)
            {
            }

            public void Add(string scpiCommand, Action action)
            {
                AddSimpleParameterlessCommand(scpiCommand, new CommandUIAction(action));
            }
        }

        [Fact]
        public void FeatureCommandsHangBelowTheirAnchorsWithAliasesOrALeadingColon()
        {
            StringWriter output = new StringWriter();
            Xsa.Host.Instrument instrument = Xsa.Host.Program.Setup(null, output);
            FeatureBuilder builder = new FeatureBuilder(instrument.Tree);
            int runs = 0;

            // A leading colon hangs TESTa at the root, and its short form TEST runs it; |
            // separates aliases at each level, so FEAT3:LEV and FEAT:LEV2 reach the two FEATure
            // commands, and each of the four runs once with no ERROR line.
            builder.Add(":TESTa", () => runs++);
            builder.Add("CALCulate|CALC2:FIRSt", () => runs++);
            builder.Add("FEATure|FEAT2|FEAT3:LEVel|LEV2:ONE", () => runs++);
            builder.Add("FEATure|FEAT2|FEAT3:LEVel|LEV2:TWO", () => runs++);
            instrument.Execute(":TEST;:CALC:FIRS;:FEAT3:LEV:ONE;:FEAT:LEV2:TWO");

            Assert.Empty(output.Errors());
            Assert.Equal(4, runs);
        }

        [Fact]
        public void EndOfInputExitsThroughTheHostLifeCycle()
        {
            // Points save/recall at a new random temporary folder, which the test deletes with its
            // contents; Directory.Delete throws if the folder is missing, so the test also expects
            // Exit to have created it.
            Agilent.SA.Utils.SaveRecallHelper.DataRoot = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Xsa.Host.Instrument instrument = Xsa.Host.Program.Setup(null, new StringWriter());

            // Exit reports success and leaves the life cycle exiting and the host UI closed.
            Assert.True(instrument.Exit());
            Directory.Delete(Agilent.SA.Utils.SaveRecallHelper.DataRoot, true);

            Assert.True(instrument.LifeCycle.IsExiting);
            Assert.True(instrument.HostUI.IsClosed);
        }

        [Fact]
        public void OneSetOfTheHostsSleepWaitEventReleasesOneWaitOnly()
        {
            // Starts unsignalled; one Set lets the first WaitOne through, and a zero-timeout wait
            // right after finds it reset.
            Xsa.Host.Services.AutoResetEventSleepWait signal = new Xsa.Host.Services.AutoResetEventSleepWait(false);
            signal.Set();

            Assert.True(signal.WaitOne());
            Assert.False(signal.WaitOne(0));
        }
    }

    internal static class LineExtensions
    {
        /// <summary>The ERROR lines the program printed.</summary>
        public static string[] Errors(this StringWriter output)
        {
            // Splits on \n, strips a trailing \r from each line and keeps lines that begin with
            // ERROR, in printed order.
            return output.ToString().Split('\n').Trim().Where(l => l.StartsWith("ERROR")).ToArray();
        }

        public static string[] Trim(this string[] lines)
        {
            // Changes the array in place and returns the same array, so callers chain it straight
            // after Split.
            for (int i = 0; i < lines.Length; i++)
            {
                lines[i] = lines[i].TrimEnd('\r');
            }
            return lines;
        }
    }
}
