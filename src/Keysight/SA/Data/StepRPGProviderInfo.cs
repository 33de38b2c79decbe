using System;
using System.Collections.Generic;

using Agilent.SA.Application;				// In InstrumentProxyServer
using Agilent.SA.Application.ResourceCatalog;
using Agilent.SA.Utils;						// Assert
using Agilent.SA.Dsp;						// Fft
using Agilent.SA.Types;						// Unit
using Agilent.SA.Licensing;
using Agilent.SA.Bus;
using Agilent.SA.Physics;					// ConverterTable
using Agilent.SA.Dsp.DataServices;

using Keysight.SA.Ccl.CalibrationEngine;
using Keysight.SA.Ccl.Interfaces;
using Keysight.SA.Ccl.DataRecords;
using Keysight.Ccl.Api.ApplicationFramework;
using Keysight.Ccl.Api.UI.UIAdapters;
using Keysight.Ccl.Api.UI.Scpi;

using Keysight.Ccl.Api.UI;
namespace Keysight.SA.Data
{
	/// <summary>
	/// Keep StepRPGProvider with the corresponding data. By doing so, StepRPGProvider
	/// go to a particular data when it is reference.  This helps avoiding front panel knob
	/// slowdown when the number being rotated is a readback.
	/// </summary>
	public class StepRPGProviderInfo
	{

        #region Member Data
        /// <summary>
        /// An instance fills either this pair or the two lists, depending on which constructor ran;
        /// the other pair stays null.
        /// </summary>
        INumericStepProvider m_StepProvider = null;
		INumericStepProvider m_RPGProvider = null;
		List<INumericStepProvider> m_StepProviderArray = null;
		List<INumericStepProvider> m_RPGProviderArray = null;
        #endregion
        

        /// <summary>
		/// Constructor - initialize the one entry member data.
		/// </summary>
		/// <param name="numeric">Keep the StepRPGProvider</param>
		public StepRPGProviderInfo(INumericParameter numeric)
		{
			// A null argument only raises a debug assert; the providers stay null, so a later
			// recall writes null into the parameter.
			if (numeric == null)
			{
				AssertUtil.DebugAssert("StepRPGProviderInfo.StepRPGProviderInfo(numeric)",false,"Null Reference: numeric is null");
			}
			else
			{
				m_StepProvider = numeric.StepProvider;
				m_RPGProvider  = numeric.RpgProvider;
			}
		}

		/// <summary>
		/// Constructor - initialize the array member datas
		/// from a INumericParameterArray (array of the parameter object).
		/// Each datum will keep the StepRPGProvider of the corresponding parameter variable.
		/// By doing so, the StepRPGProvider is go to a particular parameter data
		/// when it is reference.  Then, it can avoid the front panel knob slowdown
		/// when the number being rotated is a readback.
		/// </summary>
		/// <param name="numericArray">array of the parameter object</param>
		public StepRPGProviderInfo(INumericParameterArray numericArray)
		{
			if (numericArray == null)
			{
				AssertUtil.DebugAssert("StepRPGProviderInfo.RecallStepRPGProvider(numericArray)",false,"Null Reference: numericArray is null");
			}
			else
			{
				// Providers are stored by index, so recall must receive an array of the same size
				// and element order.
				int size = numericArray.Size;
				m_StepProviderArray = new List<INumericStepProvider>(size);
				m_RPGProviderArray  = new List<INumericStepProvider>(size);
				for (int i = 0; i < size; i++)
				{
					m_StepProviderArray.Add(numericArray[i].StepProvider); // Save StepProvider value			
					m_RPGProviderArray.Add(numericArray[i].RpgProvider);   // Save RpgProvider value
				}
			}
		}

		/// <summary>
		/// Restore the type INumericParameter data 
		/// from what the constructure kept in the member data. 
		/// </summary>
		/// <param name="numeric">A type INumericParameter input parameter</param>
		public void RecallStepRPGProvider(INumericParameter numeric)
		{
			// If this object was built from an array, the single fields are null and this recall
			// sets the parameter's providers to null.
			if (numeric == null)
			{
				AssertUtil.DebugAssert("StepRPGProviderInfo.RecallStepRPGProvider(numeric)",false,"Null Reference: numeric is null");
			}
			else 
			{
				numeric.StepProvider = m_StepProvider;  // Restore StepProvider value			
				numeric.RpgProvider  = m_RPGProvider;   // Restore RpgProvider value
			}
		}

		/// <summary>
		/// Restore the type INumericParameterArray (array of the parameter object) data 
		/// from what the constructor kept in the member data.
		/// </summary>
		/// <param name="numericArray">A type INumericParameterArray input parameter</param>
		public void RecallStepRPGProvider(INumericParameterArray numericArray)
		{
			// Restoring an array needs the array constructor to have run; otherwise nothing is
			// written.
			if(numericArray == null || m_StepProviderArray == null || m_RPGProviderArray == null)
			{
				AssertUtil.DebugAssert("StepRPGProviderInfo.RecallStepRPGProvider(numericArray)",
					false,			// Condition to test
					"Null Reference",	// Brief message
					"numericArray=" + (numericArray == null ? "null" : "non-null") + ", m_StepProviderArray=" + m_StepProviderArray + ", m_RPGProviderArray =" + m_RPGProviderArray
					// Description of problem
					);
			}
			else if (numericArray.Size != m_StepProviderArray.Count || (numericArray.Size != m_RPGProviderArray.Count))
			{
				// A size mismatch leaves every element untouched rather than restoring a partial
				// set.
				AssertUtil.DebugAssert("StepRPGProviderInfo.RecallStepRPGProvider(numericArray)",
					false,			// Condition to test
					"Size mismatch",	// Brief message
					"numericArray.Size=" + numericArray.Size + ", m_StepProviderArray.Count=" + m_StepProviderArray.Count + ", m_RPGProviderArray .Count=" + m_RPGProviderArray .Count
					// Description of problem
					);
			}
			else 
			{
				int size = numericArray.Size;
				for (int i = 0; i < size; i++)
				{
					// Element i gets the providers captured from element i, with step and RPG
					// restored together in one pass.
					numericArray[i].StepProvider = m_StepProviderArray[i];  // Restore StepProvider value			
					numericArray[i].RpgProvider  = m_RPGProviderArray[i];   // Restore RpgProvider value
				}
			}
		}
	}
}
