/*
 * Defines the parameter model. Parameter<T> holds a value with a default, a previous value, an
 * enabled state and change events, and its subclasses clamp numbers to limits, trim and cut
 * strings, or map values to enum members with SCPI mnemonics. An untyped set goes through
 * ConvertValue, then Coerce, then the events; each set runs inside a ParameterSet, so handlers can
 * read the number of the outermost set that caused them. SaveRecallFlags lets the same flags be
 * handled as an int or as the SaveRecallType enum. ParameterDataElement keeps a CCL data element
 * in step with a parameter's value, and ImmediateAction carries a command's delegate and its SCPI
 * and method parameters.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;

using Agilent.SA.Serialize;
using Keysight.Ccl.Api.UI;

namespace Keysight.SA.Data
{
    /// <summary>
    /// Save/recall flags of a parameter. The callers use it as an int (<c>&amp; (int)SaveRecallType.X</c>, literals),
    /// as the <see cref="Agilent.SA.Serialize.SaveRecallType"/> enum and compare it with the enum.
    /// </summary>
    [Serializable]
    public struct SaveRecallFlags
    {
        /// <summary>
        /// The raw bits; all conversions and comparisons work on this int.
        /// </summary>
        private readonly int _flags;

        public SaveRecallFlags(int flags) { _flags = flags; }

        public static implicit operator int(SaveRecallFlags f) { return f._flags; }
        /// <summary>
        /// Any int converts to flags without a check that its bits are defined in SaveRecallType.
        /// </summary>
        public static implicit operator SaveRecallFlags(int flags) { return new SaveRecallFlags(flags); }
        public static implicit operator SaveRecallFlags(SaveRecallType type) { return new SaveRecallFlags((int)type); }
        /// <summary>
        /// Equality compares the raw ints, so flags built from an int literal and from the enum are
        /// equal when their bits match.
        /// </summary>
        public static bool operator ==(SaveRecallFlags a, SaveRecallFlags b) { return a._flags == b._flags; }
        public static bool operator !=(SaveRecallFlags a, SaveRecallFlags b) { return a._flags != b._flags; }
        public override bool Equals(object obj) { return obj is SaveRecallFlags && ((SaveRecallFlags)obj)._flags == _flags; }
        public override int GetHashCode() { return _flags; }
        /// <summary>
        /// Formats the bits as a SaveRecallType value, whatever bits they hold.
        /// </summary>
        public override string ToString() { return ((SaveRecallType)_flags).ToString(); }
    }

    /// <summary>
    /// Numbers the outermost parameter set in progress on this thread, so that the events one set raises can be
    /// told apart from those of another set.
    /// </summary>
    public sealed class ParameterSet : IDisposable
    {
        /// <summary>
        /// ThreadStatic gives each thread its own nesting depth and current number, so sets on
        /// different threads do not share a number.
        /// </summary>
        [ThreadStatic]
        private static int _depth;
        [ThreadStatic]
        private static int _current;
        /// <summary>
        /// Shared by all threads and incremented with Interlocked, so each outermost set gets a
        /// distinct number.
        /// </summary>
        private static int _count;
        /// <summary>
        /// One instance is enough because Dispose only touches the calling thread's depth.
        /// </summary>
        private static readonly ParameterSet _instance = new ParameterSet();

        /// <summary>The number of the outermost set in progress on this thread; 0 when there is none.</summary>
        public static int Current
        {
            // Example: after Begin, a nested Begin and one Dispose, depth is 1 and Current still
            // returns the first number; after the second Dispose, depth is 0 and Current returns
            // 0.
            get { return _depth > 0 ? _current : 0; }
        }

        public static IDisposable Begin()
        {
            // Only the outermost Begin takes a new number; for example, if _count is 7, the first
            // Begin sets _current to 8, and a nested Begin from a ValueChanged handler keeps 8.
            if (_depth++ == 0)
            {
                _current = System.Threading.Interlocked.Increment(ref _count);
            }
            return _instance;
        }

        public void Dispose()
        {
            // Each Begin must be matched by exactly one Dispose on the same thread, or the depth
            // stays above zero and later sets reuse the old number.
            _depth--;
        }
    }

    /// <summary>Save/recall flag sets used by the state factories.</summary>
    public static class SaveTypes
    {
        public const int CURRENT = (int)(SaveRecallType.State | SaveRecallType.Preset);
        public const int DONTSAVE = (int)SaveRecallType.None;
    }

    public static class SaveRecallScope
    {
        public const int SaveRecallAnswerFile = (int)(SaveRecallType.State | SaveRecallType.Preset);
    }

    public static class ParameterSaveRecallType
    {
        public const int LocalOutputState = (int)(SaveRecallType.State | SaveRecallType.Preset);
    }

    public static class SaveRecallTypes
    {
        public const SaveRecallType None = SaveRecallType.None;
        public const SaveRecallType VerifySelfRecallVersion = SaveRecallType.VerifySelfRecallVersion;
    }

    public interface ISetting
    {
        string Key { get; set; }
    }

    public interface IDataObject
    {
        string Key { get; }
        object Value { get; }
    }

    /// <summary>Marker of the objects a SCPI factory can publish.</summary>
    public interface IScpiFactoryObject
    {
    }

    public interface IParameter : ISetting, IDataObject, IScpiFactoryObject
    {
        /// <summary>
        /// The new members hide the read-only Key and Value of the base interfaces, so IParameter
        /// can write them.
        /// </summary>
        new string Key { get; set; }
        new object Value { get; set; }
        object PreviousValue { get; }
        object DefaultValue { get; set; }
        bool Enabled { get; set; }
        string DisabledErrorMessage { get; set; }
        string FormattedValue { get; set; }
        SaveRecallFlags SaveRecallType { get; set; }
        IParameterArray ParameterArray { get; }
        ParameterDataElement DataElement { get; }
        event EventHandler ValueChanged;
        event EventHandler AfterValueChanged;
        event EventHandler DataTouched;
        event EventHandler EnabledChanged;
        event EventHandler DefaultValueChanged;
    }

    public interface IParameter<T> : IParameter
    {
        new T Value { get; set; }
        new T PreviousValue { get; }
        new T DefaultValue { get; set; }
    }

    public interface IBooleanParameter : IParameter<bool>
    {
        bool DefaultEnableState { get; set; }
    }

    public interface IStringParameter : IParameter<string>
    {
    }

    public interface INumericParameter : IParameter
    {
        object MinValue { get; set; }
        object MaxValue { get; set; }
        INumericStepProvider StepProvider { get; set; }
        INumericStepProvider RpgProvider { get; set; }
        object EntryQuantizer { get; set; }
        event EventHandler MinValueChanged;
        event EventHandler MaxValueChanged;
    }

    public interface INumericParameter<T> : INumericParameter, IParameter<T>
    {
        new T MinValue { get; set; }
        new T MaxValue { get; set; }
    }

    public interface IDynamicMinMax<TVal, TParam>
    {
        TParam DynamicMin { get; set; }
        TParam DynamicMax { get; set; }
    }

    public interface IIntParameter : INumericParameter<int>, IDynamicMinMax<int, IIntParameter>
    {
    }

    public interface IDoubleParameter : INumericParameter<double>, IDynamicMinMax<double, IDoubleParameter>
    {
        object Accuracy { get; set; }
    }

    public interface IFrequencyParameter : IDoubleParameter { }
    public interface IAmplitudeParameter : IDoubleParameter { }
    public interface IRelativeAmplitudeParameter : IDoubleParameter { }
    public interface ITimeParameter : IDoubleParameter { }
    public interface IImpedanceParameter : IDoubleParameter { }

    public interface IEnumParameter : IParameter
    {
        EnumMemberInfoHashtable Members { get; set; }
        EnumMemberInfo GetEnumMemberInfo(object enumValue);
        void Parse(string text);
        IParameter CreateSimilarEnumParameter(bool copyValue, bool copyMembers, object key);
        bool AllowReentrantCalls { get; set; }
        bool CustomerVisible { get; set; }
        event EventHandler AfterDataTouched;
    }

    public interface IEnumParameter<T> : IEnumParameter, IParameter<T>
    {
    }

    public interface IOnOffParameter : IEnumParameter<OnOffValue>
    {
    }

    public interface IListParameter : IParameter<ListValue>
    {
        Type ElementType { get; set; }
    }

    /// <summary>Step or knob provider of a numeric parameter.</summary>
    public interface INumericStepProvider
    {
    }

    public enum OnOffValue
    {
        OFF = 0,
        ON = 1,
        Off = OFF,
        On = ON,
    }

    /// <summary>Base of every data object: the lock shared with the resolvers and the common property bag.</summary>
    public abstract class DataObject
    {
        /// <summary>
        /// One lock object shared by every data object in the process.
        /// </summary>
        private static readonly object _syncRoot = new object();

        public static object SyncRoot
        {
            get { return _syncRoot; }
        }

        public string Key { get; set; }
        public string DisplayName { get; set; }
        public bool CustomerVisible { get; set; }
        public bool AllowReentrantCalls { get; set; }
        public bool WrapAround { get; set; }
        public IFormatProvider FormatProvider { get; set; }

        public override string ToString()
        {
            // For example, a DoubleParameter with key "X" prints as DoubleParameter(X).
            return GetType().Name + "(" + Key + ")";
        }
    }

    /// <summary>
    /// A parameter holding one value of type T. A set that changes the value raises ValueChanged, then
    /// AfterValueChanged; every set raises DataTouched and keeps the value it replaced as PreviousValue. Until the
    /// value is first set, setting the default value sets the value too.
    /// </summary>
    public class Parameter<T> : DataObject, IParameter<T>, IArrayElement
    {
        private T _value;
        private T _previousValue;
        private T _defaultValue;
        /// <summary>
        /// False until the first set through SetValueCore; while false, setting the default value
        /// also writes the value.
        /// </summary>
        private bool _valueSet;
        private bool _enabled = true;
        private string _formattedValue;
        private ParameterDataElement _dataElement;

        public Parameter()
        {
            // State|Preset, the same default that ParameterArray gives its elements.
            SaveRecallType = (int)(Agilent.SA.Serialize.SaveRecallType.State | Agilent.SA.Serialize.SaveRecallType.Preset);
        }

        public virtual T Value
        {
            get { return _value; }
            set { SetValue(value); }
        }

        public T PreviousValue
        {
            get { return _previousValue; }
        }

        public T DefaultValue
        {
            get { return _defaultValue; }
            set
            {
                // Compared before the assignment, so DefaultValueChanged is raised only for a real
                // change, but the value is still updated on every call while unset.
                bool changed = !EqualityComparer<T>.Default.Equals(_defaultValue, value);
                _defaultValue = value;
                if (!_valueSet)
                {
                    // Coerced like any set, but raises no ValueChanged or DataTouched and leaves
                    // _valueSet false; for example, a DoubleParameter with MaxValue 10 given a
                    // default of 12 keeps 12 as DefaultValue while Value and PreviousValue become
                    // 10.
                    _value = Coerce(value);
                    _previousValue = _value;
                }
                if (changed && DefaultValueChanged != null)
                {
                    DefaultValueChanged(this, EventArgs.Empty);
                }
            }
        }

        public bool Enabled
        {
            get { return _enabled; }
            set
            {
                // Setting the same state again raises nothing.
                if (_enabled == value)
                {
                    return;
                }
                _enabled = value;
                if (EnabledChanged != null)
                {
                    EnabledChanged(this, EventArgs.Empty);
                }
            }
        }

        public string DisabledErrorMessage { get; set; }

        public SaveRecallFlags SaveRecallType { get; set; }

        /// <summary>True once the value has been set; until then the default value sets it.</summary>
        protected bool ValueSet
        {
            get { return _valueSet; }
        }

        public IParameterArray ParameterArray { get; private set; }

        IParameterArray IArrayElement.Owner
        {
            // Called only by the owning array when it creates the element.
            set { ParameterArray = value; }
        }

        public string FormattedValue
        {
            // Text set explicitly wins until the next value change clears it at the line that
            // stores the new value; otherwise the current value is formatted on each read.
            get { return _formattedValue ?? Format(_value); }
            set { _formattedValue = value; }
        }

        /// <summary>The parameter's value as a SCPI data element.</summary>
        public ParameterDataElement DataElement
        {
            // Created once and reused, so every caller shares one SCPI element for this parameter.
            get { return _dataElement ?? (_dataElement = new ParameterDataElement(this)); }
        }

        public event EventHandler ValueChanged;
        public event EventHandler AfterValueChanged;
        public event EventHandler DataTouched;
        public event EventHandler AfterDataTouched;
        public event EventHandler EnabledChanged;
        public event EventHandler DefaultValueChanged;

        object IParameter.Value
        {
            get { return _value; }
            // Untyped callers, such as the array's value view, pass through ConvertValue before
            // the normal set path.
            set { SetValue(ConvertValue(value)); }
        }

        object IDataObject.Value
        {
            get { return _value; }
        }

        object IParameter.PreviousValue
        {
            get { return _previousValue; }
        }

        object IParameter.DefaultValue
        {
            get { return _defaultValue; }
            // Converted the same way as an untyped value, so enum parameters also accept mnemonic
            // text here.
            set { DefaultValue = ConvertValue(value); }
        }

        protected void SetValue(T value)
        {
            // Opens a ParameterSet around the whole set, so handlers see a nonzero
            // ParameterSet.Current, and sets made by handlers share it.
            using (ParameterSet.Begin())
            {
                SetValueCore(value);
            }
        }

        private void SetValueCore(T value)
        {
            // The comparison uses the coerced value; for example, with MaxValue 10 and Value 10,
            // setting 15 coerces to 10, raises no ValueChanged, still raises DataTouched and makes
            // PreviousValue 10.
            value = Coerce(value);
            bool changed = !EqualityComparer<T>.Default.Equals(_value, value);
            _valueSet = true;
            // Updated on every set, even an unchanged one, so after setting the same value again
            // PreviousValue equals Value.
            _previousValue = _value;
            if (changed)
            {
                // Stored before the handlers run, so they read the new value and PreviousValue
                // gives the old one.
                _value = value;
                _formattedValue = null;
                if (ValueChanged != null)
                {
                    ValueChanged(this, EventArgs.Empty);
                }
                if (AfterValueChanged != null)
                {
                    AfterValueChanged(this, EventArgs.Empty);
                }
            }
            // Raised for every set, changed or not, after the change events.
            if (DataTouched != null)
            {
                DataTouched(this, EventArgs.Empty);
            }
            if (AfterDataTouched != null)
            {
                AfterDataTouched(this, EventArgs.Empty);
            }
        }

        /// <summary>Brings a value into the parameter's range; the base accepts any value.</summary>
        protected virtual T Coerce(T value)
        {
            return value;
        }

        /// <summary>Converts a value given as object to T.</summary>
        protected virtual T ConvertValue(object value)
        {
            // An exact T is used as is, null becomes default(T), and anything else goes through
            // Convert.ChangeType with the invariant culture; for example, "1.5" becomes 1.5 for a
            // double, and text that cannot convert throws FormatException or InvalidCastException.
            if (value is T)
            {
                return (T)value;
            }
            if (value == null)
            {
                return default(T);
            }
            return (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
        }

        protected virtual string Format(T value)
        {
            // The invariant culture keeps the text independent of the machine's locale.
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }
    }

    public class BooleanParameter : Parameter<bool>, IBooleanParameter
    {
        public bool DefaultEnableState { get; set; }

        protected override string Format(bool value)
        {
            return value ? "On" : "Off";
        }
    }

    public class StringParameter : Parameter<string>, IStringParameter
    {
        public int MaximumLength { get; set; }
        public bool TrimWhitespace { get; set; }

        /// <summary>
        /// Trims before cutting; for example, with TrimWhitespace and MaximumLength 3, "  abcd "
        /// becomes "abcd" and then "abc". A MaximumLength of 0 or less sets no limit, and null
        /// passes through.
        /// </summary>
        protected override string Coerce(string value)
        {
            if (value != null && TrimWhitespace)
            {
                value = value.Trim();
            }
            if (value != null && MaximumLength > 0 && value.Length > MaximumLength)
            {
                value = value.Substring(0, MaximumLength);
            }
            return value;
        }
    }

    /// <summary>A numeric parameter whose value is kept within [MinValue, MaxValue]; a limit raises its event when it changes.</summary>
    public abstract class NumericParameter<T> : Parameter<T>, INumericParameter<T> where T : struct, IComparable<T>
    {
        private T _min;
        private T _max;

        /// <summary>
        /// Sets the limits directly, with no check and no event; derived classes pass the full
        /// range of their type.
        /// </summary>
        protected NumericParameter(T min, T max)
        {
            _min = min;
            _max = max;
        }

        public T MinValue
        {
            get { return _min; }
            set
            {
                // A new minimum above the current maximum throws, so to move [0,10] to [20,30],
                // set MaxValue to 30 before MinValue to 20.
                if (value.CompareTo(_max) > 0)
                {
                    throw new ArgumentOutOfRangeException("MinValue", Key + ": minimum above maximum");
                }
                bool changed = value.CompareTo(_min) != 0;
                _min = value;
                if (changed && MinValueChanged != null)
                {
                    MinValueChanged(this, EventArgs.Empty);
                }
                // Re-applies the value under the new limits: a set value is set again, which
                // clamps it and raises ValueChanged if it moved, and always raises DataTouched; an
                // unset value takes the default again, coerced, and stays unset.
                if (ValueSet)
                {
                    Value = Value;
                }
                else
                {
                    DefaultValue = DefaultValue;
                }
            }
        }

        public T MaxValue
        {
            get { return _max; }
            set
            {
                // A new maximum below the current minimum throws, so to move [20,30] to [0,10],
                // set MinValue first.
                if (value.CompareTo(_min) < 0)
                {
                    throw new ArgumentOutOfRangeException("MaxValue", Key + ": maximum below minimum");
                }
                bool changed = value.CompareTo(_max) != 0;
                _max = value;
                if (changed && MaxValueChanged != null)
                {
                    MaxValueChanged(this, EventArgs.Empty);
                }
                if (ValueSet)
                {
                    Value = Value;
                }
                else
                {
                    DefaultValue = DefaultValue;
                }
            }
        }

        public INumericStepProvider StepProvider { get; set; }
        public INumericStepProvider RpgProvider { get; set; }
        public object EntryQuantizer { get; set; }
        public string FormatString { get; set; }

        public event EventHandler MinValueChanged;
        public event EventHandler MaxValueChanged;

        object INumericParameter.MinValue
        {
            get { return _min; }
            // Converted like a value, so untyped callers can pass strings or other numeric types.
            set { MinValue = ConvertValue(value); }
        }

        object INumericParameter.MaxValue
        {
            get { return _max; }
            set { MaxValue = ConvertValue(value); }
        }

        protected override T Coerce(T value)
        {
            // Clamps to the limits; for example, with [0,10], -3 becomes 0, 12 becomes 10 and 5
            // stays 5.
            if (value.CompareTo(_min) < 0)
            {
                return _min;
            }
            if (value.CompareTo(_max) > 0)
            {
                return _max;
            }
            return value;
        }
    }

    public class IntParameter : NumericParameter<int>, IIntParameter
    {
        /// <summary>
        /// The full int range, so by default no value is clamped.
        /// </summary>
        public IntParameter() : base(int.MinValue, int.MaxValue) { }

        public IIntParameter DynamicMin { get; set; }
        public IIntParameter DynamicMax { get; set; }
    }

    public class DoubleParameter : NumericParameter<double>, IDoubleParameter
    {
        /// <summary>
        /// Infinite limits, so by default no finite value is clamped.
        /// </summary>
        public DoubleParameter() : base(double.NegativeInfinity, double.PositiveInfinity) { }

        public IDoubleParameter DynamicMin { get; set; }
        public IDoubleParameter DynamicMax { get; set; }
        public object Accuracy { get; set; }

        protected override double Coerce(double value)
        {
            // Double.CompareTo orders NaN below every value, so without this check NaN would be
            // clamped to MinValue; here it is kept.
            return double.IsNaN(value) ? value : base.Coerce(value);
        }

        protected override string Format(double value)
        {
            // The round-trip "R" format writes enough digits to parse back to the same double.
            return value.ToString("R", CultureInfo.InvariantCulture);
        }
    }

    public class FrequencyParameter : DoubleParameter, IFrequencyParameter { }
    public class AmplitudeParameter : DoubleParameter, IAmplitudeParameter { }
    public class RelativeAmplitudeParameter : DoubleParameter, IRelativeAmplitudeParameter { }
    public class TimeParameter : DoubleParameter, ITimeParameter { }
    public class ImpedanceParameter : DoubleParameter, IImpedanceParameter { }

    /// <summary>Per-member information of an enum parameter: SCPI mnemonic, number, enabled state.</summary>
    public class EnumMemberInfo
    {
        /// <summary>
        /// The name comes from the value's ToString, the number from Convert.ToInt32 of the enum
        /// value, and the tag is null.
        /// </summary>
        public EnumMemberInfo(object value, string scpiMnemonic)
            : this(value, value.ToString(), null, scpiMnemonic, Convert.ToInt32(value, CultureInfo.InvariantCulture))
        {
        }

        public EnumMemberInfo(object value, string name, object tag, string scpiMnemonic, int number)
        {
            Value = value;
            Name = name;
            Tag = tag;
            ScpiMnemonic = scpiMnemonic;
            Number = number;
            Enabled = true;
        }

        public object Value { get; private set; }
        public string Name { get; private set; }
        public object Tag { get; private set; }
        public string ScpiMnemonic { get; set; }
        public int Number { get; private set; }
        public bool Enabled { get; set; }
        public string DisabledErrorMessage { get; set; }
    }

    /// <summary>The members of an enum parameter, keyed by enum value.</summary>
    public class EnumMemberInfoHashtable : IEnumerable
    {
        private readonly Hashtable _members = new Hashtable();
        private readonly List<EnumMemberInfo> _ordered = new List<EnumMemberInfo>();

        public void Add(EnumMemberInfo info)
        {
            // Replacing a member removes the old entry from the order and appends the new one, so
            // a replaced member moves to the end of enumeration.
            if (_members.Contains(info.Value))
            {
                _ordered.Remove((EnumMemberInfo)_members[info.Value]);
            }
            _members[info.Value] = info;
            _ordered.Add(info);
        }

        public EnumMemberInfo this[object value]
        {
            // A null key returns null, where Hashtable would throw ArgumentNullException.
            get { return value == null ? null : (EnumMemberInfo)_members[value]; }
        }

        public int Count
        {
            get { return _ordered.Count; }
        }

        public IEnumerator GetEnumerator()
        {
            return _ordered.GetEnumerator();
        }
    }

    /// <summary>A parameter whose value is a member of the enum T; a member's SCPI mnemonic is its [ScpiName], else its name.</summary>
    public class EnumParameter<T> : Parameter<T>, IEnumParameter<T> where T : struct
    {
        private EnumMemberInfoHashtable _members;

        public EnumParameter() : this(true) { }

        public EnumParameter(bool addAllMembers) : this(addAllMembers, null) { }

        public EnumParameter(bool addAllMembers, object members)
        {
            // A given table is stored, not copied, so members added here also appear in the
            // caller's table.
            _members = members as EnumMemberInfoHashtable ?? new EnumMemberInfoHashtable();
            if (addAllMembers)
            {
                foreach (T value in Enum.GetValues(typeof(T)))
                {
                    // Only values missing from the table are added, so entries already in a given
                    // table keep their mnemonics.
                    if (_members[value] == null)
                    {
                        _members.Add(new EnumMemberInfo(value, ScpiNameOf(value)));
                    }
                }
            }
        }

        /// <summary>The member's [ScpiName], else its name.</summary>
        private static string ScpiNameOf(T value)
        {
            return ScpiText.ScpiNameOf(typeof(T).GetField(value.ToString()));
        }

        public EnumMemberInfoHashtable Members
        {
            get { return _members; }
            // Null becomes an empty table, so lookups never see a null table.
            set { _members = value ?? new EnumMemberInfoHashtable(); }
        }

        public EnumMemberInfo GetEnumMemberInfo(object enumValue)
        {
            // Unknown values are added as new members with the argument's ToString as mnemonic, so
            // this lookup can grow Members; for example, passing the int 5 adds a member whose
            // mnemonic is "5".
            EnumMemberInfo info = _members[ConvertValue(enumValue)];
            if (info == null)
            {
                info = new EnumMemberInfo(ConvertValue(enumValue), enumValue.ToString());
                _members.Add(info);
            }
            return info;
        }

        /// <summary>Sets the value from a member name, SCPI mnemonic (long or short form) or number.</summary>
        public void Parse(string text)
        {
            Value = ParseMember(text);
        }

        protected T ParseMember(string text)
        {
            // Matches in three passes: first member names or mnemonics in member order, then any
            // enum name even if it is not a member, then member numbers. Text is trimmed, names
            // and mnemonics match case-insensitively, and null is treated as empty text.
            string t = (text ?? string.Empty).Trim();
            foreach (EnumMemberInfo info in _members)
            {
                if (string.Equals(info.Name, t, StringComparison.OrdinalIgnoreCase) || MnemonicMatches(info.ScpiMnemonic, t))
                {
                    return (T)info.Value;
                }
            }
            foreach (string name in Enum.GetNames(typeof(T)))
            {
                if (string.Equals(name, t, StringComparison.OrdinalIgnoreCase))
                {
                    return (T)Enum.Parse(typeof(T), name);
                }
            }
            foreach (EnumMemberInfo info in _members)
            {
                // Compares exact invariant digit text, so "2" matches member number 2 but "02" and
                // " 2" do not.
                if (info.Number.ToString(CultureInfo.InvariantCulture) == t)
                {
                    return (T)info.Value;
                }
            }
            throw new ArgumentException("'" + text + "' is not a member of " + typeof(T).Name, "text");
        }

        /// <summary>True when text is the long form or the short (upper-case) form of a SCPI mnemonic.</summary>
        public static bool MnemonicMatches(string mnemonic, string text)
        {
            // A member with no mnemonic can match only by name or number.
            if (string.IsNullOrEmpty(mnemonic))
            {
                return false;
            }
            if (string.Equals(mnemonic, text, StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }
            return string.Equals(ScpiText.ShortForm(mnemonic), text, StringComparison.OrdinalIgnoreCase);
        }

        public IParameter CreateSimilarEnumParameter(bool copyValue, bool copyMembers, object key)
        {
            // With copyMembers, the new parameter shares this parameter's table and adds nothing;
            // without it, the new parameter builds a fresh table with every enum value.
            EnumParameter<T> p = new EnumParameter<T>(!copyMembers, copyMembers ? _members : null);
            // A non-string key falls back to this parameter's key.
            p.Key = key as string ?? Key;
            // Set before Value, so when copyValue is false the new parameter's value is this
            // parameter's default.
            p.DefaultValue = DefaultValue;
            p.SaveRecallType = SaveRecallType;
            if (copyValue)
            {
                p.Value = Value;
            }
            return p;
        }

        protected override T ConvertValue(object value)
        {
            if (value is T)
            {
                return (T)value;
            }
            // Strings are parsed as members and throw ArgumentException when none matches.
            string s = value as string;
            if (s != null)
            {
                return ParseMember(s);
            }
            // Other values, such as ints, become enum values through Enum.ToObject without a check
            // against Members.
            return (T)Enum.ToObject(typeof(T), value);
        }

        protected override string Format(T value)
        {
            // Shows the member name rather than its SCPI mnemonic, and falls back to the enum name
            // when the value is not a member.
            EnumMemberInfo info = _members[value];
            return info != null ? info.Name : value.ToString();
        }
    }

    /// <summary>A parameter holding a list of values of type T.</summary>
    public class SAListParameter<T> : Parameter<ListValue>, IListParameter
    {
        private Type _elementType = typeof(T);

        public SAListParameter()
        {
            // The value is still unset, so this empty list also becomes Value and PreviousValue.
            DefaultValue = new ListValue(new T[0]);
        }

        public Type ElementType
        {
            get { return _elementType; }
            // Can be changed to a type other than T; nothing here checks it against the list's
            // contents.
            set { _elementType = value; }
        }
    }

    public class OnOffParameter : EnumParameter<OnOffValue>, IOnOffParameter
    {
        /// <summary>
        /// Passing false skips the automatic members, so only OFF and ON are added, each with the
        /// mnemonic given here.
        /// </summary>
        public OnOffParameter() : base(false)
        {
            Members.Add(new EnumMemberInfo(OnOffValue.OFF, "OFF"));
            Members.Add(new EnumMemberInfo(OnOffValue.ON, "ON"));
        }
    }

    /// <summary>
    /// An enum parameter class whose members are defined once, by the derived class TSelf.
    /// </summary>
    public abstract class EnumParamPreDefMemberBase<TEnum, TSelf> : EnumParameter<TEnum>
        where TEnum : struct
        where TSelf : EnumParamPreDefMemberBase<TEnum, TSelf>
    {
        /// <summary>
        /// Passes the arguments through unchanged; TSelf only ties each derived class to its own
        /// base type.
        /// </summary>
        protected EnumParamPreDefMemberBase(bool addAllMembers, object members)
            : base(addAllMembers, members)
        {
        }
    }
}

namespace Keysight.SA.Data
{
    public interface IExpRepeatParameter : IEnumParameter<ExpRepeatParameter.ExpRepeat>
    {
    }

    /// <summary>The averaging mode of a measurement: exponential or repeat.</summary>
    public class ExpRepeatParameter : EnumParameter<ExpRepeatParameter.ExpRepeat>, IExpRepeatParameter
    {
        public enum ExpRepeat
        {
            Exponential,
            Repeat,
        }
    }
}

namespace Keysight.SA.Data
{
    /// <summary>
    /// A parameter's SCPI data element: a CCL element of the parameter's kind, made once with the parameter's
    /// value and given each new value of the parameter, which SCPI commands fill and queries read.
    /// </summary>
    public class ParameterDataElement
    {
        private readonly IParameter _parameter;
        private DataElement _inner;

        public ParameterDataElement(IParameter parameter)
        {
            _parameter = parameter;
        }

        public DataElement InnerDataElement
        {
            get
            {
                // Made on first use from the parameter's current value and subscribed to
                // ValueChanged once, so later changes reach it without another lookup.
                if (_inner == null)
                {
                    _inner = Create(_parameter.Value);
                    _parameter.ValueChanged += (s, e) => _inner.Value = _parameter.Value;
                }
                return _inner;
            }
        }

        /// <summary>The parameter's value; setting it sets the parameter and its SCPI element.</summary>
        public object Value
        {
            get { return _parameter.Value; }
            set
            {
                // Sets the parameter through its conversion and coercion, then writes the
                // resulting value back, which also covers sets that raised no ValueChanged, such
                // as a value clamped to the current one.
                _parameter.Value = value;
                InnerDataElement.Value = _parameter.Value;
            }
        }

        private static DataElement Create(object value)
        {
            // The element kind is chosen once from the runtime type of the first value: bool, int,
            // double or enum, and any other type, such as a list value, becomes a string element.
            if (value is bool)
            {
                return new BooleanDataElement((bool)value);
            }
            if (value is int)
            {
                return new IntDataElement((int)value);
            }
            if (value is double)
            {
                return new DoubleDataElement((double)value, null);
            }
            if (value is Enum)
            {
                return new EnumDataElement((Enum)value);
            }
            return new StringDataElement(Convert.ToString(value, CultureInfo.InvariantCulture));
        }
    }

    /// <summary>
    /// An action a SCPI command runs: its delegate is called with the values of its method parameters,
    /// which the command's SCPI parameters fill.
    /// </summary>
    public class ImmediateAction : DataObject, IScpiFactoryObject
    {
        public ImmediateAction()
        {
            // New actions start visible and enabled.
            CustomerVisible = true;
            Enabled = true;
        }

        public System.Delegate CallbackDelegate { get; set; }
        /// <summary>
        /// Together with MethodParameters, fills the values the delegate is called with.
        /// </summary>
        public Keysight.Ccl.Api.UI.Scpi.ScpiParameter[] ScpiParameters { get; set; }
        public Keysight.Ccl.Api.UI.IScpiSetting[] MethodParameters { get; set; }
        public bool IsArray { get; set; }
        public bool Enabled { get; set; }
    }
}
