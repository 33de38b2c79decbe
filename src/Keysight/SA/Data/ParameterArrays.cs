/*
 * Keeps fixed-size arrays of parameter objects, where a factory delegate makes each element and
 * the element takes the array's save/recall flags, enabled state and owner. Changing Size trims
 * elements from the end or appends new ones. Setting SaveRecallType or Enabled on the array pushes
 * the value to every existing element and stores it for elements added later. The typed subclasses
 * create their elements through a parameterless constructor of a Parameter<T> subclass, and their
 * explicit interface indexers return those elements under their own interface types. Value is a
 * fixed-size list view that reads and writes the element values directly.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using Keysight.Ccl.Api.UI;

namespace Keysight.SA.Data
{
    public interface IParameterArray : IEnumerable, IScpiFactoryObject
    {
        string Key { get; set; }
        int Size { get; set; }
        IParameter this[int index] { get; }
        int FindIndex(object element);
        SaveRecallFlags SaveRecallType { get; set; }
        bool Enabled { get; set; }
        /// <summary>
        /// A view over the element values, not a copy of them.
        /// </summary>
        IList Value { get; }
        /// <summary>
        /// copyValues copies each element's value and copyAttributes copies each element's Enabled;
        /// default values are always copied.
        /// </summary>
        IParameterArray CreateSimilarParameterArray(bool copyValues, bool copyAttributes);
    }

    public interface IParameterArray<T> : IParameterArray
    {
        /// <summary>
        /// Hides the untyped indexer, so callers that hold the typed interface get
        /// IParameter&lt;T&gt; without a cast.
        /// </summary>
        new IParameter<T> this[int index] { get; }
    }

    public interface IBooleanParameterArray : IParameterArray<bool>
    {
        new IBooleanParameter this[int index] { get; }
    }

    public interface IIntParameterArray : IParameterArray<int>
    {
        new IIntParameter this[int index] { get; }
    }

    public interface INumericParameterArray : IParameterArray
    {
        new INumericParameter this[int index] { get; }
    }

    public interface IStringParameterArray : IParameterArray<string>
    {
        new IStringParameter this[int index] { get; }
    }

    public interface IEnumParameterArray : IParameterArray
    {
        new IEnumParameter this[int index] { get; }
    }

    public interface IEnumParameterArray<T> : IEnumParameterArray, IParameterArray<T>
    {
        new IEnumParameter<T> this[int index] { get; }
    }

    public interface IListParameterArray : IParameterArray<ListValue>
    {
        new IListParameter this[int index] { get; }
    }

    /// <summary>
    /// A fixed-size array of parameters of one kind; each element is a parameter with its own events.
    /// </summary>
    public class ParameterArray : DataObject, IParameterArray
    {
        /// <summary>
        /// The elements in index order; its Count is the array's Size.
        /// </summary>
        private readonly List<IParameter> _elements = new List<IParameter>();
        /// <summary>
        /// Called once for each element added when Size grows, so it must return a new parameter on
        /// every call.
        /// </summary>
        private readonly Func<IParameter> _createElement;
        /// <summary>
        /// Stored so that elements created after a SaveRecallType change get the same flags as the
        /// existing ones.
        /// </summary>
        private SaveRecallFlags _saveRecallType;
        private bool _enabled = true;

        public ParameterArray(int size, Func<IParameter> createElement)
        {
            // Must be assigned before Size is set on the next lines, because the Size setter calls
            // it to build the first elements.
            _createElement = createElement;
            // State|Preset, converted from int to SaveRecallFlags; set before Size so that the
            // initial elements pick it up.
            _saveRecallType = (int)(Agilent.SA.Serialize.SaveRecallType.State | Agilent.SA.Serialize.SaveRecallType.Preset);
            Size = size;
        }

        public int Size
        {
            get { return _elements.Count; }
            set
            {
                // Shrinking drops elements from the end and keeps the rest with their values; for
                // example, going from 5 to 3 removes indexes 4 and 3.
                while (_elements.Count > value)
                {
                    _elements.RemoveAt(_elements.Count - 1);
                }
                // Growing appends new elements and leaves the existing ones untouched; for
                // example, going from 3 to 5 creates indexes 3 and 4 through the factory.
                while (_elements.Count < value)
                {
                    IParameter element = _createElement();
                    // Each new element is set up with the array-level flags, enabled state and
                    // owner before it becomes reachable through the indexer.
                    element.SaveRecallType = _saveRecallType;
                    element.Enabled = _enabled;
                    SetOwner(element);
                    _elements.Add(element);
                }
            }
        }

        public IParameter this[int index]
        {
            // An index outside 0..Size-1 throws ArgumentOutOfRangeException from the list.
            get { return _elements[index]; }
        }

        public int FindIndex(object element)
        {
            // Returns -1 when element is not an IParameter or is not in this array.
            return _elements.IndexOf(element as IParameter);
        }

        public SaveRecallFlags SaveRecallType
        {
            get { return _saveRecallType; }
            set
            {
                // The new flags overwrite any that were set on single elements.
                _saveRecallType = value;
                foreach (IParameter element in _elements)
                {
                    element.SaveRecallType = value;
                }
            }
        }

        public bool Enabled
        {
            get { return _enabled; }
            set
            {
                // Each element raises its own EnabledChanged only if its state actually flips.
                _enabled = value;
                foreach (IParameter element in _elements)
                {
                    element.Enabled = value;
                }
            }
        }

        /// <summary>A live list of the element values: setting an item sets that element.</summary>
        public IList Value
        {
            // Every call returns a new view over the live elements, so its Count follows Size at
            // the moment each member is used.
            get { return new ValueList(this); }
        }

        /// <summary>A new array of the same kind and size, with the values and/or the enabled states copied.</summary>
        public IParameterArray CreateSimilarParameterArray(bool copyValues, bool copyAttributes)
        {
            // When the runtime type has a public constructor taking one int (true of every typed
            // subclass here), that type is created with size 0 so it uses its own element factory;
            // otherwise a plain ParameterArray reuses this array's factory.
            ParameterArray copy = GetType().GetConstructor(new[] { typeof(int) }) != null
                ? (ParameterArray)Activator.CreateInstance(GetType(), 0) : new ParameterArray(0, _createElement);
            copy.Key = Key;
            // Set before Size so the elements created on the next line get the flags; the
            // array-level Enabled is not copied, so the copy starts enabled.
            copy.SaveRecallType = SaveRecallType;
            copy.Size = _elements.Count;
            for (int i = 0; i < _elements.Count; i++)
            {
                // Copied through IParameter.DefaultValue; for Parameter<T> elements whose value
                // has not been set, this also sets the value, so with copyValues false the copy
                // holds the default values.
                copy._elements[i].DefaultValue = _elements[i].DefaultValue;
                if (copyValues)
                {
                    // Goes through the element's Value setter, so conversion, coercion and the
                    // copy element's change events apply.
                    copy._elements[i].Value = _elements[i].Value;
                }
                if (copyAttributes)
                {
                    copy._elements[i].Enabled = _elements[i].Enabled;
                }
            }
            return copy;
        }

        public IEnumerator GetEnumerator()
        {
            // Yields the parameter objects themselves, not their values; use Value to enumerate
            // the values.
            return _elements.GetEnumerator();
        }

        private void SetOwner(IParameter element)
        {
            // Elements that do not implement IArrayElement get no owner; Parameter<T> does, so its
            // ParameterArray property points back here.
            IArrayElement owned = element as IArrayElement;
            if (owned != null)
            {
                owned.Owner = this;
            }
        }

        /// <summary>
        /// A fixed-size list whose items are the element values; adding, inserting, removing and
        /// clearing throw NotSupportedException.
        /// </summary>
        private class ValueList : IList
        {
            private readonly ParameterArray _array;

            public ValueList(ParameterArray array)
            {
                _array = array;
            }

            public object this[int index]
            {
                get { return _array._elements[index].Value; }
                // Writes through the element's Value setter, so the value is converted, coerced
                // and raises events just as a direct set would.
                set { _array._elements[index].Value = value; }
            }

            public int Count { get { return _array._elements.Count; } }
            public bool IsReadOnly { get { return false; } }
            public bool IsFixedSize { get { return true; } }
            public object SyncRoot { get { return _array; } }
            public bool IsSynchronized { get { return false; } }
            public int Add(object value) { throw new NotSupportedException(); }
            public void Clear() { throw new NotSupportedException(); }
            public void Insert(int index, object value) { throw new NotSupportedException(); }
            public void Remove(object value) { throw new NotSupportedException(); }
            public void RemoveAt(int index) { throw new NotSupportedException(); }

            public bool Contains(object value)
            {
                return IndexOf(value) >= 0;
            }

            public int IndexOf(object value)
            {
                for (int i = 0; i < Count; i++)
                {
                    // Static object.Equals handles nulls and compares boxed values, so with values
                    // 1.0 and 2.0, IndexOf(2.0) returns 1 but IndexOf(2) returns -1, because a
                    // boxed int is not equal to a boxed double.
                    if (Equals(this[i], value))
                    {
                        return i;
                    }
                }
                return -1;
            }

            public void CopyTo(Array array, int index)
            {
                // Writes Count items starting at index, and Array.SetValue throws if the target
                // array is too short or of an incompatible type.
                for (int i = 0; i < Count; i++)
                {
                    array.SetValue(this[i], index + i);
                }
            }

            public IEnumerator GetEnumerator()
            {
                // Reads each value as enumeration reaches it, so a value changed mid-enumeration
                // shows its new value.
                for (int i = 0; i < Count; i++)
                {
                    yield return this[i];
                }
            }
        }
    }

    /// <summary>An element that knows the array it belongs to.</summary>
    internal interface IArrayElement
    {
        /// <summary>
        /// Set-only: the array assigns itself as owner when it creates the element.
        /// </summary>
        IParameterArray Owner { set; }
    }

    public class ParameterArray<T, TParam> : ParameterArray, IParameterArray<T>
        where TParam : Parameter<T>, new()
    {
        /// <summary>
        /// The new() constraint lets the base factory create one TParam for each element added.
        /// </summary>
        public ParameterArray(int size) : base(size, () => new TParam()) { }

        public new TParam this[int index]
        {
            // The cast holds because the base factory only creates TParam instances.
            get { return (TParam)base[index]; }
        }

        IParameter<T> IParameterArray<T>.this[int index]
        {
            get { return this[index]; }
        }
    }

    public class BooleanParameterArray : ParameterArray<bool, BooleanParameter>, IBooleanParameterArray
    {
        public BooleanParameterArray(int size) : base(size) { }

        IBooleanParameter IBooleanParameterArray.this[int index]
        {
            get { return this[index]; }
        }
    }

    /// <summary>
    /// Exposes the same elements as int parameters and as numeric parameters.
    /// </summary>
    public class IntParameterArray : ParameterArray<int, IntParameter>, IIntParameterArray, INumericParameterArray
    {
        public IntParameterArray(int size) : base(size) { }

        IIntParameter IIntParameterArray.this[int index]
        {
            get { return this[index]; }
        }

        INumericParameter INumericParameterArray.this[int index]
        {
            get { return this[index]; }
        }
    }

    public class StringParameterArray : ParameterArray<string, StringParameter>, IStringParameterArray
    {
        public StringParameterArray(int size) : base(size) { }

        IStringParameter IStringParameterArray.this[int index]
        {
            get { return this[index]; }
        }
    }

    public class EnumParameterArray<T> : ParameterArray<T, EnumParameter<T>>, IEnumParameterArray<T> where T : struct
    {
        public EnumParameterArray(int size) : base(size) { }

        IEnumParameter<T> IEnumParameterArray<T>.this[int index]
        {
            get { return this[index]; }
        }

        IEnumParameter IEnumParameterArray.this[int index]
        {
            get { return this[index]; }
        }
    }

    /// <summary>
    /// Its elements are list parameters of double, whatever list type a caller expects.
    /// </summary>
    public class ListParameterArray : ParameterArray<ListValue, SAListParameter<double>>, IListParameterArray
    {
        public ListParameterArray(int size) : base(size) { }

        IListParameter IListParameterArray.this[int index]
        {
            get { return this[index]; }
        }
    }
}
