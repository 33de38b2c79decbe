// Stand-in for the SA application-common SCPI layer (Keysight.SA.AppCommon): the ScpiExtender table that
// records which SCPI paths a parameter, parameter array or immediate action answers to, the factory that turns
// that table into SCPI tree nodes bound to the parameters, and the collector of a class's parameter fields.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

using Agilent.SA.InstInterfaces;
using Keysight.Ccl.Api;
using Keysight.Ccl.Api.UI;
using Keysight.Ccl.Api.UI.Scpi;
using Keysight.Ccl.Api.UI.UIAdapters;
using Keysight.SA.Data;

namespace Keysight.SA.AppCommon
{
    /// <summary>The SCPI paths of one parameter, array or action.</summary>
    public class ScpiEntry
    {
        public ScpiEntry()
        {
            Aliases = new ArrayList();
        }

        public string Command { get; set; }
        public string Query { get; set; }

        /// <summary>ScpiAlias entries: an alias path answering as command and/or query.</summary>
        public ArrayList Aliases { get; private set; }
    }

    public class ScpiAlias
    {
        public ScpiAlias(string path, bool isCommand, bool isQuery)
        {
            Path = path;
            IsCommand = isCommand;
            IsQuery = isQuery;
        }

        public string Path { get; private set; }
        public bool IsCommand { get; private set; }
        public bool IsQuery { get; private set; }
    }

    /// <summary>Records the SCPI paths of parameters, arrays and immediate actions, keyed by the object.</summary>
    public class ScpiExtender
    {
        private readonly Hashtable _scpiTable = new Hashtable();

        public Hashtable ScpiTable
        {
            get { return _scpiTable; }
        }

        private ScpiEntry Entry(object obj)
        {
            ScpiEntry entry = (ScpiEntry)_scpiTable[obj];
            if (entry == null)
            {
                _scpiTable[obj] = entry = new ScpiEntry();
            }
            return entry;
        }

        private ScpiEntry Find(object obj)
        {
            return (ScpiEntry)_scpiTable[obj];
        }

        public void SetScpiCommand(IParameter obj, string node) { Entry(obj).Command = node; }
        public void SetScpiQuery(IParameter obj, string node) { Entry(obj).Query = node; }

        public void SetScpiAlias(IParameter obj, string node, bool isCommand, bool isQuery)
        {
            Entry(obj).Aliases.Add(new ScpiAlias(node, isCommand, isQuery));
        }

        public void SetArrayScpiCommand(IParameterArray obj, string node, bool useMinimumAsDefault)
        {
            Entry(obj).Command = node;
        }

        public void SetArrayScpiQuery(IParameterArray obj, string node, bool useMinimumAsDefault)
        {
            Entry(obj).Query = node;
        }

        public void SetArrayScpiAlias(IParameterArray obj, string node, bool isCommand, bool isQuery, bool useMinimumAsDefault)
        {
            Entry(obj).Aliases.Add(new ScpiAlias(node, isCommand, isQuery));
        }

        public void SetImmediateActionCommand(ImmediateAction obj, string node) { Entry(obj).Command = node; }

        public string GetScpiCommand(IParameter obj) { ScpiEntry e = Find(obj); return e == null ? null : e.Command; }
        public string GetScpiQuery(IParameter obj) { ScpiEntry e = Find(obj); return e == null ? null : e.Query; }
        public ArrayList GetScpiAlias(IParameter obj) { ScpiEntry e = Find(obj); return e == null ? null : e.Aliases; }
        public string GetArrayScpiCommand(IParameterArray obj) { ScpiEntry e = Find(obj); return e == null ? null : e.Command; }
        public string GetArrayScpiQuery(IParameterArray obj) { ScpiEntry e = Find(obj); return e == null ? null : e.Query; }
        public ArrayList GetArrayScpiAlias(IParameterArray obj) { ScpiEntry e = Find(obj); return e == null ? null : e.Aliases; }
        public string GetImmidateActionCommand(ImmediateAction obj) { ScpiEntry e = Find(obj); return e == null ? null : e.Command; }

        /// <summary>Two objects may share a mnemonic; this stand-in never warns about it.</summary>
        public void SuppressAmbiguousMnemonicCollisionWarning(IScpiFactoryObject obj)
        {
        }
    }

    /// <summary>Where the SCPI of an ScpiExtender goes: the tree and the group name.</summary>
    public class SAScpiFactory
    {
        public string GroupName { get; set; }
        public ScpiTree ScpiTree { get; set; }
    }

    /// <summary>The SCPI tree an extender's commands were to be added to is missing.</summary>
    public class NullAnchorNodeException : Exception
    {
        public NullAnchorNodeException(string message) : base(message) { }
    }

    /// <summary>Turns ScpiExtender tables into SCPI tree nodes.</summary>
    public static class ScpiUtil
    {
        /// <summary>Adds a node for each path of each entry of the extender to the factory's tree.</summary>
        public static void AddScpiExtender(SAScpiFactory factory, ScpiExtender extender, string group, string description)
        {
            if (factory.ScpiTree == null)
            {
                throw new NullAnchorNodeException(group + ": no SCPI tree to anchor " + description + " to");
            }
            if (extender == null)
            {
                return;
            }
            foreach (DictionaryEntry item in extender.ScpiTable)
            {
                ScpiEntry entry = (ScpiEntry)item.Value;
                AddPath(factory.ScpiTree, item.Key, entry.Command, true, false);
                AddPath(factory.ScpiTree, item.Key, entry.Query, false, true);
                foreach (ScpiAlias alias in entry.Aliases)
                {
                    AddPath(factory.ScpiTree, item.Key, alias.Path, alias.IsCommand, alias.IsQuery);
                }
            }
        }

        private static void AddPath(ScpiTree tree, object obj, string path, bool command, bool query)
        {
            if (string.IsNullOrEmpty(path) || (!command && !query))
            {
                return;
            }
            NumericSuffixDataElement suffix;
            ScpiNode node = FindOrCreatePath(tree, path, out suffix);
            ImmediateAction action = obj as ImmediateAction;
            IParameterArray array = obj as IParameterArray;
            IParameter parameter = obj as IParameter;
            if (action != null)
            {
                node.Command = new ScpiCommand(action.ScpiParameters,
                    new CommandUIAction(action.CallbackDelegate, null, action.MethodParameters ?? new IScpiSetting[0]));
                node.CustomerVisible = action.CustomerVisible;
                return;
            }
            // A path that another object answers already is shared by several measurements: it acts on the
            // current measurement's object.
            bool shared = (command && node.Command != null) || (query && node.Query != null);
            if (array != null)
            {
                if (suffix == null)
                {
                    suffix = node.NumericSuffix = new NumericSuffixDataElement(1, Math.Max(1, array.Size));
                }
                NumericSuffixDataElement index = suffix;
                ParameterElement element = new ParameterElement(array.Size > 0 ? array[0] : null);
                Func<IParameterArray> target = () => shared ? Current(array) : array;
                if (command)
                {
                    node.Command = new ScpiCommand(new ScpiParameter[] { element },
                        new CommandUIAction(new Action<object, int>((v, i) => ParameterElement.Set(target()[i - 1], v)), null, element, index));
                }
                if (query)
                {
                    node.Query = new ScpiQuery(null,
                        new QueryUIAction(new Func<int, object>(i => target()[i - 1].Value), element, index), element);
                }
                return;
            }
            if (parameter != null)
            {
                ParameterElement element = new ParameterElement(parameter);
                Func<IParameter> target = () => shared ? Current(parameter) : parameter;
                if (command)
                {
                    node.Command = new ScpiCommand(new ScpiParameter[] { element },
                        new CommandUIAction(new Action<object>(v => ParameterElement.Set(target(), v)), null, element));
                }
                if (query)
                {
                    node.Query = new ScpiQuery(null, new QueryUIAction(new Func<object>(() => target().Value), element), element);
                }
            }
        }

        /// <summary>
        /// The object a node of several measurements' SCPI acts on: the current measurement's object of the same key
        /// and kind (found through its dictionary and its parents), else the object the node was made for.
        /// </summary>
        private static T Current<T>(T bound) where T : class
        {
            string key = bound is IParameter ? ((IParameter)bound).Key : ((IParameterArray)bound).Key;
            IApplicationContainer container = InstrumentServiceProvider.GetService<IApplicationContainer>();
            Agilent.SA.Application.IApplication app = container == null ? null : container.CurrentApplication as Agilent.SA.Application.IApplication;
            Agilent.SA.Application.IMeasurement measurement = app == null ? null : app.CurrentMeasurement;
            T current = measurement == null || key == null ? null : measurement.DataDictionary.SafeGet(key) as T;
            return current != null && current.GetType() == bound.GetType() ? current : bound;
        }

        /// <summary>Creates the nodes of the path that are missing and sets the command and query of the last one.</summary>
        public static ScpiNode CreateOrUpdateNode(ScpiTree tree, string path, ScpiCommand command, ScpiQuery query)
        {
            NumericSuffixDataElement suffix;
            ScpiNode node = FindOrCreatePath(tree, path, out suffix);
            if (command != null)
            {
                node.Command = command;
            }
            if (query != null)
            {
                node.Query = query;
            }
            return node;
        }

        /// <summary>
        /// Walks the path ("[:SENSe]:POWer[:RF]:RANGe", "DISPlay:WINDow:TRACe&lt;&gt;:GRID") from the root, creating
        /// missing nodes; a node written with "&lt;&gt;" takes a numeric suffix, which is handed back.
        /// </summary>
        private static ScpiNode FindOrCreatePath(ScpiTree tree, string path, out NumericSuffixDataElement suffix)
        {
            suffix = null;
            ScpiNode node = tree.Root;
            foreach (string segment in SplitPath(path))
            {
                bool takesSuffix = segment.Contains("<>");
                string name = segment.Replace("<>", string.Empty);
                ScpiNode child = node.FindChild(name.Split('|')[0]);
                node = child ?? node.AddChild(new ScpiNode(name, (ScpiCommand)null, (ScpiQuery)null));
                if (takesSuffix)
                {
                    if (node.NumericSuffix == null)
                    {
                        node.NumericSuffix = new NumericSuffixDataElement(1, int.MaxValue);
                    }
                    suffix = node.NumericSuffix;
                }
            }
            return node;
        }

        /// <summary>Splits at the colons outside brackets: "[:SENSe]:POWer" gives "[SENSe]", "POWer".</summary>
        private static IEnumerable<string> SplitPath(string path)
        {
            List<string> segments = new List<string>();
            string current = string.Empty;
            bool optional = false;
            foreach (char c in path)
            {
                if (c == '[')
                {
                    if (current.Length > 0)
                    {
                        segments.Add(current);
                        current = string.Empty;
                    }
                    optional = true;
                }
                else if (c == ']')
                {
                    segments.Add("[" + current + "]");
                    current = string.Empty;
                    optional = false;
                }
                else if (c == ':' )
                {
                    if (!optional && current.Length > 0)
                    {
                        segments.Add(current);
                        current = string.Empty;
                    }
                }
                else
                {
                    current += c;
                }
            }
            if (current.Length > 0)
            {
                segments.Add(current);
            }
            return segments;
        }
    }

    /// <summary>
    /// The SCPI form of a data-model parameter: reads and formats its value by the parameter's kind
    /// (ON|OFF, numbers with units, strings, enum members by their SCPI mnemonics).
    /// </summary>
    internal class ParameterElement : DataElement
    {
        private readonly IParameter _parameter;

        public ParameterElement(IParameter parameter)
            : base(parameter == null ? null : parameter.Value)
        {
            _parameter = parameter;
        }

        /// <summary>Sets the parameter from SCPI; a disabled parameter refuses with its message.</summary>
        internal static void Set(IParameter parameter, object value)
        {
            if (!parameter.Enabled)
            {
                throw new InstrumentException(ScpiStatusNumber.SettingsConflict,
                    "Settings conflict;" + (parameter.DisabledErrorMessage ?? parameter.Key));
            }
            parameter.Value = value;
        }

        protected internal override object Parse(string text)
        {
            if (_parameter is IBooleanParameter)
            {
                return new BooleanDataElement(false).Parse(text);
            }
            if (_parameter is IEnumParameter)
            {
                foreach (EnumMemberInfo member in ((IEnumParameter)_parameter).Members)
                {
                    if (member.Enabled && EnumParameter<int>.MnemonicMatches(member.ScpiMnemonic, text))
                    {
                        return member.Value;
                    }
                }
                throw new InstrumentException(ScpiStatusNumber.IllegalParameterValue, "Illegal parameter value;" + text);
            }
            if (_parameter is IIntParameter)
            {
                return new IntDataElement(0).Parse(text);
            }
            if (_parameter is IDoubleParameter)
            {
                return new DoubleDataElement(0, null).Parse(text);
            }
            return new StringDataElement(string.Empty).Parse(text);
        }

        protected internal override string Format(object value)
        {
            IEnumParameter enumParameter = _parameter as IEnumParameter;
            if (enumParameter != null)
            {
                return ScpiText.ShortForm(enumParameter.GetEnumMemberInfo(value).ScpiMnemonic);
            }
            return base.Format(value);
        }
    }

    /// <summary>A SCPI parameter naming one of a list of names; its element holds the name's index.</summary>
    public class SAScpiEnumParameter : ScpiParameter
    {
        public SAScpiEnumParameter(IList names)
            : base(new NameIndexElement(names))
        {
        }

        public DataElement DataElement
        {
            get { return Element; }
        }

        private class NameIndexElement : DataElement
        {
            private readonly IList _names;

            public NameIndexElement(IList names)
                : base(-1)
            {
                _names = names;
            }

            protected internal override object Parse(string text)
            {
                for (int i = 0; i < _names.Count; i++)
                {
                    if (EnumParameter<int>.MnemonicMatches((string)_names[i], text))
                    {
                        return i;
                    }
                }
                throw new InstrumentException(ScpiStatusNumber.IllegalParameterValue, "Illegal parameter value;" + text);
            }

            protected internal override string Format(object value)
            {
                int index = (int)value;
                if (index < 0 || index >= _names.Count)
                {
                    return string.Empty;
                }
                string name = (string)_names[index];
                return new string(name.Where(c => !char.IsLower(c)).ToArray());
            }
        }
    }

    /// <summary>Adds the parameter and parameter-array fields of an object to a dictionary under their keys.</summary>
    public static class DataCollector
    {
        public static void Collect(object source, object target, bool replace, ScpiExtender extender)
        {
            IDataDictionary dictionary = target as IDataDictionary;
            if (dictionary == null && target is IDataContainer)
            {
                dictionary = ((IDataContainer)target).DataDictionary;
            }
            if (dictionary == null)
            {
                return;
            }
            for (Type type = source.GetType(); type != null && type != typeof(object); type = type.BaseType)
            {
                foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    object value = field.GetValue(source);
                    string key = value is IParameter ? ((IParameter)value).Key
                        : value is IParameterArray ? ((IParameterArray)value).Key : null;
                    if (string.IsNullOrEmpty(key))
                    {
                        continue;
                    }
                    if (!dictionary.Contains(key, false))
                    {
                        dictionary.Add(key, value);
                    }
                    else if (replace)
                    {
                        dictionary[key] = value;
                    }
                }
            }
        }
    }
}
