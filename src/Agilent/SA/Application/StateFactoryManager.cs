/*
 * Merges the parameters and SCPI mappings of many StateFactoryBase instances into one shared data
 * dictionary and one shared SCPI table. Add initializes a factory, optionally collects its data,
 * records it by key and subscribes it. Subscribing copies each of the factory's states into the
 * shared dictionary along with its SCPI entries, including those of nested set parameters and
 * immediate actions. Remove and Unsubscribe undo those copies, but Remove only touches entries
 * that still hold the same object as the factory's own. Disposing the manager disposes every
 * recorded factory.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using Agilent.SA.InstInterfaces;
using Keysight.SA.Data;
using Keysight.SA.AppCommon;

namespace Agilent.SA.Application
{
    public class StateFactoryManager : IDisposable
    {
        /// <summary>
        /// Factories keyed by StateFactoryBase.Key. A key can be present only once.
        /// </summary>
        readonly Dictionary<string, StateFactoryBase> _factories = new Dictionary<string, StateFactoryBase>();
        private readonly IDataDictionary _dictionary;
        private readonly ScpiExtender _scpiExtender;

        private bool _disposed;

        public StateFactoryManager(IDataDictionary dic, ScpiExtender scpi)
        {
            _dictionary = dic;
            _scpiExtender = scpi;
        }
        /// <summary>
        /// The order matters: InitializeFactory must create the parameters before
        /// DataCollector.Collect runs and before they are copied into the shared dictionary. A
        /// duplicate key makes Dictionary.Add throw, but only after the factory has been
        /// initialized and collected. With autoSubscribe false, the caller must call SubscribeAll
        /// or Subscribe later.
        /// </summary>
        public void Add(StateFactoryBase factory, bool autoSubscribe = true)
        {
            factory.InitializeFactory();
            if (factory.SkipDataCollect == false)
                DataCollector.Collect(factory, factory.DataDictionary, false, factory.ScpiExtender);

            _factories.Add(factory.Key, factory);
            if (autoSubscribe)
                SubscribeAll(factory);
        }

        public void SubscribeAll(StateFactoryBase factory)
        {
            Subscribe(factory, factory.DataDictionary.Keys);
            if(factory.ImmediateActionList.Count > 0)
                SubscribeImmediateActions(factory);
        }

        /// <summary>
        /// An unknown name is ignored. Keys whose shared entry was later replaced by another
        /// factory's object are left alone, so removing one factory does not remove a state that
        /// another factory provides. The removed factory itself is not disposed.
        /// </summary>
        public void Remove(string factoryName)
        {
            if (_factories.ContainsKey(factoryName))
            {
                IDataDictionary states = _factories[factoryName].DataDictionary;
                foreach (string key in states.Keys)
                {
                    if (_dictionary.Contains(key, false) && Object.ReferenceEquals(states[key], _dictionary[key]))
                        Unsubscribe(key);
                }
		        _factories.Remove(factoryName);
            }
        }

        /// <summary>
        /// Keys that are not in the factory's own dictionary are skipped. The state is stored
        /// first, and then its SCPI entry is copied from the factory's table.
        /// </summary>
        private void Subscribe(StateFactoryBase factory, string key)
        {
            if (factory.DataDictionary.Contains(key) == false) return;

            var state = factory.DataDictionary[key];

            AddState(state, key);

            AddScpi(factory.ScpiTable, state);
        }
        
        /// <summary>
        /// Only states that have an entry in the factory's SCPI table are copied. For a set
        /// parameter, the entries of its nested parameters are copied as well.
        /// </summary>
        protected void AddScpi(Hashtable scpiTable, object state)
        {
            if (scpiTable.Contains(state))
            {
                _scpiExtender.ScpiTable[state] = scpiTable[state];

                var pa = state as ISetParameter;
                if (pa != null)
                {
                    LoadSetParamScpi(scpiTable, pa);
                }
            }
        }
        /// <summary>
        /// If the shared dictionary already holds this exact object, nothing changes. A different
        /// object under the key "PropertyApi" is merged into the existing dictionary, so entries
        /// from both factories survive. Any other key is replaced by the newer state.
        /// </summary>
        protected void AddState(Object state, string key)
        {
            if (_dictionary.Contains(key, false))
            {
                if (!Object.ReferenceEquals(state, _dictionary[key]))
                {
                    if (string.Compare(key, "PropertyApi") == 0)
                    {
                        MergeIDictionaries((IDictionary)state, (IDictionary)_dictionary[key]);
                    }
                    else
                    {
                        _dictionary[key] = state;
                    }
                }
            }
            else
            {
                _dictionary.Add(key, state);
            }
        }

        /// <summary>
        /// Walks nested set parameters recursively. An entry is copied only for a parameter that
        /// appears in the factory's table, but every nested set parameter is searched whether or
        /// not it has an entry.
        /// </summary>
        private void LoadSetParamScpi(Hashtable scpiTable, ISetParameter setParam)
        {
            foreach (var key in setParam.GetKeys())
            {
                var p = setParam.GetParameter(key);

                if (scpiTable.Contains(p))
                {
                    _scpiExtender.ScpiTable[p] = scpiTable[p];
                }

                var setParam2 = p as ISetParameter;
                if (setParam2 != null)
                {
                    LoadSetParamScpi(scpiTable, setParam2);
                }
            }
        }

        public void Subscribe(StateFactoryBase factory, ICollection keys)
        {
            foreach (var key in keys)
                Subscribe(factory, (string)key);
        }

        /// <summary>
        /// The state's own SCPI entry and those of its nested set parameters are removed before the
        /// dictionary entry, while the state can still be looked up by key.
        /// </summary>
        public void Unsubscribe(string key)
        {
            if (_dictionary.Contains(key, false))
            {
                var state = _dictionary[key];
                if (_scpiExtender.ScpiTable.Contains(state))
                    _scpiExtender.ScpiTable.Remove(state);
                if (state as ISetParameter != null)
                    ((ISetParameter)state).RemoveFromScpiTable(_scpiExtender.ScpiTable);
                _dictionary.Remove(key);
            }
        }
        public void Unsubscribe(ICollection keys)
        {
            foreach (var key in keys)
                Unsubscribe((string)key);
        }

        /// <summary>
        /// Each action's value is read from the factory's table by indexer. An action with no entry
        /// there is stored with a null value.
        /// </summary>
        public void SubscribeImmediateActions(StateFactoryBase factory)
        {
            foreach (var ia in factory.ImmediateActionList)
            {
                _scpiExtender.ScpiTable[ia] = factory.ScpiTable[ia];
            }
        }
        
        #region IDispose
        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// The _disposed flag makes repeated calls do nothing. Factories are disposed only on the
        /// explicit path, since no finalizer calls this method with false.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (_disposed) return;

            if (disposing)
            {
                foreach (var factory in _factories.Values)
                {
                    factory.Dispose();
                }
            }

            _disposed = true;
        }
        #endregion

        /// <summary>
        /// Keys missing from the target are added. When both values under a key are dictionaries,
        /// the method recurses into them. Otherwise the target's value is kept and the clash is
        /// only written to the trace output.
        /// </summary>
        private static void MergeIDictionaries(IDictionary source, IDictionary target)
        {
            // Locks are always taken in target-then-source order, and each recursion locks the
            // nested pair in the same order.
            lock (target.SyncRoot)
            {
                lock (source.SyncRoot)
                {
                    foreach (object key in source.Keys)
                    {
                        if (!target.Contains(key))
                            target.Add(key, source[key]);
                        else
                        {
                            if (typeof(IDictionary).IsAssignableFrom(source[key].GetType())  &&
                                typeof(IDictionary).IsAssignableFrom(target[key].GetType()))
                            {
                                 MergeIDictionaries((IDictionary)source[key], (IDictionary)target[key]);
                            }
                            else
                            {
                                System.Diagnostics.Trace.WriteLine(string.Format("StateFactoryManager.MergeIDictionaries: source({0}) and target({1}) IDictionaries have the same key({2}), but have different values (source={3}, target={4}). This method does not overwrite it.", source.GetType().ToString(), target.GetType().ToString(), key.ToString(), source[key].ToString(), target[key].ToString()));
                            }
                        }
                    }

                }
            }
        }
    }
}
