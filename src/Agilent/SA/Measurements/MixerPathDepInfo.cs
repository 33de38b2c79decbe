/*
 * Guards the external mixer IF path parameter. On first change, it posts a not-allowed error when
 * the path is the aux path. On an adjust triggered by the active measurement, it enables the GPSA
 * fixed-IF member only when the current application's measurement is GPSA. Otherwise it disables
 * that member with a not-allowed-for-this-measurement message.
 */
using Agilent.SA.Application;
using Agilent.SA.Application.ResourceCatalog.files.Common;
using Agilent.SA.InstInterfaces;
using Agilent.SA.Types;
using Common.DR;
using Keysight.Ccl.Api;
using Keysight.SA.Data;

namespace Agilent.SA.Measurements
{
    /// <summary>
    /// Use this DepInfo to stop user from setting ExternalMixerIFPath to GPSA Fix IF path
    /// when Instigator is not GPSA.
    /// </summary>
    public class MixerPathDepInfo : DataObjDepInfo
    {
        /// <summary>
        /// Having ActiveMeasurement as the superior lets Adjust re-evaluate the GPSA member on
        /// every measurement switch.
        /// </summary>
        private static string[] _superiors = { "ActiveMeasurement" };
        private IEnumParameter _extMixerIfPath;

        public MixerPathDepInfo(Agilent.SA.InstInterfaces.IDataDictionary dict)
            : base(dict.SafeGet<IParameter>("ExternalMixerIFPath"), dict, _superiors, "ExternalMixerIFPath")
        {
            _extMixerIfPath = _externalObj as IEnumParameter;
        }

        public override void FirstChange()
        {
            if (Utils.ExtMixUtil.IsMixerPathAux(_data))
            {
                IMessageService messageService = InstrumentServiceProvider.GetService<IMessageService>();

                messageService.PostErrorMsg(ScpiStatusNumber.DATA_QUESTIONABLE, CommonResources.MIXER_PATH_AUX_NOT_ALLOWED);
            }
        }

        public override void Adjust()
        {
            // Adjusts started by anything else leave the member's state untouched.
            if (Instigator != null && Instigator.Name == "ActiveMeasurement")
            {
                IApplicationContainer ial = InstrumentServiceProvider.GetService<IApplicationContainer>();
                IApplication app = null;
                if (ial != null)
                {
                    app = ial.CurrentApplication as IApplication;
                }
                // If no application container or no application is found, the member is disabled.
                if (app != null && app.CurrentMeasurement.Name == "GPSA")
                {
                    _extMixerIfPath.Members[MixerIFPath.MixerGPSAFixIFPath].Enabled = true;
                }
                else
                {
                    EnumMemberInfo mInfo = _extMixerIfPath.Members[MixerIFPath.MixerGPSAFixIFPath];
                    mInfo.Enabled = false;
                    mInfo.DisabledErrorMessage = ApplicationResourceHelper.GetMessage(CommonResources.NOT_ALLOWED_FOR_THIS_MEAS);
                }
            }
        }
    }
}
