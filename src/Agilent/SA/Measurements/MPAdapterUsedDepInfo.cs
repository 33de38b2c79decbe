/*
 * Three dependency nodes for the multiport adapter. One decides whether the adapter is used, from
 * readiness, licensing, embedding and the RF input port. One sets the GPS out flag from the used
 * flag and the RF output port. One wraps the adapter input port with no logic. The GPS out node
 * names the used node as a superior and reads the same Used parameter that node writes.
 */
using Agilent.SA.InstInterfaces;
using Agilent.SA.Utils;
using Common.DR;
using Keysight.SA.Data;
using Agilent.SA.Types;

namespace Agilent.SA.Measurements
{
    public class MPAdapterUsedDepInfo : DataObjDepInfo
    {
        static string[] _superiors = new string[] {"Multiport Adapter Ready", "SystemRFInputPortDepInfo"};

        IBooleanParameter _mPAdapterUsed;
        IBooleanParameter _mPAdapterReady;
        IEnumParameter _rfInputPort;

        public MPAdapterUsedDepInfo(IDataDictionary dict) :
            base(	dict.SafeGet<IBooleanParameter>("Multiport Adapter Used"),
					dict,
					_superiors,
					"MPAdapterUsedDepInfo" )
        {
            _mPAdapterUsed = _externalObj as IBooleanParameter;
            _mPAdapterReady = dict.SafeGet<IBooleanParameter>("Multiport Adapter Ready");
            _rfInputPort = dict.SafeGet<IEnumParameter>("RF Input Port");
        }

        public override void Adjust()
        {
            // The instigator is captured before base.Adjust runs.
            var d = _dependencyResolver.Instigator;

            base.Adjust();

            bool isMPALicensed = IoUtils.MPAdapterIsLicensed;
            RfInputPort rfInputPort = (RfInputPort)_rfInputPort.Value;

            // The adapter can be used only when it reports ready and the license is present;
            // otherwise the parameter is forced off and disabled.
            if (_mPAdapterReady.Value && isMPALicensed)
            {
                _mPAdapterUsed.Enabled = true;
                _mPAdapterUsed.DefaultEnableState = true;

                //if embedded, always treat MPA as used, also default to false if all preamplifer path settings
                if (IoUtils.IsEmbeddedMpa) //always set MPA used if ready and embedded
                {
                    // For an embedded adapter, used is forced true whenever it is ready and
                    // licensed, whatever the input port.
                    _mPAdapterUsed.Value = true;
                }
                else if (d == null && _mPAdapterUsed.Value && (rfInputPort == RfInputPort.Aux1 ||
                    rfInputPort == RfInputPort.Aux2 || rfInputPort == RfInputPort.Aux3 || rfInputPort == RfInputPort.Aux4))
                {
                    // Only when there is no instigator is an external adapter that is marked used
                    // turned off for ports Aux1 to Aux4. Example: with port Aux2, no instigator
                    // gives false; with an instigator the value is unchanged.
                    _mPAdapterUsed.Value = false;
                }
            }
            else
            {
                // The parameter is enabled around the write of false, then left disabled with its
                // default enable state off.
                _mPAdapterUsed.Enabled = true;
                _mPAdapterUsed.Value = false;
                _mPAdapterUsed.Enabled = false;
                _mPAdapterUsed.DefaultEnableState = false;
            }
        }

    }

    public class MPAdapterGPSOutDepInfo : DataObjDepInfo
    {
        static string[] _superiors = new string[] {"MPAdapterUsedDepInfo", "SystemRFOutputPortDepInfo"};

        IBooleanParameter _mPAdapterGPSOut;
        IBooleanParameter _mPAdapterUsed;
        IEnumParameter _rfOutputPort;

        public MPAdapterGPSOutDepInfo(IDataDictionary dict) :
            base(	dict.SafeGet<IBooleanParameter>("Multiport Adapter GPS Out"),
					dict,
					_superiors,
					"MPAdapterGPSOutDepInfo" )
        {
            _mPAdapterGPSOut = _externalObj as IBooleanParameter;
            _mPAdapterUsed = dict.SafeGet<IBooleanParameter>("Multiport Adapter Used");
            _rfOutputPort = dict.SafeGet<IEnumParameter>("RF Output Port");
        }

        public override void Adjust()
        {
           
            // A used adapter with any output port but NA sets GPS out. Port GpsOut on an embedded
            // adapter sets it even when used is false. Anything else clears it.
            if (_mPAdapterUsed.Value && (RfOutputPort)_rfOutputPort.Value != RfOutputPort.NA)
            {
                _mPAdapterGPSOut.Value = true;
            }
            else if ((RfOutputPort)_rfOutputPort.Value == RfOutputPort.GpsOut && IoUtils.IsEmbeddedMpa)
            {
                _mPAdapterGPSOut.Value = true;                
            }
            else
            {
                _mPAdapterGPSOut.Value = false;
            }
        }

    }

    public class MPAdapterInputPortDepInfo : DataObjDepInfo
    {
        static string[] _superiors = new string[] {};

        /// <summary>
        /// Wraps the adapter input port enum with no superiors and no adjust logic.
        /// </summary>
        public MPAdapterInputPortDepInfo(IDataDictionary dict) :
            base(dict.SafeGet<IEnumParameter>("Multiport Adapter Input Port"), dict, _superiors, "MPAdapterInputPortDepInfo")
        {
        }
    }
}
