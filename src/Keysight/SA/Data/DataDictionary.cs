/*
 * Stores named entries in a Hashtable, with a parallel key list that keeps their insertion order,
 * and falls back to the Parent chain for keys it lacks. Storing a DataDictionary as an entry makes
 * this dictionary its parent when it has none, and Remove undoes that link. GetDataCollection,
 * SetDataCollection and PresetDataObjects walk the entries in key order and branch on whether each
 * is a parameter, a parameter array, or a nested dictionary or container, recursing into the last.
 * The static helpers build a Hashtable for a given list of keys, searching the parents too.
 */
using System;
using System.Collections;

using Agilent.SA.InstInterfaces;
using Agilent.SA.Serialize;

namespace Keysight.SA.Data
{
    /// <summary>
    /// A named store of parameters, parameter arrays, nested dictionaries and plain objects.
    /// A dictionary added to another gets it as its parent, and a key missing here is looked up in the parents.
    /// Save/recall and preset walk the parameters whose SaveRecallType flags match.
    /// </summary>
    public class DataDictionary : IDataDictionary
    {
        /// <summary>
        /// _table and _order must hold the same keys; Add, Remove and Clear change both together,
        /// and Keys, Count and every walk follow _order.
        /// </summary>
        private readonly Hashtable _table = new Hashtable();
        private readonly ArrayList _order = new ArrayList();
        private readonly object _syncRoot = new object();

        public DataDictionary(string name)
        {
            Name = name;
        }

        public string Name { get; set; }

        public IDataDictionary Parent { get; set; }

        /// <summary>
        /// None of the methods in this class take this lock themselves.
        /// </summary>
        public object SyncRoot
        {
            get { return _syncRoot; }
        }

        /// <summary>
        /// Returns a copy, so a caller can add or remove keys while iterating the result.
        /// </summary>
        public ICollection Keys
        {
            get { return (ICollection)_order.Clone(); }
        }

        /// <summary>
        /// Counts only this dictionary's own keys, not its parents'.
        /// </summary>
        public int Count
        {
            get { return _order.Count; }
        }

        public object this[string key]
        {
            // Searches the parents too and gives null for a missing key rather than throwing.
            get { return SafeGet(key, true); }
            // A new key is appended to _order; an existing key keeps its position and only its
            // value is replaced.
            set
            {
                if (!_table.ContainsKey(key))
                {
                    Add(key, value);
                }
                else
                {
                    _table[key] = value;
                    Adopt(value);
                }
            }
        }

        /// <summary>The entry under a key held as an object, as the export serializers look keys up.</summary>
        public object this[object key]
        {
            // A key that is not a string throws InvalidCastException from the cast.
            get { return this[(string)key]; }
        }

        public void Add(string key, object value)
        {
            // Hashtable.Add throws on a duplicate or null key before _order is touched, so the two
            // collections stay in step.
            _table.Add(key, value);
            _order.Add(key);
            Adopt(value);
        }

        private void Adopt(object value)
        {
            // Only an orphan dictionary is claimed, so a child stored in two dictionaries keeps
            // its first parent; storing a dictionary in itself never makes it its own parent.
            DataDictionary child = value as DataDictionary;
            if (child != null && child.Parent == null && child != this)
            {
                child.Parent = this;
            }
        }

        public void Remove(string key)
        {
            if (_table.ContainsKey(key))
            {
                DataDictionary child = _table[key] as DataDictionary;
                // The parent link is cleared only when this dictionary set it, leaving a child
                // owned elsewhere untouched.
                if (child != null && child.Parent == this)
                {
                    child.Parent = null;
                }
                _table.Remove(key);
                _order.Remove(key);
            }
        }

        public void Clear()
        {
            // Iterates a copy because Remove changes _order, and changing an ArrayList while
            // enumerating it throws.
            foreach (object key in _order.ToArray())
            {
                Remove((string)key);
            }
        }

        public bool Contains(string key)
        {
            return Contains(key, true);
        }

        public bool Contains(string key, bool searchParents)
        {
            // A null key is answered false here instead of letting Hashtable throw, and is then
            // passed on to the parent.
            if (key != null && _table.ContainsKey(key))
            {
                return true;
            }
            return searchParents && Parent != null && Parent.Contains(key, true);
        }

        public object SafeGet(string key)
        {
            return SafeGet(key, true);
        }

        public object SafeGet(string key, bool searchParents)
        {
            if (key != null && _table.ContainsKey(key))
            {
                return _table[key];
            }
            // Passing true on each step walks the whole chain, so child, parent, then grandparent
            // are tried in that order.
            return searchParents && Parent != null ? Parent.SafeGet(key, true) : null;
        }

        /// <summary>The entry as T; a parameter's value when T is the value's type; default(T) when missing.</summary>
        public T SafeGet<T>(string key)
        {
            // For example, with a parameter whose Value is 3.5 and T = double, the stored
            // parameter is not a double, so the second branch returns 3.5; with T = IParameter the
            // parameter itself is returned.
            object value = SafeGet(key, true);
            if (value is T)
            {
                return (T)value;
            }
            IParameter parameter = value as IParameter;
            if (parameter != null && parameter.Value is T)
            {
                return (T)parameter.Value;
            }
            return default(T);
        }

        public T SafeGetIfExists<T>(string key)
        {
            return SafeGet<T>(key);
        }

        /// <summary>The value of the parameter stored under key, default(T) when missing.</summary>
        public T SafeGetValue<T>(string key)
        {
            // Unlike SafeGet<T>, the parameter is always unwrapped first, so asking for T =
            // IParameter returns default unless the parameter's value is itself an IParameter.
            object value = SafeGet(key, true);
            IParameter parameter = value as IParameter;
            if (parameter != null)
            {
                value = parameter.Value;
            }
            return value is T ? (T)value : default(T);
        }

        public IEnumerator GetEnumerator()
        {
            // Yields pairs in insertion order; changing the dictionary during the loop makes the
            // ArrayList enumerator throw.
            foreach (object key in _order)
            {
                yield return new DictionaryEntry(key, _table[key]);
            }
        }

        #region ISaveRecallable

        public Hashtable GetDataCollection(int flag)
        {
            // Keys whose collected value is null are omitted, including matched parameters whose
            // value is null.
            Hashtable data = new Hashtable();
            foreach (object key in _order)
            {
                object value = CollectValue(_table[key], flag);
                if (value != null)
                {
                    data[key] = value;
                }
            }
            return data;
        }

        private static object CollectValue(object entry, int flag)
        {
            IParameter parameter = entry as IParameter;
            if (parameter != null)
            {
                // The test is a bitwise overlap: a parameter flagged 0x3 is saved for flag 0x2 but
                // not for 0x4.
                return (parameter.SaveRecallType & flag) != 0 ? parameter.Value : null;
            }
            IParameterArray array = entry as IParameterArray;
            if (array != null)
            {
                if ((array.SaveRecallType & flag) == 0)
                {
                    return null;
                }
                // The array is saved as a plain object[], which SetDataCollection later reads back
                // through IList.
                object[] values = new object[array.Size];
                array.Value.CopyTo(values, 0);
                return values;
            }
            // Nested dictionaries and containers give a nested Hashtable; any other kind of entry
            // is left out.
            ISaveRecallable child = AsSaveRecallable(entry);
            return child != null ? child.GetDataCollection(flag) : null;
        }

        private static ISaveRecallable AsSaveRecallable(object entry)
        {
            // A container takes part through its DataDictionary.
            IDataContainer container = entry as IDataContainer;
            if (container != null)
            {
                return container.DataDictionary;
            }
            return entry as ISaveRecallable;
        }

        public void SetDataCollection(Hashtable data)
        {
            foreach (DictionaryEntry item in data)
            {
                string key = item.Key as string;
                // Recall only updates existing keys; keys that are unknown or not strings are
                // skipped, so no entry is ever added.
                if (key == null || !_table.ContainsKey(key))
                {
                    continue;
                }
                object entry = _table[key];
                IParameter parameter = entry as IParameter;
                IParameterArray array = entry as IParameterArray;
                ISaveRecallable child = AsSaveRecallable(entry);
                // When the saved value has the wrong shape for the entry, such as a non-list for
                // an array, the entry is left unchanged.
                if (parameter != null)
                {
                    parameter.Value = item.Value;
                }
                else if (array != null && item.Value is IList)
                {
                    IList values = (IList)item.Value;
                    // Copies min(saved count, Size) elements: five saved values into a size-3
                    // array set three, and two saved values leave the third element as it was.
                    for (int i = 0; i < values.Count && i < array.Size; i++)
                    {
                        array[i].Value = values[i];
                    }
                }
                else if (child != null && item.Value is Hashtable)
                {
                    child.SetDataCollection((Hashtable)item.Value);
                }
            }
        }

        /// <summary>
        /// Sets every parameter whose flags include one of the preset flags of type back to its default;
        /// PresetForced sets them all.
        /// </summary>
        public void PresetDataObjects(SaveRecallType type)
        {
            // Keeps only the two preset bits of type; for Preset | PresetForced this gives the
            // Preset bit, and forced becomes true.
            int presetFlags = (int)(type & (SaveRecallType.Preset | SaveRecallType.PresetIncludeSource));
            bool forced = (type & SaveRecallType.PresetForced) != 0;
            foreach (object key in _order)
            {
                object entry = _table[key];
                IParameter parameter = entry as IParameter;
                IParameterArray array = entry as IParameterArray;
                ISaveRecallable child = AsSaveRecallable(entry);
                if (parameter != null)
                {
                    // With forced set the flag test is skipped and every parameter is reset.
                    if (forced || (parameter.SaveRecallType & presetFlags) != 0)
                    {
                        parameter.Value = parameter.DefaultValue;
                    }
                }
                else if (array != null)
                {
                    if (forced || (array.SaveRecallType & presetFlags) != 0)
                    {
                        foreach (IParameter element in array)
                        {
                            element.Value = element.DefaultValue;
                        }
                    }
                }
                else if (child != null)
                {
                    // Children receive the full type, PresetForced included, and are recursed into
                    // whatever their own flags are.
                    child.PresetDataObjects(type);
                }
            }
        }

        #endregion

        /// <summary>
        /// The entries under the keys that dic or its parents hold: a parameter's value, any other entry (a parameter
        /// array too) as it is stored; the context is not used.
        /// </summary>
        public static Hashtable GetDataCollectionWithNoConversion(DataDictionary dic, ICollection keys, object context)
        {
            Hashtable data = new Hashtable();
            foreach (string key in keys)
            {
                // Looks through the parents too; keys found nowhere are left out of the result.
                object entry = dic.SafeGet(key, true);
                if (entry != null)
                {
                    // Only plain parameters are unwrapped; parameter arrays are stored as the
                    // array objects themselves.
                    data[key] = entry is IParameter ? ((IParameter)entry).Value : entry;
                }
            }
            return data;
        }

        /// <summary>The same entries, with each parameter array as the array of its values.</summary>
        public static Hashtable GetDataCollection(DataDictionary dic, ICollection keys)
        {
            Hashtable data = GetDataCollectionWithNoConversion(dic, keys, null);
            foreach (string key in keys)
            {
                // A key missing from data gives null here, so only actual parameter arrays are
                // converted.
                IParameterArray array = data[key] as IParameterArray;
                if (array != null)
                {
                    object[] values = new object[array.Size];
                    array.Value.CopyTo(values, 0);
                    data[key] = values;
                }
            }
            return data;
        }

        public override string ToString()
        {
            return "DataDictionary(" + Name + ")";
        }
    }
}
