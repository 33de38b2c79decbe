/*
 * Watches the multiport adapter correction fields and writes true to a boolean created for this
 * node to signal a measurement restart. Nothing happens while the adapter is not used. When the
 * change came from a table-content or routing field (Y, X, interpolation, RF port or an RFIO
 * device), a restart is signalled only if corrections are applied and at least one correction is
 * on. A change from any other source, or with no instigator, always signals.
 */
using Agilent.SA.InstInterfaces;
using Common.DR;
using Keysight.SA.Data;

namespace Agilent.SA.Measurements
{
    /// <summary>
    /// Controller for the setup display if any multiport correction fields change. The setup display is set
    /// to on measurement. Only restarts the measurement if one of the correction types are on.
    /// </summary>
    public class MPAdapterCorrectionRestartDepInfo : DataObjDepInfo
    {
        /// <summary>
        /// Apart from the apply-all and state entries, these are the same strings the instigator
        /// check in Adjust compares against, so adding a field means updating both lists.
        /// </summary>
        static string[] _superiors = new string[]{  "MPAdapterAmpcorApplyCorrections",
                                                    "MPAdapterAmpcorState",
                                                    "MPAdapterAmpcorY",
                                                    "MPAdapterAmpcorX",
                                                    "MPAdapterAmpcorFrequencyInterpolation",
                                                    "MPAdapterAmpcorRfPort",
                                                    "MPAdapterAmpcorRFIO0Device",
                                                    "MPAdapterAmpcorRFIO1Device",
                                                    "MPAdapterAmpcorRFIO2Device",
                                                    "MPAdapterAmpcorRFIO3Device",
                                                    "MPAdapterAmpcorRFIO4Device",
                                                    "MPAdapterAmpcorRFIO5Device",
                                                    "MPAdapterAmpcorRFIO6Device",
                                                    "MPAdapterAmpcorRFIO7Device"};

        /// <summary>
        /// Gate read at the start of Adjust; when it is false, no restart is signalled.
        /// </summary>
        IBooleanParameter _mpAdapterUsed;
        IBooleanParameterArray _correctionStates;
        IBooleanParameter _allCorrections;
        /// <summary>
        /// This is the boolean handed to the base in the constructor, not a dictionary entry;
        /// writing true to it is the restart signal.
        /// </summary>
        IBooleanParameter _ampcorOnMeasLocal;

        IListParameterArray _ampcorY;
        IListParameterArray _ampcorX;
        IEnumParameterArray _freqInterpolation;
        IEnumParameterArray _ampcorRfPort;
        IEnumParameterArray _ampcorRfio0Device;
        IEnumParameterArray _ampcorRfio1Device;
        IEnumParameterArray _ampcorRfio2Device;
        IEnumParameterArray _ampcorRfio3Device;
        IEnumParameterArray _ampcorRfio4Device;
        IEnumParameterArray _ampcorRfio5Device;
        IEnumParameterArray _ampcorRfio6Device;
        IEnumParameterArray _ampcorRfio7Device;

        public MPAdapterCorrectionRestartDepInfo(IDataDictionary dict) : 
            base(new BooleanParameter(), _superiors)
        {
            ConnectDataTouchedEvent();

            _ampcorOnMeasLocal = _externalObj as IBooleanParameter;
            _mpAdapterUsed = dict["Multiport Adapter Used"] as IBooleanParameter;

            _correctionStates = dict["MPAdapterAmpcorState"] as IBooleanParameterArray;

            _allCorrections = dict["MPAdapterAmpcorApplyCorrections"] as IBooleanParameter;

            _ampcorY = dict["MPAdapterAmpcorY"] as IListParameterArray;
            _ampcorX = dict["MPAdapterAmpcorX"] as IListParameterArray;
            _freqInterpolation = dict["MPAdapterAmpcorFrequencyInterpolation"] as IEnumParameterArray;
            _ampcorRfPort = dict["MPAdapterAmpcorRfPort"] as IEnumParameterArray;
            _ampcorRfio0Device = dict["MPAdapterAmpcorRFIO0Device"] as IEnumParameterArray;
            _ampcorRfio1Device = dict["MPAdapterAmpcorRFIO1Device"] as IEnumParameterArray;
            _ampcorRfio2Device = dict["MPAdapterAmpcorRFIO2Device"] as IEnumParameterArray;
            _ampcorRfio3Device = dict["MPAdapterAmpcorRFIO3Device"] as IEnumParameterArray;
            _ampcorRfio4Device = dict["MPAdapterAmpcorRFIO4Device"] as IEnumParameterArray;
            _ampcorRfio5Device = dict["MPAdapterAmpcorRFIO5Device"] as IEnumParameterArray;
            _ampcorRfio6Device = dict["MPAdapterAmpcorRFIO6Device"] as IEnumParameterArray;
            _ampcorRfio7Device = dict["MPAdapterAmpcorRFIO7Device"] as IEnumParameterArray;
        }

        public override void Adjust()
        {

            // Returns before base.Adjust, so while the adapter is unused the base adjustment is
            // skipped as well.
            if (!_mpAdapterUsed.Value)
            {
                return;
            }

            base.Adjust();
            bool result;

            // get at least one correction type set active
            if (_allCorrections.Value)
            {
                // Same scan as the correction on node: result is true only if apply-all is on and
                // some state element is true.
                int i = 0;
                while (i < _correctionStates.Size && _correctionStates[i].Value != true)
                {
                    i++;
                }
                if (i < _correctionStates.Size)
                {
                    result = true;
                }
                else
                {
                    result = false;
                }
            }
            else
            {
                result = false;
            }

            // The dependency that started this resolution pass; it may be null, which is handled
            // below.
            DependencyInfo instigator = _dependencyResolver.Instigator;

            if (instigator != null)
            {
                // Content and routing fields signal only when result is true. Example: X changed
                // with apply-all off gives result false, so nothing is written.
                if (instigator.Name.Equals("MPAdapterAmpcorY") || instigator.Name.Equals("MPAdapterAmpcorX") ||
                    instigator.Name.Equals("MPAdapterAmpcorFrequencyInterpolation") || instigator.Name.Equals("MPAdapterAmpcorRfPort") ||
                    instigator.Name.Equals("MPAdapterAmpcorRFIO0Device") || instigator.Name.Equals("MPAdapterAmpcorRFIO1Device") ||
                    instigator.Name.Equals("MPAdapterAmpcorRFIO2Device") || instigator.Name.Equals("MPAdapterAmpcorRFIO3Device") ||
                    instigator.Name.Equals("MPAdapterAmpcorRFIO4Device") || instigator.Name.Equals("MPAdapterAmpcorRFIO5Device") ||
                    instigator.Name.Equals("MPAdapterAmpcorRFIO6Device") || instigator.Name.Equals("MPAdapterAmpcorRFIO7Device"))
                {
                    if (result)
                    {
                        _ampcorOnMeasLocal.Value = true; // trigger a restart
                    }
                }
                else
                {
                    // Apply-all and the state array are not in the list above, so turning the last
                    // correction off still signals a restart even though result is false.
                    _ampcorOnMeasLocal.Value = true; // always trigger a restart
                }
            }
            else
            {
                _ampcorOnMeasLocal.Value = true; // always trigger a restart
            }
        }
    }
}
