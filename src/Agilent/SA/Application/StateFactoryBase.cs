/*
 * Base for a factory that builds a named set of parameters and their SCPI mappings before a
 * manager merges them into an application. Each instance owns a DataDictionary named after its
 * key, a ScpiExtender that records command and query mnemonics for each parameter, and a list of
 * immediate actions that have SCPI commands. Subclasses create their parameters in
 * InitializeFactory, register them with Add, and map them with the SetScpiCommand and
 * SetScpiCommandAlias overloads. The static PresetParameterArray and GetValues helpers copy values
 * into and out of parameter arrays in enumeration order. Disposing the factory clears its
 * dictionary.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using Agilent.SA;
using Agilent.SA.Application;
using Keysight.SA.Data;
using Agilent.SA.InstInterfaces;
using Keysight.SA.AppCommon;
using Agilent.SA.Serialize;

namespace Agilent.SA.Application
{
    public class StateFactoryBase : IDisposable
    {
        /// <summary>
        /// Collects the SCPI mappings made by this factory. The manager later copies entries from
        /// its ScpiTable into the shared SCPI table.
        /// </summary>
        protected ScpiExtender _scpiExtender;
        string _name;
        /// <summary>
        /// When set, StateFactoryManager.Add skips DataCollector.Collect for this factory.
        /// </summary>
        public bool SkipDataCollect { get; set; }

        public StateFactoryBase() : this("")
        {
        }

        /// <summary>
        /// The name becomes both the factory key and the name of its DataDictionary. The
        /// parameterless constructor passes an empty string.
        /// </summary>
        public StateFactoryBase(string name)
        {
            _name = name;
            SkipDataCollect = false;
            DataDictionary = new DataDictionary(_name);
            _scpiExtender = new ScpiExtender();
            ImmediateActionList = new List<ImmediateAction>();
        }

        public IDataDictionary DataDictionary { get; protected set; }
        internal ScpiExtender ScpiExtender { get { return _scpiExtender; } }
        public Hashtable ScpiTable
        {
            get
            {
                return _scpiExtender.ScpiTable;
            }
        }
        public List<ImmediateAction> ImmediateActionList { get; private set; }
        public string Key
        {
            get
            {
                return _name;
            }
            // The dictionary is renamed along with the key so that both names stay the same. This
            // assumes the dictionary implements ISaveRecallable; if it does not, the cast throws.
            set
            {
                _name = value;
                ((ISaveRecallable)DataDictionary).Name = value;
            }
        }
        /// <summary>
        /// Called once by StateFactoryManager.Add before data collection and before the factory is
        /// registered under its key. Overrides create and register the factory's parameters here.
        /// </summary>
        protected internal virtual void InitializeFactory()
        {
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Clearing the dictionary removes this factory's own entries. States already copied into a
        /// manager's shared dictionary are separate entries there.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing && DataDictionary != null)
            {
                DataDictionary.Clear();
            }
        }

        // support functions
        public void SetScpiCommand(IParameter obj, string node)
        {
            SetScpiCommand(obj, node, true, true);
        }
        /// <summary>
        /// An empty node registers nothing. The command and query flags select which of the two
        /// mappings are recorded for the same mnemonic.
        /// </summary>
        public void SetScpiCommand(IParameter obj, string node, bool command, bool query)
        {
            if (node.Length > 0)
            {
                if (command)
                    _scpiExtender.SetScpiCommand(obj, node);
                if (query)
                    _scpiExtender.SetScpiQuery(obj, node);
            }
        }
        public void SetScpiCommandAlias(IParameter obj, string node)
        {
            SetScpiCommandAlias(obj, node, true, true);
        }
        public void SetScpiCommandAlias(IParameter obj, string node, bool command, bool query)
        {
            if (node.Length > 0)
                _scpiExtender.SetScpiAlias(obj, node, command, query);
        }
        public void SetScpiCommand(IParameterArray obj, string node, bool useMinimumAsDefault = false)
        {
            SetScpiCommand(obj, node, true, true, useMinimumAsDefault);
        }
        public void SetScpiCommand(IParameterArray obj, string node, bool command, bool query, bool useMinimumAsDefault = false)
        {
            if (node.Length > 0)
            {
                if (command)
                    _scpiExtender.SetArrayScpiCommand(obj, node, useMinimumAsDefault);
                if (query)
                    _scpiExtender.SetArrayScpiQuery(obj, node, useMinimumAsDefault);
            }
        }
        public void SetScpiCommandAlias(IParameterArray obj, string node, bool useMinimumAsDefault = false)
        {
            SetScpiCommandAlias(obj, node, true, true, useMinimumAsDefault);
        }
        /// <summary>
        /// useMinimumAsDefault is passed through to the extender unchanged. How it is used is
        /// decided there.
        /// </summary>
        public void SetScpiCommandAlias(IParameterArray obj, string node, bool command, bool query, bool useMinimumAsDefault = false)
        {
            if (node.Length > 0)
                _scpiExtender.SetArrayScpiAlias(obj, node, command, query, useMinimumAsDefault);
        }
        /// <summary>
        /// The action is added to ImmediateActionList only when the node is not empty.
        /// StateFactoryManager.SubscribeImmediateActions copies that list's SCPI entries into the
        /// shared table.
        /// </summary>
        public void SetScpiCommand(ImmediateAction obj, string node)
        {
            if (node.Length > 0)
            {
                ImmediateActionList.Add(obj);
                _scpiExtender.SetImmediateActionCommand(obj, node);
            }
        }

        public void SuppressAmbiguousMnemonicCollisionWarning(IParameter obj)
        {
            _scpiExtender.SuppressAmbiguousMnemonicCollisionWarning((IScpiFactoryObject)obj);
        }

        protected void Add(IDataObject state)
        {
            DataDictionary.Add(state.Key, state);
        }
        protected void Add(IParameterArray state)
        {
            DataDictionary.Add(state.Key, state);
        }
        protected static void PresetParameterArray<T>(IParameterArray<T>[] parameterArrays, T[] config)
        {
            Array.ForEach(parameterArrays, p => PresetParameterArray<T>(p, config));
        }
        /// <summary>
        /// Values are matched to elements in enumeration order. config must have at least as many
        /// entries as the array has elements; extra entries are ignored.
        /// </summary>
        protected static void PresetParameterArray<T>(IParameterArray<T> parameterArray, T[] config)
        {
            var i = 0;
            foreach (IParameter<T> p in parameterArray)
            {
                var v = config[i++];
                // Both default and current value are set, so a later reset to defaults gives back
                // the same configured value.
                p.DefaultValue = p.Value = v;
            }
        }
        protected static void PresetParameterArray<T>(IParameterArray<T>[] parameterArrays, T defValue)
        {
            Array.ForEach(parameterArrays, p => PresetParameterArray<T>(p, defValue));
        }
        /// <summary>
        /// Every element of the array receives the same value as both its default and its current
        /// value.
        /// </summary>
        protected static void PresetParameterArray<T>(IParameterArray<T> parameterArray, T defValue)
        {
            foreach (IParameter<T> p in parameterArray)
            {
                var v = defValue;
                p.DefaultValue = p.Value = v;
            }
        }
        protected static T[] GetValues<T>(IParameterArray<T> array)
        {
            var result = new T[array.Size];
            var i = 0;
            foreach (IParameter<T> p in array)
                result[i++] = p.Value;
            return result;
        }
        /// <summary>
        /// Reads the first num elements by index. num is capped at Size, so Size 4 and num 10 gives
        /// a four-element result.
        /// </summary>
        protected static T[] GetValues<T>(IParameterArray<T> array, int num)
        {
            if (num > array.Size) num = array.Size;
            var result = new T[num];
            for (var i = 0; i < num; i++)
                result[i] = (T)((IDataObject)array[i]).Value;
            return result;
        }
    }
}
