using System;
using System.Collections.Generic;

namespace Keysight.SA.Data
{
    /// <summary>The prefix of the keys of LXI keyed parameters.</summary>
    public static class LxiNames
    {
        /// <summary>
        /// A key "X" has the exact key "LXI:X".
        /// </summary>
        public const string lxiKey = "LXI:";
    }

    /// <summary>
    /// A parameter array whose elements are added and removed by key; an element's exact key is the key with
    /// the LXI prefix.
    /// </summary>
    public interface IKeyedParameter : IParameterArray
    {
        event EventHandler ArrayAdded;
        event EventHandler ArrayRemoved;
        bool KeyedParameterExists(string key);
        bool ExactKeyedParameterExists(string exactKey);
        IParameter GetKeyedIParameter(string key);
        IParameter GetExactKeyedIParameter(string exactKey);
        void AddExactKeyedParameter(string exactKey);
        void AddExactKeyedIParameter(string exactKey, IParameter source);
        void Remove(string key);
    }

    /// <summary>
    /// Time stamps kept per key (LXI event times): each keyed element holds the seconds since the epoch; the
    /// arrays give the epoch seconds, their fractions and the dates of the keyed elements by index.
    /// </summary>
    public class KeyedDateTimeParameter : ParameterArray, IKeyedParameter
    {
        /// <summary>
        /// Mirrors the elements in order, so _keyed[i] is this[i]; Remove relies on this.
        /// </summary>
        private readonly List<IParameter> _keyed = new List<IParameter>();

        public KeyedDateTimeParameter(string key)
            : base(0, () => new DoubleParameter())
        {
            Key = key;
            EpochSecond = new IntParameterArray(0);
            EpochFraction = new ParameterArray(0, () => new DoubleParameter());
            YearMonthDay = new StringParameterArray(0);
        }

        public event EventHandler ArrayAdded;
        public event EventHandler ArrayRemoved;

        public IParameterArray EpochSecond { get; set; }
        public IParameterArray EpochFraction { get; set; }
        public IParameterArray YearMonthDay { get; set; }
        public KeyedDateTimeParameter ActiveMeasKDTParameter { get; set; }

        public string EpochSecondScpi
        {
            get { return Key + ":SECond"; }
        }

        public string EpochFractionScpi
        {
            get { return Key + ":FRACtion"; }
        }

        public bool KeyedParameterExists(string key)
        {
            return ExactKeyedParameterExists(LxiNames.lxiKey + key);
        }

        public bool ExactKeyedParameterExists(string exactKey)
        {
            return GetExactKeyedIParameter(exactKey) != null;
        }

        public IParameter GetKeyedIParameter(string key)
        {
            return GetExactKeyedIParameter(LxiNames.lxiKey + key);
        }

        public IParameter GetExactKeyedIParameter(string exactKey)
        {
            return _keyed.Find(p => p.Key == exactKey);
        }

        public void AddExactKeyedParameter(string exactKey)
        {
            AddExactKeyedIParameter(exactKey, null);
        }

        /// <summary>Adds an element under the exact key, with the value of source when one is given.</summary>
        public void AddExactKeyedIParameter(string exactKey, IParameter source)
        {
            // Growing Size adds the new element at the end, read back at Size - 1.
            Size = Size + 1;
            IParameter element = this[Size - 1];
            // An existing exact key is not checked: a second element is added and lookups find the
            // first.
            element.Key = exactKey;
            if (source != null)
            {
                element.Value = source.Value;
            }
            _keyed.Add(element);
            // Runs before the event so handlers see the three arrays already matching.
            SyncArrays();
            if (ArrayAdded != null)
            {
                // The sender is the exact key, not this parameter.
                ArrayAdded(exactKey, EventArgs.Empty);
            }
        }

        public void Remove(string key)
        {
            IParameter element = GetKeyedIParameter(key);
            if (element == null)
            {
                return;
            }
            int index = _keyed.IndexOf(element);
            _keyed.RemoveAt(index);
            // Shifts later keys and values down one slot: removing B from A, B, C gives slot 1 C's
            // key and value, then Size goes from 3 to 2.
            for (int i = index; i < _keyed.Count; i++)
            {
                this[i].Key = _keyed[i].Key;
                this[i].Value = _keyed[i].Value;
            }
            Size = Size - 1;
            // Rebuilt from the array so it refers to the element objects that remain.
            _keyed.Clear();
            foreach (IParameter p in this)
            {
                _keyed.Add(p);
            }
            SyncArrays();
            if (ArrayRemoved != null)
            {
                ArrayRemoved(LxiNames.lxiKey + key, EventArgs.Empty);
            }
        }

        /// <summary>Takes the epoch values of another time-stamp parameter, element by element.</summary>
        public void CopyEpochValues(KeyedDateTimeParameter source)
        {
            // Only the shared length is copied; sizes and keys stay.
            for (int i = 0; i < Size && i < source.Size; i++)
            {
                this[i].Value = source[i].Value;
            }
            SyncArrays();
        }

        private void SyncArrays()
        {
            EpochSecond.Size = EpochFraction.Size = YearMonthDay.Size = Size;
            for (int i = 0; i < Size; i++)
            {
                double seconds = (double)this[i].Value;
                // 1.5 gives 1, 0.5 and 1970-01-01; -0.25 gives -1 and 0.75, so the fraction is in
                // [0, 1). The whole seconds must fit in an int.
                EpochSecond[i].Value = (int)Math.Floor(seconds);
                EpochFraction[i].Value = seconds - Math.Floor(seconds);
                YearMonthDay[i].Value = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds(seconds).ToString("yyyy-MM-dd");
            }
        }
    }
}
