using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using Agilent.SA.InstInterfaces;
using Agilent.SA.Types;
using Keysight.SA.AppCommon;

namespace Keysight.SA.Data
{
    /// <summary>A parameter made of a set of parameters, one per key; its value is the current key's.</summary>
    public interface ISetParameter : IParameter
    {
        ICollection GetKeys();
        IParameter GetParameter(object key);
        IParameter GetParameter();
        IParameter GetDefaultParameter();
        void Refresh();
        object CreateClone();
        void CreateScpi(ScpiExtender scpiExtender);
        void RemoveFromScpiTable(Hashtable scpiTable);
        void DisableSaveRecall();
    }

    /// <summary>
    /// A set of parameters keyed by signal input; the current key is the system's "Input Port", the default
    /// key the first one.
    /// </summary>
    public abstract class SetParameter<TValue, TParam> : Parameter<TValue>, ISetParameter
        where TParam : Parameter<TValue>, new()
    {
        /// <summary>
        /// GetDefaultParameter and the fallback in CurrentKey both take the first key this
        /// dictionary enumerates.
        /// </summary>
        private readonly Dictionary<SignalInput, TParam> _parameters = new Dictionary<SignalInput, TParam>();

        /// <summary>
        /// Each key must appear only once, since Add throws on a repeated input. An empty keys list
        /// leaves no key for CurrentKey, so reading Value or GetParameter() then throws.
        /// </summary>
        protected SetParameter(IEnumerable<SignalInput> keys, string key)
        {
            Key = key;
            foreach (SignalInput input in keys)
            {
                // Element keys are the set's key plus the input name: key "Freq" and input RF give
                // "Freq:RF".
                TParam parameter = new TParam { Key = key + ":" + input };
                // A change to any element runs Refresh, so the set's own change events follow its
                // current element.
                parameter.ValueChanged += (s, e) => Refresh();
                _parameters.Add(input, parameter);
            }
        }

        private SignalInput CurrentKey
        {
            get
            {
                ISystemDataService system = InstrumentServiceProvider.GetService<ISystemDataService>();
                // With no system service the lookup uses default(SignalInput); any input that is
                // not a key falls back to the first key.
                SignalInput input = system == null ? default(SignalInput) : system.DataDictionary.SafeGetValue<SignalInput>("Input Port");
                return _parameters.ContainsKey(input) ? input : _parameters.Keys.First();
            }
        }

        public override TValue Value
        {
            get { return _parameters[CurrentKey].Value; }
            // This writes the element, whose ValueChanged handler then brings the set's value up
            // to date through Refresh.
            set { _parameters[CurrentKey].Value = value; }
        }

        public ICollection GetKeys()
        {
            return _parameters.Keys;
        }

        public IParameter GetParameter(object key)
        {
            TParam parameter;
            // A key that is not a SignalInput, or is not in the set, gives null.
            return key is SignalInput && _parameters.TryGetValue((SignalInput)key, out parameter) ? parameter : null;
        }

        public IParameter GetParameter()
        {
            return _parameters[CurrentKey];
        }

        public IParameter GetDefaultParameter()
        {
            return _parameters.Values.First();
        }

        /// <summary>Takes the current key's value as the set's value, raising the change events when it differs.</summary>
        public void Refresh()
        {
            SetValue(_parameters[CurrentKey].Value);
        }

        public object CreateClone()
        {
            // The concrete type needs a public constructor taking (IEnumerable<SignalInput>,
            // string). Values its constructor sets are then overwritten by the copies below.
            SetParameter<TValue, TParam> clone = (SetParameter<TValue, TParam>)Activator.CreateInstance(GetType(), _parameters.Keys.ToArray(), Key);
            foreach (KeyValuePair<SignalInput, TParam> entry in _parameters)
            {
                clone._parameters[entry.Key].DefaultValue = entry.Value.DefaultValue;
                clone._parameters[entry.Key].Value = entry.Value.Value;
            }
            return clone;
        }

        /// <summary>The elements have no SCPI of their own: the set's SCPI reaches the current key's element.</summary>
        public void CreateScpi(ScpiExtender scpiExtender)
        {
        }

        /// <summary>
        /// Only the elements are removed; the set's own entry is left in the table.
        /// </summary>
        public void RemoveFromScpiTable(Hashtable scpiTable)
        {
            foreach (TParam parameter in _parameters.Values)
            {
                scpiTable.Remove(parameter);
            }
        }

        public void DisableSaveRecall()
        {
            // Both the set and every element are left out of save/recall.
            SaveRecallType = (int)Agilent.SA.Serialize.SaveRecallType.None;
            foreach (TParam parameter in _parameters.Values)
            {
                parameter.SaveRecallType = (int)Agilent.SA.Serialize.SaveRecallType.None;
            }
        }
    }

    /// <summary>A frequency per signal input.</summary>
    public class FrequencySetParameter : SetParameter<double, FrequencyParameter>
    {
        public FrequencySetParameter(IEnumerable<SignalInput> keys, string key) : base(keys, key) { }

        /// <summary>
        /// This is null for an input that is not a key, because GetParameter returns null for it.
        /// </summary>
        public IFrequencyParameter GetFreqParm(SignalInput input)
        {
            return (IFrequencyParameter)GetParameter(input);
        }
    }

    /// <summary>A frequency per input port, as the center frequency of the inputs.</summary>
    public class InputFreqSetParameter : FrequencySetParameter
    {
        public InputFreqSetParameter(IEnumerable<SignalInput> keys, string key) : base(keys, key) { }

        /// <summary>
        /// Only inputs that are keys of both sets are copied; the others keep their own value.
        /// </summary>
        public void SetAllValues(InputFreqSetParameter source)
        {
            foreach (SignalInput input in GetKeys())
            {
                IFrequencyParameter from = source.GetFreqParm(input);
                if (from != null)
                {
                    GetFreqParm(input).Value = from.Value;
                }
            }
        }
    }

    /// <summary>Whether the measurement supports each signal input.</summary>
    public class SupportedInputParameter : SetParameter<bool, BooleanParameter>
    {
        /// <summary>The inputs of a measurement on the RF input only.</summary>
        public static readonly SignalInput[] RfInputSet = { SignalInput.RF };

        public SupportedInputParameter(IEnumerable<SignalInput> supported, string key)
            : base(Enum.GetValues(typeof(SignalInput)).Cast<SignalInput>().Distinct(), key)
        {
            foreach (SignalInput input in supported)
            {
                // Inputs not listed keep the element's initial value.
                GetParameter(input).DefaultValue = true;
                GetParameter(input).Value = true;
            }
        }
    }
}
