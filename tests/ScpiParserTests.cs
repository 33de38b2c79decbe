using System;
using System.Collections.Generic;
using Keysight.Ccl.Api;
using Keysight.Ccl.Api.UI;
using Keysight.Ccl.Api.UI.Scpi;
using Keysight.Ccl.Api.UI.UIAdapters;
using Xunit;

namespace Xsa.Tests
{
    public class ScpiParserTests
    {
        public enum Detector
        {
            [ScpiName("AVERage")]
            Average,

            [ScpiName("POSitive")]
            Peak,
        }

        private delegate void OutHandler(out string value);

        private readonly ScpiTree _tree = new ScpiTree();
        private readonly ScpiParser _parser;
        private readonly List<string> _errors = new List<string>();
        private double _frequency;

        public ScpiParserTests()
        {
            _parser = new ScpiParser(_tree);
            _parser.Error += (number, text) => _errors.Add(number + "," + text);

            // [:SENSe]:FREQuency <number>, FREQuency?
            var element = new DoubleDataElement(0, AccuracyFactory.Relative(10));
            var frequency = new DecimalNumericParameter(element);
            _tree.AddNodeToRoot("[:SENSe]").AddChild("FREQuency",
                new ScpiCommand(new ScpiParameter[] { frequency }, new CommandUIAction(new Action<double>(f => _frequency = f), null, element)),
                new ScpiQuery(null, new QueryUIAction(new Func<double>(() => _frequency), element), frequency));
        }

        private static ScpiQuery Query<T>(Func<T> handler, DataElement element, ScpiParameter output)
        {
            return new ScpiQuery(null, new QueryUIAction(handler, element), output);
        }

        [Fact]
        public void MnemonicsMatchInShortOrLongFormAndAnyCase()
        {
            IList<string> replies = _parser.Execute(":SENSe:FREQuency 2.5e9;:sens:freq?;:SENSE:FREQUENCY?");

            Assert.Equal(new[] { "2500000000", "2500000000" }, replies);
            Assert.Empty(_errors);
        }

        [Fact]
        public void OptionalNodesMayBeLeftOutInTheMiddleAndAtTheEnd()
        {
            int started = 0;
            _tree.AddNodeToRoot("INITiate").AddChild("[IMMediate]", new ScpiCommand(null, new CommandUIAction(new Action(() => started++))), null);

            IList<string> replies = _parser.Execute(":FREQ 10 MHZ;:FREQ?;:INIT;:INIT:IMM");

            Assert.Equal(new[] { "10000000" }, replies);
            Assert.Equal(2, started);
        }

        [Fact]
        public void AliasesNameTheSameNode()
        {
            var state = new BoolParameter(new BooleanDataElement(false));
            var display = _tree.AddNodeToRoot("DISPlay|DISP2");
            display.AddMnemonic("SCReen");
            display.AddChild("ENABle", null, Query(() => true, state.DataElement, state));

            Assert.Equal(new[] { "1", "1", "1" }, _parser.Execute(":DISP:ENAB?;:DISP2:ENAB?;:SCR:ENAB?"));
        }

        [Fact]
        public void NumericSuffixIsHandedToTheDelegateAndDefaultsToOne()
        {
            var suffix = new NumericSuffixDataElement(1, 4);
            var reply = new IntDataElement(0);
            var data = _tree.AddNodeToRoot("CALCulate").AddChild("DATA", null,
                new ScpiQuery(null, new QueryUIAction(new Func<int, int>(n => n * 10), reply, suffix), new ScpiNumericParameter<int>(reply)));
            data.NumericSuffix = suffix;

            Assert.Equal(new[] { "30", "10" }, _parser.Execute(":CALC:DATA3?;:CALC:DATA?;:CALC:DATA5?"));
            Assert.Equal(new[] { "-114,Header suffix out of range" }, _errors);
        }

        [Fact]
        public void CommaSeparatedParametersIncludingAQuotedStringReachTheDelegateInOrder()
        {
            var label = new StringParameter(new StringDataElement(string.Empty));
            var countElement = new IntDataElement(0);
            var count = new DecimalNumericParameter<int>(countElement);
            var detector = new EnumParameter(new EnumDataElement(Detector.Average));
            string received = null;
            var action = new CommandUIAction(new Action<string, int, Detector>((l, c, d) => received = l + "|" + c + "|" + d),
                null, label.DataElement, countElement, detector.DataElement);
            _tree.Root.AddChild("LABel", new ScpiCommand(new ScpiParameter[] { label, count, detector }, action), null);

            _parser.Execute(":LAB \"a, b; \"\"c\"\"\", 6.6, pos");

            Assert.Equal("a, b; \"c\"|7|Peak", received);
            Assert.Empty(_errors);
        }

        [Fact]
        public void QueryRepliesAreFormattedByType()
        {
            var root = _tree.Root;
            var flag = new BoolParameter(new BooleanDataElement(true));
            root.AddChild("BOOL", null, Query(() => false, flag.DataElement, flag));
            var number = new IntDataElement(0);
            root.AddChild("INT", null, Query(() => -42, number, new ScpiNumericParameter<int>(number)));
            var real = new DoubleDataElement(0, AccuracyFactory.Relative(10));
            root.AddChild("DOUBle", null, Query(() => 0.1, real, new DecimalNumericParameter(real)));
            var text = new StringParameter(new StringDataElement(string.Empty));
            root.AddChild("STRing", null, Query(() => "say \"hi\"", text.DataElement, text));
            var detector = new EnumParameter(new EnumDataElement(Detector.Average));
            root.AddChild("ENUM", null, Query(() => Detector.Peak, detector.DataElement, detector));
            var list = new ListParameter(new ListDataElement(new ListValue(new double[0])));
            root.AddChild("LIST", null, Query(() => new ListValue(new[] { 1.5, -2.0 }), list.DataElement, list));

            IList<string> replies = _parser.Execute("BOOL?;:INT?;:DOUB?;:STR?;:ENUM?;:LIST?");

            Assert.Equal(new[] { "0", "-42", "0.1", "\"say \"\"hi\"\"\"", "POS", "1.5,-2" }, replies);
        }

        [Fact]
        public void OutParameterOfTheDelegateIsTheReply()
        {
            var views = new StringDataElement(string.Empty, 0, (NumericConstraint)1024);
            var action = new QueryUIAction(new OutHandler((out string v) => v = "Normal,Zoom"), null, views);
            _tree.Root.AddChild("CATalog", null, new ScpiQuery(null, action, new StringParameter(views)));

            Assert.Equal(new[] { "\"Normal,Zoom\"" }, _parser.Execute(":CAT?"));
        }

        [Fact]
        public void HeaderWithoutParentStartsAtTheParentOfThePreviousHeader()
        {
            var delay = new DoubleDataElement(0, AccuracyFactory.Relative(10));
            var parameter = new DecimalNumericParameter(delay);
            _tree.AddNodeToRoot("TRIGger").AddChild("DELay", new ScpiCommand(new ScpiParameter[] { parameter }, CommandUIAction.Empty),
                new ScpiQuery(null, QueryUIAction.Empty, parameter));
            _tree.Root.AddChild("*RST", new ScpiCommand(null, new CommandUIAction(new Action(() => delay.Value = 0.0))), null);

            Assert.Equal(new[] { "7", "0" }, _parser.Execute(":TRIG:DEL 7;DEL?;*RST;DEL?"));
            Assert.Empty(_errors);
        }

        [Fact]
        public void UndefinedHeaderIsReportedAndTheParserGoesOn()
        {
            IList<string> replies = _parser.Execute(":SENS:BOGus 1;:SENS:FREQ 5;FREQ?");

            Assert.Equal(new[] { "5" }, replies);
            Assert.Equal(new[] { "-113,Undefined header;:SENS:BOGus" }, _errors);
        }

        [Fact]
        public void MissingExtraAndBadParametersAreErrors()
        {
            _parser.Execute(":FREQ;:FREQ 1,2;:FREQ abc;:FREQ 3 PARSEC");

            Assert.Equal(new[] { -109, -108, -104, -131 }, _errors.ConvertAll(e => int.Parse(e.Split(',')[0])));
            Assert.Equal(0, _frequency);
        }

        [Fact]
        public void HandlerExceptionsBecomeErrors()
        {
            _tree.Root.AddChild("OPTion", new ScpiCommand(null, new CommandUIAction(new Action(() =>
            {
                throw new InstrumentException(ScpiStatusNumber.SettingsConflict, new Exception("Option not available"));
            }))), null);
            _tree.Root.AddChild("FAIL", new ScpiCommand(null, new CommandUIAction(new Action(() =>
            {
                throw new InvalidOperationException("boom");
            }))), null);

            _parser.Execute(":OPT;:FAIL");

            Assert.Equal(new[] { "-221,Option not available", "-200,Execution error;boom" }, _errors);
        }

        [Fact]
        public void LxiMdnsDesiredServiceNameIsPunycoded()
        {
            Keysight.Ccl.Api.Lxi.ScpiCommands.LxiMdnsCommands.AddLxiMdnsNodes(_tree);
            try
            {
                Assert.Equal(new[] { "\"xn--prfstand-75a\"" }, _parser.Execute(":LXI:MDNS:SNAM:DES 'Prüfstand';DES?"));
            }
            finally
            {
                FrameworkCore.Lxi.MdnsMediatorShim.Dispose();
            }
        }
    }
}
