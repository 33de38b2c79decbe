/*
 * Pairs a local parameter array with a common array and keeps one SharedParameterWrapper per
 * element linking local[i] to common[i]. Construction takes both arrays or clones the local one to
 * get the common array. For keyed arrays, it subscribes to the common array's add and remove
 * events so that those keys are mirrored into the local array and the wrapper list. Configure
 * switches to a new local array, reconciles its keys with the common array, rebuilds the wrappers
 * and reconfigures each wrapper against the new array.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Keysight.SA.Data;
using Agilent.SA.Types;
using Agilent.SA.Utils;
using Agilent.SA.InstInterfaces;

namespace Agilent.SA.Application
{
	public class SharedParameterArrayWrapper
	{
		/// <summary>
		/// Wrappers in element order; Configure and CopyDynamicPropertiesToLocal index this list up
		/// to _common.Size, so it must hold at least that many entries.
		/// </summary>
		private ArrayList _parameterWrappers = new ArrayList();
		private IParameterArray _common = null;
		private IParameterArray _local = null;
		public List <string> ExceptionList {get; private set;}
		public SharedParameterArrayWrapper(IParameterArray local, IParameterArray common, List<string> exceptions = null)
		{
			AssertUtil.DebugAssert("SharedParameterArrayWrapper constructor",
				local != common,
				"Given local and common parameters wrongly point to the same object. " + 
				"(Key=" + local.Key + ")");
			_common = common;
			_local = local;
			this.ExceptionList = exceptions;

			IKeyedParameter commonKeyed = _common as IKeyedParameter;
			if (commonKeyed != null)
			{
				commonKeyed.ArrayRemoved += OnCommonArrayRemoved;
				commonKeyed.ArrayAdded += OnCommonArrayAdded;
			}

			// Indexes _common by local's indices, so common needs at least local.Size elements.
			for (int i = 0; i < local.Size; ++i)
			{
				SharedParameterWrapper wrapper = new SharedParameterWrapper(local[i], _common[i]);
				_parameterWrappers.Add(wrapper);
			}
		}
		/// <summary>
		/// Reverses the event subscriptions made in the constructor.
		/// </summary>
		private void DisconnectEventsFromCommonParams()
		{
			IKeyedParameter commonKeyed = _common as IKeyedParameter;
			if (commonKeyed != null)
			{
				commonKeyed.ArrayRemoved -= OnCommonArrayRemoved;
				commonKeyed.ArrayAdded -= OnCommonArrayAdded;
			}
		}
		/// <summary>
		/// The common array is a clone of obj made by CreateClone.
		/// </summary>
		public SharedParameterArrayWrapper(IParameterArray obj, List<string> exceptions = null)
			: this(obj, CreateClone(obj), exceptions) { }
		/// <summary>
		/// The added key arrives as the state object; a key the local array already holds is
		/// ignored, so a repeated add makes no second wrapper.
		/// </summary>
		public void OnCommonArrayAdded(object state, EventArgs e)
		{
			IKeyedParameter common = _common as IKeyedParameter;
			IKeyedParameter local = _local as IKeyedParameter;
			string key = state as string;
			if (common != null && local != null && key != null)
			{
				IParameter commonparam = common.GetExactKeyedIParameter(key);
				if (!local.ExactKeyedParameterExists(key))
				{
					local.AddExactKeyedIParameter(key, common.GetExactKeyedIParameter(key));
					IParameter localparam = local.GetExactKeyedIParameter(key);
					var wrapper = new SharedParameterWrapper(localparam, commonparam);
					_parameterWrappers.Add(wrapper);
					wrapper.Configure(localparam);
				}
			}

		}
		/// <summary>
		/// Drops the wrapper whose Local is the removed parameter, then removes the key from the
		/// local array.
		/// </summary>
		private void OnCommonArrayRemoved(object state, EventArgs e)
		{

			IKeyedParameter local = _local as IKeyedParameter;
			string key = state as string;
			if (local != null && key != null)
			{
				if (!local.KeyedParameterExists(key)) return;

				IParameter localParam = local.GetKeyedIParameter(key);
				foreach (SharedParameterWrapper wrapper in _parameterWrappers)
				{
					if (wrapper != null && wrapper.Local == localParam)
					{
						_parameterWrappers.Remove(wrapper);
						// Stops the foreach right after the Remove, because continuing to
						// enumerate a modified ArrayList would throw.
						break;
					}

				}

				local.Remove(key);
			}
		}

		/// <summary>
		/// Builds a similar array, then copies properties element by element; on an exception it
		/// reports through DebugAssert and returns whatever clone holds, null if creation itself
		/// failed.
		/// </summary>
		public static IParameterArray CreateClone(IParameterArray obj)
		{
			IParameterArray clone = null;
			try
			{
				clone = obj.CreateSimilarParameterArray(true, true);
				for (int i = 0; i < obj.Size; ++i)
				{
					SharedParameterWrapper.CopyProperties(obj[i], clone[i]);
				}
			}
			catch (Exception e)
			{
				AssertUtil.DebugAssert("SharedParameterArrayWrapper.CreateClone()", false,
					"failed to CreateClone",
					"Type=" + obj.GetType() + ", Key=" + obj.Key, e);
			}
			return clone;
		}
		public IParameterArray ParameterArray
		{
			get { return _common; }
		}
		public void Configure(IParameterArray parray)
		{
			// Nothing to do when the given array is already the common one.
			if (_common == parray) return;

			IKeyedParameter local = _local as IKeyedParameter;
			IKeyedParameter common;
			if (local != null)
			{
				// Epoch values move from the old local date-time parameter to the new one before
				// _local is replaced.
				KeyedDateTimeParameter kdtLocal = _local as KeyedDateTimeParameter;
				if (kdtLocal != null)
				{
					KeyedDateTimeParameter kdtParray = parray as KeyedDateTimeParameter;
					if (kdtParray != null)
					{
						kdtParray.CopyEpochValues(kdtLocal);
					}
				}
			}

			_local = parray;

			local = _local as IKeyedParameter;
			common = _common as IKeyedParameter;
			if (local != null && common != null)
			{
				// Local keys missing from common are collected first and removed afterwards, so
				// local is not changed while it is enumerated; the LxiNames.lxiKey part is
				// stripped from each name before removal.
				ArrayList localParamArrayNames = new ArrayList();
				foreach (IParameter iParam in local)
				{
					if (common.ExactKeyedParameterExists(iParam.Key) == false)
					{
						localParamArrayNames.Add(iParam.Key.Replace(LxiNames.lxiKey, ""));
					}
				}
				foreach (string name in localParamArrayNames)
				{
					local.Remove(name);
				}

				foreach (IParameter p in common)
				{
					if (!local.ExactKeyedParameterExists(p.Key))
					{
						local.AddExactKeyedParameter(p.Key);
					}
				}

				// Old wrappers are unadvised before the list is cleared and rebuilt.
				for (int i = 0; i < _parameterWrappers.Count; ++i)
				{
					((SharedParameterWrapper)_parameterWrappers[i]).UnAdvise();
				}
				_parameterWrappers.Clear();

				// Stops at the shorter array; e.g. common of 5 and local of 4 gives 4 wrappers.
				for (int i = 0; i < common.Size && i < local.Size; ++i)
				{
					local[i].Key = common[i].Key;
					local[i].Value = common[i].Value;
					local[i].DefaultValue = common[i].DefaultValue;

					_parameterWrappers.Add(
						new SharedParameterWrapper(local[i], common[i]));
				}
				var kdtLocal = _local as KeyedDateTimeParameter;
				var kdtCommon = _common as KeyedDateTimeParameter;
				if (kdtCommon != null)
				{
					// Set even when kdtLocal is null, which clears the link.
					kdtCommon.ActiveMeasKDTParameter = kdtLocal;

					if (kdtLocal != null)
					{
						kdtCommon.EpochFraction = kdtLocal.EpochFraction;
						kdtCommon.EpochSecond = kdtLocal.EpochSecond;
						kdtCommon.YearMonthDay = kdtLocal.YearMonthDay;
					}
				}
			}
			else
			{
				for (int i = 0; i < _parameterWrappers.Count; ++i)
				{
					((SharedParameterWrapper)_parameterWrappers[i]).UnAdvise();
				}
				// Common is resized and wrappers rebuilt only when sizes differ; with equal sizes
				// the existing wrappers are reused.
				if (parray != null && _common.Size != parray.Size)
				{
					_common.Size = parray.Size;
					_parameterWrappers.Clear();
					for (int i = 0; i < _common.Size; ++i)
					{
						_parameterWrappers.Add(
							new SharedParameterWrapper(parray[i], _common[i]));
					}
				}
			}

			// Each wrapper is configured with the matching element of parray, or with null when
			// parray is null.
			for (int i = 0; i < _common.Size; ++i)
			{
				SharedParameterWrapper wrapper = (SharedParameterWrapper)_parameterWrappers[i];
				if (parray != null)
				{
					wrapper.Configure(parray[i]);
				}
				else
				{
					wrapper.Configure(null);
				}
			}
		}
		public void CopyDynamicPropertiesToLocal()
		{
			for (int i = 0; i < _common.Size; ++i)
			{
				SharedParameterWrapper wrapper = (SharedParameterWrapper)_parameterWrappers[i];
				wrapper.CopyDynamicPropertiesToLocal();
			}
		}
	}
}
