// Stands in for the Keysight CCL SCPI server (namespace Keysight.Ccl.Api.UI.Scpi): the SCPI tree and its
// nodes, numeric suffixes, commands, queries and parameters, and the parser that runs SCPI text against the tree.
// The namespaces Keysight.Ccl.Api.UI.Scpi.Nodes and .Parameters are only imported by the callers.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using Keysight.Ccl.Api.UI.UIAdapters;

namespace Keysight.Ccl.Api.UI.Scpi.Nodes
{
}

namespace Keysight.Ccl.Api.UI.Scpi.Parameters
{
}

namespace Keysight.Ccl.Api.UI.Scpi
{
    /// <summary>
    /// A tree of SCPI nodes below a nameless root.
    /// </summary>
    public class ScpiTree
    {
        public ScpiTree()
        {
            Root = new ScpiNode(string.Empty);
        }

        public ScpiNode Root { get; private set; }

        public ScpiNode AddNodeToRoot(ScpiNode node)
        {
            return Root.AddChild(node);
        }

        public ScpiNode AddNodeToRoot(string name, params ScpiParameter[] parameters)
        {
            return Root.AddChild(name, parameters);
        }

        /// <summary>
        /// Follows a path of mnemonics ("DISPlay:WINDow") from the root; brackets of optional nodes are
        /// ignored. Returns null when a node is missing.
        /// </summary>
        public ScpiNode FindNode(string path)
        {
            ScpiNode node = Root;
            string[] names = path.Replace("[", string.Empty).Replace("]", string.Empty)
                .Split(new[] { ':' }, StringSplitOptions.RemoveEmptyEntries);
            foreach (string name in names)
            {
                node = node.FindChild(name);
                if (node == null)
                {
                    return null;
                }
            }
            return node;
        }
    }

    /// <summary>
    /// A SCPI node. Its name is a mnemonic in mixed case ("SNAMe"), may list aliases ("DISPlay|DISP2") and
    /// is optional when written in brackets ("[RESolved]", "[:SENSe]").
    /// </summary>
    public class ScpiNode
    {
        private readonly List<string> _mnemonics = new List<string>();
        private readonly List<ScpiNode> _children = new List<ScpiNode>();

        /// <summary>
        /// A node without command or query. The callers pass no parameters or null; what CCL does with node
        /// parameters is not known here, so none are taken.
        /// </summary>
        public ScpiNode(string name, params ScpiParameter[] parameters)
            : this(name, (ScpiCommand)null, (ScpiQuery)null)
        {
            if (parameters != null && parameters.Any(p => p != null))
            {
                throw new ArgumentException("A node takes its parameters through its command or query.", "parameters");
            }
        }

        public ScpiNode(string name, ScpiCommand command, ScpiQuery query)
        {
            if (name == null)
            {
                throw new ArgumentNullException("name");
            }
            string text = name.Trim();
            IsOptional = text.StartsWith("[", StringComparison.Ordinal) && text.EndsWith("]", StringComparison.Ordinal);
            if (IsOptional)
            {
                text = text.Substring(1, text.Length - 2);
            }
            _mnemonics.AddRange(text.TrimStart(':').Split('|'));
            Command = command;
            Query = query;
            CustomerVisible = true;
        }

        /// <summary>The numeric suffix the node takes (CALCulate:DATA2?); null when it takes none.</summary>
        public NumericSuffixDataElement NumericSuffix { get; set; }

        /// <summary>False for a node hidden from customers; it still runs.</summary>
        public bool CustomerVisible { get; set; }

        internal bool IsOptional { get; private set; }

        internal ScpiCommand Command { get; set; }

        internal ScpiQuery Query { get; set; }

        internal IList<ScpiNode> Children
        {
            get { return _children; }
        }

        /// <summary>Adds an alias mnemonic.</summary>
        public void AddMnemonic(string mnemonic)
        {
            _mnemonics.Add(mnemonic);
        }

        /// <summary>Adds the child and returns it.</summary>
        public ScpiNode AddChild(ScpiNode child)
        {
            if (child == null)
            {
                throw new ArgumentNullException("child");
            }
            _children.Add(child);
            return child;
        }

        public ScpiNode AddChild(string name, params ScpiParameter[] parameters)
        {
            return AddChild(new ScpiNode(name, parameters));
        }

        public ScpiNode AddChild(string name, ScpiCommand command, ScpiQuery query)
        {
            return AddChild(new ScpiNode(name, command, query));
        }

        /// <summary>The first child one of whose mnemonics the name gives in short or long form.</summary>
        public ScpiNode FindChild(string name)
        {
            string mnemonic = name.Replace("[", string.Empty).Replace("]", string.Empty).TrimStart(':');
            return _children.FirstOrDefault(child => child.Matches(mnemonic));
        }

        internal bool Matches(string text)
        {
            return _mnemonics.Any(mnemonic => ScpiText.Matches(text, mnemonic));
        }

        /// <summary>
        /// True when the header text names this node; a node with a NumericSuffix also takes the text
        /// followed by digits, which are handed back as the suffix (null when none is written).
        /// </summary>
        internal bool Matches(string text, out string suffix)
        {
            suffix = null;
            if (Matches(text))
            {
                return true;
            }
            if (NumericSuffix == null)
            {
                return false;
            }
            int digitsStart = text.Length;
            while (digitsStart > 0 && char.IsDigit(text[digitsStart - 1]))
            {
                digitsStart--;
            }
            if (digitsStart == text.Length || digitsStart == 0 || !Matches(text.Substring(0, digitsStart)))
            {
                return false;
            }
            suffix = text.Substring(digitsStart);
            return true;
        }
    }

    /// <summary>
    /// The numeric suffix of a node (CALCulate:DATA2?); the suffix left out is 1.
    /// </summary>
    public class NumericSuffixDataElement : DataElement
    {
        private readonly int _minimum;
        private readonly int _maximum;

        public NumericSuffixDataElement(int minimum, int maximum)
            : base(1)
        {
            _minimum = minimum;
            _maximum = maximum;
        }

        protected internal override object Parse(string text)
        {
            int suffix;
            if (!int.TryParse(text, NumberStyles.None, CultureInfo.InvariantCulture, out suffix)
                || suffix < _minimum || suffix > _maximum)
            {
                throw new InstrumentException(ScpiStatusNumber.HeaderSuffixOutOfRange, "Header suffix out of range");
            }
            return suffix;
        }
    }

    public class ScpiCommand
    {
        public ScpiCommand(ScpiParameter[] parameters, CommandUIAction action)
        {
            Parameters = parameters ?? new ScpiParameter[0];
            Action = action ?? CommandUIAction.Empty;
        }

        internal ScpiParameter[] Parameters { get; private set; }

        internal CommandUIAction Action { get; private set; }
    }

    /// <summary>
    /// A query: its inputs are read into their data elements, the action is called, and the reply is
    /// the outputs' data elements (or, without outputs, the action's return value).
    /// </summary>
    public class ScpiQuery
    {
        public ScpiQuery(ScpiParameter[] inputs, QueryUIAction action, params ScpiParameter[] outputs)
        {
            Inputs = inputs ?? new ScpiParameter[0];
            Action = action ?? QueryUIAction.Empty;
            Outputs = outputs ?? new ScpiParameter[0];
        }

        internal ScpiParameter[] Inputs { get; private set; }

        internal QueryUIAction Action { get; private set; }

        internal ScpiParameter[] Outputs { get; private set; }
    }

    /// <summary>
    /// The SCPI form of a value held in a data element: the element reads the parameter's text and
    /// formats its reply.
    /// </summary>
    public abstract class ScpiParameter
    {
        private readonly DataElement _element;

        protected ScpiParameter(DataElement element)
        {
            _element = element;
        }

        /// <summary>An optional parameter left out takes its element's initial value.</summary>
        public bool IsOptional { get; set; }

        internal virtual DataElement Element
        {
            get { return _element; }
        }

        /// <summary>True when the parameter takes the rest of the comma-separated parameters as a list.</summary>
        internal virtual bool TakesList
        {
            get { return false; }
        }

        protected internal virtual object Parse(string text)
        {
            return Element.Parse(text);
        }

        protected internal virtual string Format(object value)
        {
            return Element.Format(value);
        }
    }

    public class StringParameter : ScpiParameter
    {
        public StringParameter(StringDataElement element)
            : base(element)
        {
        }

        public StringDataElement DataElement
        {
            get { return (StringDataElement)Element; }
        }
    }

    public class BoolParameter : ScpiParameter
    {
        public BoolParameter(BooleanDataElement element)
            : base(element)
        {
        }

        public BooleanDataElement DataElement
        {
            get { return (BooleanDataElement)Element; }
        }
    }

    /// <summary>
    /// An enum parameter. It takes any DataElement because the data model hands its inner element as
    /// one; that element must be an EnumDataElement.
    /// </summary>
    public class EnumParameter : ScpiParameter
    {
        public EnumParameter(DataElement element)
            : base(element)
        {
            if (!(element is EnumDataElement))
            {
                throw new ArgumentException("An EnumParameter needs an EnumDataElement.", "element");
            }
        }

        public EnumDataElement DataElement
        {
            get { return (EnumDataElement)Element; }
        }
    }

    /// <summary>
    /// A numeric parameter; the element (IntDataElement or DoubleDataElement) sets the number type.
    /// </summary>
    public class ScpiNumericParameter : ScpiParameter
    {
        public ScpiNumericParameter(DataElement element)
            : base(element)
        {
        }

        /// <summary>
        /// The query FeatureScpiBuilder gives a numeric command that has no query action. The data
        /// elements here carry no limits, so it replies the element's current value.
        /// </summary>
        public ScpiQuery CreateMinMaxQuery()
        {
            return new ScpiQuery(null, QueryUIAction.Empty, this);
        }
    }

    /// <summary>A numeric parameter whose element holds a T.</summary>
    public class ScpiNumericParameter<T> : ScpiNumericParameter
    {
        public ScpiNumericParameter(DataElement element)
            : base(element)
        {
        }
    }

    public class DecimalNumericParameter : ScpiNumericParameter
    {
        public DecimalNumericParameter(DataElement element)
            : base(element)
        {
        }
    }

    public class DecimalNumericParameter<T> : ScpiNumericParameter<T>
    {
        public DecimalNumericParameter(DataElement element)
            : base(element)
        {
        }
    }

    /// <summary>
    /// The ON|OFF|1|0 parameter of an AUTO command, bound to the instrument's boolean setting.
    /// </summary>
    public class AutoParameter : ScpiParameter
    {
        /// <summary>The one caller passes true as second argument; its meaning in CCL is not known here.</summary>
        public AutoParameter(IScpiBoolean setting, bool flag)
            : base((DataElement)setting)
        {
        }
    }

    public enum ListResponseFormat
    {
        /// <summary>ASCII numbers, comma-separated.</summary>
        Ieee488ListNoProlog,

        /// <summary>An IEEE 488.2 definite-length block: #, digit count, byte count, binary elements.</summary>
        Ieee488ListWithProlog,
    }

    /// <summary>
    /// A list parameter: takes the rest of the parameters as a list and replies a list in the
    /// OutputFormat. Input is ASCII only; EnableAsciiListInput, EnableBlockInput and
    /// UseSadSingleDoublePatch are kept for the callers and change nothing here.
    /// </summary>
    public class ListParameter : ScpiParameter
    {
        public ListParameter(ListDataElement element)
            : base(element)
        {
            BlockElementType = typeof(double);
        }

        public ListDataElement DataElement
        {
            get { return (ListDataElement)Element; }
        }

        /// <summary>Byte order of block replies: little-endian when true, else big-endian.</summary>
        public bool DoLittleEndian { get; set; }

        public ListResponseFormat OutputFormat { get; set; }

        public bool EnableAsciiListInput { get; set; }

        public bool EnableBlockInput { get; set; }

        /// <summary>The binary type of each element of a block reply (float, double, int, short or byte).</summary>
        public Type BlockElementType { get; set; }

        public bool UseSadSingleDoublePatch { get; set; }

        /// <summary>Reads each element of the list, when set.</summary>
        public ScpiParameter InputParameter { get; set; }

        /// <summary>Formats each element of an ASCII reply, when set.</summary>
        public ScpiParameter OutputParameter { get; set; }

        internal override bool TakesList
        {
            get { return true; }
        }

        protected internal override object Parse(string text)
        {
            Func<string, object> readElement = InputParameter == null
                ? (Func<string, object>)(item => ScpiText.ParseNumber(item))
                : InputParameter.Parse;
            return ScpiText.ParseList(text, (ListValue)DataElement.Value, readElement);
        }

        protected internal override string Format(object value)
        {
            var list = (ListValue)value;
            if (OutputFormat == ListResponseFormat.Ieee488ListWithProlog)
            {
                return FormatBlock(list);
            }
            return string.Join(",", Enumerable.Range(0, list.Length)
                .Select(i => OutputParameter == null ? ScpiText.Format(list[i]) : OutputParameter.Format(list[i])));
        }

        /// <summary>The block as text, one char (0-255) per byte.</summary>
        private string FormatBlock(ListValue list)
        {
            var bytes = new List<byte>();
            for (int i = 0; i < list.Length; i++)
            {
                byte[] element = ToBytes(Convert.ChangeType(list[i], BlockElementType, CultureInfo.InvariantCulture));
                if (BitConverter.IsLittleEndian != DoLittleEndian)
                {
                    Array.Reverse(element);
                }
                bytes.AddRange(element);
            }
            string count = bytes.Count.ToString(CultureInfo.InvariantCulture);
            var block = new StringBuilder("#" + count.Length + count);
            foreach (byte b in bytes)
            {
                block.Append((char)b);
            }
            return block.ToString();
        }

        private static byte[] ToBytes(object element)
        {
            if (element is float)
            {
                return BitConverter.GetBytes((float)element);
            }
            if (element is double)
            {
                return BitConverter.GetBytes((double)element);
            }
            if (element is int)
            {
                return BitConverter.GetBytes((int)element);
            }
            if (element is short)
            {
                return BitConverter.GetBytes((short)element);
            }
            if (element is byte)
            {
                return new[] { (byte)element };
            }
            throw new InvalidOperationException("No block form for " + element.GetType().Name);
        }
    }

    /// <summary>
    /// The CCL SCPI status system; the callers only pass null.
    /// </summary>
    public class ScpiStatusSystem
    {
    }

    /// <summary>
    /// Runs SCPI text against a tree. Commands of a line are separated by ';'. A header starting with ':'
    /// starts at the root, others at the node above the previous header's last mnemonic; common commands
    /// (*RST) start at the root and leave that node as it is. Mnemonics match in short or long form in any
    /// case; optional nodes may be left out. Parameters follow the header after white space, separated by
    /// commas. Errors are raised through Error, and the parser goes on with the next command.
    /// </summary>
    public class ScpiParser
    {
        private readonly ScpiTree _tree;

        public ScpiParser(ScpiTree tree)
        {
            if (tree == null)
            {
                throw new ArgumentNullException("tree");
            }
            _tree = tree;
        }

        /// <summary>Raised with the SCPI error number and text of each error.</summary>
        public event Action<int, string> Error;

        /// <summary>Runs one line and returns the replies of its queries, in order.</summary>
        public IList<string> Execute(string line)
        {
            var replies = new List<string>();
            ScpiNode current = _tree.Root;
            foreach (string part in ScpiText.Split(line ?? string.Empty, ';'))
            {
                string command = part.Trim();
                if (command.Length == 0)
                {
                    continue;
                }
                try
                {
                    string reply = ExecuteCommand(command, ref current);
                    if (reply != null)
                    {
                        replies.Add(reply);
                    }
                }
                catch (InstrumentException e)
                {
                    OnError((int)e.StatusNumber, e.Message);
                }
                catch (Exception e)
                {
                    OnError((int)ScpiStatusNumber.ExecutionError, "Execution error;" + e.Message);
                }
            }
            return replies;
        }

        private void OnError(int number, string text)
        {
            Action<int, string> handler = Error;
            if (handler != null)
            {
                handler(number, text);
            }
        }

        private string ExecuteCommand(string command, ref ScpiNode current)
        {
            int space = 0;
            while (space < command.Length && !char.IsWhiteSpace(command[space]))
            {
                space++;
            }
            string header = command.Substring(0, space);
            bool isQuery = header.EndsWith("?", StringComparison.Ordinal);
            if (isQuery)
            {
                header = header.Substring(0, header.Length - 1);
            }
            bool fromRoot = header.StartsWith(":", StringComparison.Ordinal) || header.StartsWith("*", StringComparison.Ordinal);
            ScpiNode start = fromRoot ? _tree.Root : current;
            string[] mnemonics = header.TrimStart(':').Split(':');
            var path = new List<Step>();
            if (mnemonics.Any(m => m.Length == 0) || !Resolve(start, mnemonics, 0, isQuery, path))
            {
                throw new InstrumentException(ScpiStatusNumber.UndefinedHeader, "Undefined header;" + command.Substring(0, space));
            }
            if (!header.StartsWith("*", StringComparison.Ordinal))
            {
                int last = path.FindLastIndex(step => step.Written);
                current = last == 0 ? start : path[last - 1].Node;
            }
            foreach (Step step in path.Where(s => s.Node.NumericSuffix != null))
            {
                NumericSuffixDataElement suffix = step.Node.NumericSuffix;
                suffix.Value = suffix.Parse(step.Suffix ?? "1");
            }

            IList<string> arguments = ScpiText.Split(command.Substring(space), ',').Select(a => a.Trim()).ToList();
            if (arguments.Count == 1 && arguments[0].Length == 0)
            {
                arguments.Clear();
            }
            ScpiNode node = path[path.Count - 1].Node;
            if (!isQuery)
            {
                Assign(node.Command.Parameters, arguments);
                node.Command.Action.Execute();
                return null;
            }
            Assign(node.Query.Inputs, arguments);
            object result = node.Query.Action.Execute();
            if (node.Query.Outputs.Length == 0)
            {
                return result == null ? null : ScpiText.Format(result);
            }
            return string.Join(",", node.Query.Outputs.Select(p => p.Format(p.Element.Value)));
        }

        // A node of the path a header names; Written is false for an optional node the header leaves out.
        private struct Step
        {
            public ScpiNode Node;
            public bool Written;
            public string Suffix;
        }

        /// <summary>
        /// Finds the nodes below 'node' that the mnemonics from 'index' on name, trying each optional node
        /// both written and left out; the last node must have the command (or query) asked for. The path
        /// found is left in 'path'.
        /// </summary>
        private static bool Resolve(ScpiNode node, string[] mnemonics, int index, bool isQuery, List<Step> path)
        {
            if (index == mnemonics.Length && (isQuery ? node.Query != null : node.Command != null))
            {
                return true;
            }
            foreach (ScpiNode child in node.Children)
            {
                string suffix;
                if (index < mnemonics.Length && child.Matches(mnemonics[index], out suffix)
                    && TryStep(new Step { Node = child, Written = true, Suffix = suffix }, mnemonics, index + 1, isQuery, path))
                {
                    return true;
                }
                if (child.IsOptional && TryStep(new Step { Node = child }, mnemonics, index, isQuery, path))
                {
                    return true;
                }
            }
            return false;
        }

        private static bool TryStep(Step step, string[] mnemonics, int index, bool isQuery, List<Step> path)
        {
            path.Add(step);
            if (Resolve(step.Node, mnemonics, index, isQuery, path))
            {
                return true;
            }
            path.RemoveAt(path.Count - 1);
            return false;
        }

        /// <summary>
        /// Reads the arguments into the parameters' data elements: all are read first, then stored.
        /// </summary>
        private static void Assign(ScpiParameter[] parameters, IList<string> arguments)
        {
            var values = new object[parameters.Length];
            int next = 0;
            for (int i = 0; i < parameters.Length; i++)
            {
                ScpiParameter parameter = parameters[i];
                if (next == arguments.Count)
                {
                    if (!parameter.IsOptional)
                    {
                        throw new InstrumentException(ScpiStatusNumber.MissingParameter, "Missing parameter");
                    }
                    values[i] = parameter.Element.InitialValue;
                }
                else if (parameter.TakesList)
                {
                    values[i] = parameter.Parse(string.Join(",", arguments.Skip(next)));
                    next = arguments.Count;
                }
                else
                {
                    values[i] = parameter.Parse(arguments[next++]);
                }
            }
            if (next < arguments.Count)
            {
                throw new InstrumentException(ScpiStatusNumber.ParameterNotAllowed, "Parameter not allowed");
            }
            for (int i = 0; i < parameters.Length; i++)
            {
                parameters[i].Element.Value = values[i];
            }
        }
    }
}
