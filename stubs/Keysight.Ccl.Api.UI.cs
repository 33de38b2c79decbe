// Stands in for the Keysight CCL user-interface data model (namespace Keysight.Ccl.Api.UI): the data
// elements that hold the values of SCPI parameters and UI actions, the list value, the accuracy factory
// and the [ScpiName] attribute of enum members, plus the SCPI text rules the elements and the parser share;
// the step provider and the non-decimal value of numeric settings.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using Keysight.Ccl.Api.UI.Scpi;

namespace Keysight.Ccl.Api.UI
{
    /// <summary>
    /// A value a UI action hands to its delegate, in the order of the action's setting list.
    /// </summary>
    public interface IScpiSetting
    {
        object Value { get; set; }
    }

    /// <summary>
    /// A boolean setting, such as the state of an AUTO command.
    /// </summary>
    public interface IScpiBoolean : IScpiSetting
    {
    }

    /// <summary>
    /// Holds one value. Each kind of element reads its own SCPI text. A data element is also a SCPI
    /// parameter bound to itself: AppBaseScpiBuilder hands DataElement[] to a params ScpiParameter[].
    /// </summary>
    public abstract class DataElement : ScpiParameter, IScpiSetting
    {
        protected DataElement(object value)
            : base(null)
        {
            Value = value;
            InitialValue = value;
        }

        public object Value { get; set; }

        /// <summary>The value an optional parameter takes when the command leaves it out.</summary>
        internal object InitialValue { get; private set; }

        internal override DataElement Element
        {
            get { return this; }
        }

        protected internal abstract override object Parse(string text);

        protected internal override string Format(object value)
        {
            return ScpiText.Format(value);
        }
    }

    public class StringDataElement : DataElement
    {
        private readonly int _minLength;
        private readonly int _maxLength;

        public StringDataElement(string value)
            : this(value, 0, (NumericConstraint)int.MaxValue)
        {
        }

        public StringDataElement(string value, int minLength, NumericConstraint maxLength)
            : base(value)
        {
            _minLength = minLength;
            _maxLength = maxLength.Value;
        }

        /// <summary>Reads a quoted ("..." or '...') or bare string.</summary>
        protected internal override object Parse(string text)
        {
            string value = ScpiText.Unquote(text);
            if (value.Length < _minLength || value.Length > _maxLength)
            {
                throw new InstrumentException(ScpiStatusNumber.IllegalParameterValue,
                    "Illegal parameter value;string length not in " + _minLength + ".." + _maxLength);
            }
            return value;
        }
    }

    public class BooleanDataElement : DataElement, IScpiBoolean
    {
        public BooleanDataElement(bool value)
            : base(value)
        {
        }

        /// <summary>Reads ON, OFF, 1 or 0.</summary>
        protected internal override object Parse(string text)
        {
            switch (text.ToUpperInvariant())
            {
                case "ON":
                case "1":
                    return true;
                case "OFF":
                case "0":
                    return false;
                default:
                    throw new InstrumentException(ScpiStatusNumber.IllegalParameterValue,
                        "Illegal parameter value;ON|OFF|1|0 expected");
            }
        }
    }

    public class IntDataElement : DataElement
    {
        public IntDataElement(int value)
            : base(value)
        {
        }

        /// <summary>Reads a SCPI number and rounds it to the nearest integer.</summary>
        protected internal override object Parse(string text)
        {
            return ScpiText.ParseInteger(text);
        }
    }

    public class DoubleDataElement : DataElement
    {
        /// <summary>
        /// The accuracy sets the digits a display shows; SCPI replies use round-trip digits, so it is not kept.
        /// </summary>
        public DoubleDataElement(double value, Accuracy accuracy)
            : base(value)
        {
        }

        protected internal override object Parse(string text)
        {
            return ScpiText.ParseNumber(text);
        }
    }

    public class EnumDataElement : DataElement
    {
        public EnumDataElement(Enum value)
            : base(value)
        {
            if (value == null)
            {
                throw new ArgumentNullException("value");
            }
        }

        /// <summary>Reads a member of the value's enum type by the short or long form of its SCPI name.</summary>
        protected internal override object Parse(string text)
        {
            Type enumType = Value.GetType();
            foreach (FieldInfo field in enumType.GetFields(BindingFlags.Public | BindingFlags.Static))
            {
                if (ScpiText.Matches(text, ScpiText.ScpiNameOf(field)))
                {
                    return field.GetValue(null);
                }
            }
            throw new InstrumentException(ScpiStatusNumber.IllegalParameterValue,
                "Illegal parameter value;" + text);
        }
    }

    public class ListDataElement : DataElement
    {
        public ListDataElement(ListValue value)
            : base(value)
        {
        }

        internal override bool TakesList
        {
            get { return true; }
        }

        /// <summary>Reads comma-separated numbers into a list of the current list's element type.</summary>
        protected internal override object Parse(string text)
        {
            return ScpiText.ParseList(text, (ListValue)Value, item => ScpiText.ParseNumber(item));
        }
    }

    /// <summary>
    /// An immutable list of values of one element type.
    /// </summary>
    [Serializable]
    public class ListValue
    {
        private readonly Array _values;

        public ListValue(Array values)
        {
            if (values == null)
            {
                throw new ArgumentNullException("values");
            }
            _values = (Array)values.Clone();
        }

        public Type ElementType
        {
            get { return _values.GetType().GetElementType(); }
        }

        public int Length
        {
            get { return _values.Length; }
        }

        public object this[int index]
        {
            get { return _values.GetValue(index); }
        }

        public Array ToArray()
        {
            return (Array)_values.Clone();
        }
    }

    /// <summary>
    /// A limit given as a number, such as the longest string a StringDataElement takes.
    /// </summary>
    public struct NumericConstraint
    {
        private readonly int _value;

        private NumericConstraint(int value)
        {
            _value = value;
        }

        internal int Value
        {
            get { return _value; }
        }

        public static explicit operator NumericConstraint(int value)
        {
            return new NumericConstraint(value);
        }
    }

    /// <summary>
    /// How many digits a number is shown with; made by AccuracyFactory.
    /// </summary>
    public sealed class Accuracy
    {
        private readonly string _description;

        internal Accuracy(string description)
        {
            _description = description;
        }

        public override string ToString()
        {
            return _description;
        }
    }

    public static class AccuracyFactory
    {
        /// <summary>A number of significant digits.</summary>
        public static Accuracy Relative(int digits)
        {
            return new Accuracy("Relative(" + digits + ")");
        }

        /// <summary>A number of digits after the decimal point.</summary>
        public static Accuracy Fixed(int decimals)
        {
            return new Accuracy("Fixed(" + decimals + ")");
        }

        /// <summary>Significant digits, but no more than the given digits after the decimal point.</summary>
        public static Accuracy Complex(int digits, int decimals)
        {
            return new Accuracy("Complex(" + digits + ", " + decimals + ")");
        }
    }

    /// <summary>
    /// The SCPI mnemonic of an enum member, in mixed case (e.g. "BLOCk": short form BLOC, long form BLOCK).
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class ScpiNameAttribute : Attribute
    {
        public ScpiNameAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }
    }

    /// <summary>
    /// The SCPI text rules shared by the data elements, the tree and the parser.
    /// </summary>
    internal static class ScpiText
    {
        private static readonly Regex NumberPattern = new Regex(
            @"^([+-]?(?:\d+\.?\d*|\.\d+)(?:[eE][+-]?\d+)?)\s*([A-Za-z]*)$", RegexOptions.CultureInvariant);

        private static readonly string[] Units =
            { "HZ", "S", "V", "W", "A", "OHM", "DEG", "RAD", "DB", "DBM", "DBMV", "DBUV", "DBUA", "PCT" };

        private static readonly string[] Multipliers = { "EX", "PE", "MA", "T", "G", "K", "M", "U", "N", "P", "F", "A" };

        private static readonly double[] MultiplierValues =
            { 1e18, 1e15, 1e6, 1e12, 1e9, 1e3, 1e-3, 1e-6, 1e-9, 1e-12, 1e-15, 1e-18 };

        /// <summary>The upper-case letters and digits of a mnemonic ("SNAMe" gives "SNAM").</summary>
        internal static string ShortForm(string mnemonic)
        {
            string shortForm = new string(mnemonic.Where(c => char.IsUpper(c) || char.IsDigit(c)).ToArray());
            return shortForm.Length == 0 ? mnemonic.ToUpperInvariant() : shortForm;
        }

        /// <summary>
        /// True when the text is the short or the long form of the mnemonic, in any case; a common
        /// command mnemonic (*RST) has one form only.
        /// </summary>
        internal static bool Matches(string text, string mnemonic)
        {
            if (string.Equals(text, mnemonic, StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }
            return !mnemonic.StartsWith("*", StringComparison.Ordinal)
                && string.Equals(text, ShortForm(mnemonic), StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>The [ScpiName] of an enum member, else its name.</summary>
        internal static string ScpiNameOf(FieldInfo field)
        {
            ScpiNameAttribute attribute = (ScpiNameAttribute)Attribute.GetCustomAttribute(field, typeof(ScpiNameAttribute));
            return attribute == null ? field.Name : attribute.Name;
        }

        /// <summary>Splits at each separator that is not inside a "..." or '...' string.</summary>
        internal static IList<string> Split(string text, char separator)
        {
            var parts = new List<string>();
            var part = new StringBuilder();
            char quote = '\0';
            foreach (char c in text)
            {
                if (quote == '\0' && c == separator)
                {
                    parts.Add(part.ToString());
                    part.Clear();
                    continue;
                }
                if (quote == '\0' && (c == '"' || c == '\''))
                {
                    quote = c;
                }
                else if (c == quote)
                {
                    quote = '\0';
                }
                part.Append(c);
            }
            parts.Add(part.ToString());
            return parts;
        }

        /// <summary>Removes the quotes of a "..." or '...' string, where a doubled quote stands for one.</summary>
        internal static string Unquote(string text)
        {
            if (text.Length >= 2 && (text[0] == '"' || text[0] == '\'') && text[text.Length - 1] == text[0])
            {
                string quote = text.Substring(0, 1);
                return text.Substring(1, text.Length - 2).Replace(quote + quote, quote);
            }
            return text;
        }

        /// <summary>
        /// Reads a SCPI decimal number with an optional unit suffix, applying its multiplier
        /// ("10 MHZ", "5MS", "-20 DBM"); MHZ and MOHM are mega, as SCPI has it.
        /// </summary>
        internal static double ParseNumber(string text)
        {
            Match match = NumberPattern.Match(text.Trim());
            if (!match.Success)
            {
                throw new InstrumentException(ScpiStatusNumber.DataTypeError, "Data type error;number expected: " + text);
            }
            double value = double.Parse(match.Groups[1].Value, NumberStyles.Float, CultureInfo.InvariantCulture);
            string suffix = match.Groups[2].Value.ToUpperInvariant();
            if (suffix.Length == 0 || Units.Contains(suffix))
            {
                return value;
            }
            if (suffix == "MHZ" || suffix == "MOHM")
            {
                return value * 1e6;
            }
            for (int i = 0; i < Multipliers.Length; i++)
            {
                string unit = suffix.Substring(Math.Min(Multipliers[i].Length, suffix.Length));
                if (suffix.StartsWith(Multipliers[i], StringComparison.Ordinal)
                    && Units.Contains(unit) && !unit.StartsWith("DB", StringComparison.Ordinal))
                {
                    return value * MultiplierValues[i];
                }
            }
            throw new InstrumentException(ScpiStatusNumber.InvalidSuffix, "Invalid suffix;" + suffix);
        }

        /// <summary>Reads a SCPI number rounded to the nearest int.</summary>
        internal static object ParseInteger(string text)
        {
            double value = Math.Round(ParseNumber(text), MidpointRounding.AwayFromZero);
            if (value < int.MinValue || value > int.MaxValue)
            {
                throw new InstrumentException(ScpiStatusNumber.DataOutOfRange, "Data out of range;" + text);
            }
            return (int)value;
        }

        /// <summary>
        /// Reads comma-separated values with the given reader into a list of the element type of the
        /// current list (double when there is none).
        /// </summary>
        internal static ListValue ParseList(string text, ListValue current, Func<string, object> readElement)
        {
            Type elementType = current == null ? typeof(double) : current.ElementType;
            IList<string> items = Split(text, ',');
            Array values = Array.CreateInstance(elementType, items.Count);
            for (int i = 0; i < items.Count; i++)
            {
                values.SetValue(Convert.ChangeType(readElement(items[i].Trim()), elementType, CultureInfo.InvariantCulture), i);
            }
            return new ListValue(values);
        }

        /// <summary>
        /// The SCPI reply text of a value: bool as 1|0, numbers in invariant culture (doubles round-trip),
        /// strings quoted, enum members by the short form of their SCPI name, lists comma-separated.
        /// </summary>
        internal static string Format(object value)
        {
            if (value == null)
            {
                return string.Empty;
            }
            if (value is bool)
            {
                return (bool)value ? "1" : "0";
            }
            if (value is double)
            {
                return ((double)value).ToString("R", CultureInfo.InvariantCulture);
            }
            if (value is float)
            {
                return ((float)value).ToString("R", CultureInfo.InvariantCulture);
            }
            string text = value as string;
            if (text != null)
            {
                return "\"" + text.Replace("\"", "\"\"") + "\"";
            }
            Enum member = value as Enum;
            if (member != null)
            {
                FieldInfo field = member.GetType().GetField(member.ToString());
                return field == null ? member.ToString() : ShortForm(ScpiNameOf(field));
            }
            ListValue list = value as ListValue;
            if (list != null)
            {
                return string.Join(",", Enumerable.Range(0, list.Length).Select(i => Format(list[i])));
            }
            IFormattable formattable = value as IFormattable;
            return formattable != null ? formattable.ToString(null, CultureInfo.InvariantCulture) : value.ToString();
        }
    }
}

namespace Keysight.Ccl.Api.UI
{
    /// <summary>Steps a numeric setting by a fixed increment (the knob or the step keys).</summary>
    public class LinearSequenceProvider : Keysight.SA.Data.INumericStepProvider
    {
        public LinearSequenceProvider(double step)
        {
            Step = step;
        }

        public double Step { get; private set; }
    }
}

namespace Keysight.Ccl.Api.UI
{
    /// <summary>An unsigned value shown in a non-decimal base (#H, #Q, #B); element i is its i-th 32-bit word.</summary>
    public class NondecimalValue
    {
        private readonly ulong _value;

        public NondecimalValue(ulong value)
        {
            _value = value;
        }

        public uint this[int word]
        {
            get { return word == 0 ? (uint)_value : word == 1 ? (uint)(_value >> 32) : 0u; }
        }
    }
}
