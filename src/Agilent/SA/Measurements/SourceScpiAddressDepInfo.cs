/*
 * Keeps SourceAddressSCPI in step with the selected source and starts source discovery from it. On
 * first change, an empty address clears the selection. "INTERNAL" picks list entry 1 when a swept
 * or stepped TG license exists. Any other address is scanned over Ethernet, which either selects a
 * compatible source or clears the selection and posts an error. On Adjust, the value mirrors
 * SourceAddress, and a change from the LAN address dependency turns that IP into a VISA resource
 * string and scans it.
 */
using System;

using Agilent.SA.InstInterfaces;
using Keysight.SA.Data;
using Agilent.SA.Types;
using Keysight.Ccl.Api;
using Keysight.Ccl.Api.UI;
using Common.DR;
using Agilent.SA.Application;
using Agilent.Physics;

namespace Agilent.SA.Measurements
{
	/// <summary>
	/// This dependency should cause Open and Verify of the selected source.
	/// </summary>
	public class SourceScpiAddressDepInfo: DataObjDepInfo
	{
		private IStringParameter _sourceAddress;
		private IIntParameter _sourceOrder;			
		private IIntParameter _sourceOrderSlct;
		private IIntParameter _sourceListUpdate;	
		private IStringParameterArray _sourceListAddress;		
		private IStringParameter _lanScpiAddress;

		public SourceScpiAddressDepInfo( IDataDictionary info)
			: base(info[ "SourceAddressSCPI"], info, _sups, null )
		{ 
			_sourceAddress = info.SafeGet<IStringParameter>( "SourceAddress");
			_sourceOrder = info.SafeGet<IIntParameter>( "SourceOrder");
			_sourceOrderSlct = info.SafeGet<IIntParameter>( "SourceOrderSelected");
			_sourceListUpdate = info.SafeGet<IIntParameter>( "SourceListUpdate");

			_sourceListAddress = info.SafeGet<IStringParameterArray>( "SourceListAddress");
			_lanScpiAddress = info.SafeGet<IStringParameter>( "SourceLanAddressSCPI");
		}

        #region Helper

        /// <summary>
        /// Scans the given VISA address over Ethernet. If at least one compatible source is found,
        /// it refreshes the source list parameters and selects a source. Otherwise it clears the
        /// address and selection and posts a not-found error. SourceListUpdate is incremented in
        /// both outcomes.
        /// </summary>
        private void ScanExternalSource( string visaScpiAddress)
        {
            Agilent.SA.Application.EscUtils.ScanSources( visaScpiAddress, ExternalSourceInterface.Ethernet , true);
			
			if ( Agilent.SA.Application.EscUtils.CompatibleSource != null && Agilent.SA.Application.EscUtils.CompatibleSource.Length > 0)
			{
				Agilent.SA.Application.EscUtils.UpdateSourceListParameters(true);	
				Agilent.SA.Application.EscUtils.SelectSource();
				_sourceListUpdate.Value ++;
			}
			else
			{
				this._externalObj.Value = String.Empty;
				// The selection is written as 1 and then 0, so it ends at 0 after passing through
				// 1.
				this._sourceOrderSlct.Value = 1;
				this._sourceOrderSlct.Value = 0;
				this._sourceOrder.Value = 0;
				this._sourceListUpdate.Value ++;

				IMessageService messageService = InstrumentServiceProvider.GetService<IMessageService>();
				messageService.PostErrorMsg( ScpiStatusNumber.SystemError, 
											 ApplicationResourceHelper.GetMessage( Agilent.SA.Application.ResourceCatalog.files.Common.CommonResources.EtherSourceNotFound_MSG));
			}
		}	

        #endregion
		
		#region Dependency

        /// <summary>
        /// Handles three cases: an empty string clears the selection to 0, INTERNAL selects order 1
        /// when licensed, and any other text is treated as an Ethernet address to scan.
        /// </summary>
        public override void FirstChange()
		{
			base.FirstChange();
			string valString = (string)_externalObj.Value;
			if ( valString == string.Empty)
			{
				this._sourceOrderSlct.Value = 0;
				this._sourceOrder.Value = 0;
				this._sourceListUpdate.Value ++;
			}
			else
			{
                if (Agilent.SA.Application.EscUtils.SweptTgLicensed || Agilent.SA.Application.EscUtils.SteppedTgLicensed)
				{
					// The comparison ignores case through ToUpper. Without a TG license, INTERNAL
					// is not special and falls through to an Ethernet scan.
					if ( valString.ToUpper() == "INTERNAL")
					{
						valString = _sourceListAddress[1].Value;
						this._sourceOrderSlct.Value = 1; 
						this._sourceOrder.Value = 1;
						_sourceListUpdate.Value ++;
						return;
					}
				}
				
				ScanExternalSource( valString);
			}			
		}

		public override void Adjust()
		{
			base.Adjust();
			
			if ( _sourceAddress.Value != (string)_externalObj.Value)
			{
				// Any SourceAddress containing "ILB" is shown as INTERNAL. Other addresses are
				// copied unchanged, and only when they differ from the current value.
				if ( _sourceAddress.Value.Contains("ILB"))
				{
					this._externalObj.Value = "INTERNAL";	
				}
				else
				{
					this._externalObj.Value = _sourceAddress.Value;	
				}
			}
			
			// This branch runs after the copy above, so a LAN-address change overwrites what that
			// copy wrote.
			if ( _dependencyResolver.Instigator is SourceScpiLanAddressDepInfo)
			{
				string scpiStr;
				if ( _lanScpiAddress.Value != "0.0.0.0" )
				{
					// Builds a VISA TCP/IP resource of the form TCPIP0::<ip>::INSTR.
					scpiStr = "TCPIP0::" + _lanScpiAddress.Value + "::INSTR";
					this._externalObj.Value = scpiStr;
					this.ScanExternalSource( scpiStr);
				}
				else
				{
					this._externalObj.Value = String.Empty;
					this._sourceOrderSlct.Value = 0;
					this._sourceOrder.Value = 0;
					_sourceListUpdate.Value ++;
				}
			}
		}

		private static Type[] _sups = new Type[] { typeof( SourceAddressDepInfo), typeof( SourceScpiLanAddressDepInfo) };

		#endregion
		
	}
}
