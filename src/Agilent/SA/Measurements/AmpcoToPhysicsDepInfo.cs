/*
 * Keeps the "AmpcorInPhysics" boolean array in step with what AmpcorPhysicsUtil has loaded. Each
 * flag slot marks a loaded setup: ordinary corrections use their own index, multiport-adapter
 * corrections use AmpcorDefaultNumber plus their index, and the correction group uses
 * AmpcorDefaultNumber + 16. Adjust first works out which entry changed from the instigator. With
 * no instigator, it unloads every flagged slot and reloads all log-interpolated corrections and
 * the group. Otherwise it loads, refreshes or removes the one affected setup, and records each
 * load result in the flag.
 */
using Agilent.SA.Types;
using Agilent.SA.Utils;
using Common.DR;
using Keysight.SA.Data;
using Agilent.SA.InstInterfaces;


namespace Agilent.SA.Measurements
{
     public class AmpcorToPhysicsDepInfo : ParameterArrayDepInfo
    {
        /// <summary>
        /// The base binds this node to the "AmpcorInPhysics" array and the superior names below;
        /// every dictionary lookup uses "as", so a type mismatch leaves the field null.
        /// </summary>
        public AmpcorToPhysicsDepInfo(IDataDictionary dict)
            : base(dict, "AmpcorInPhysics", m_superiors, "AmpcorToPhysicsDepInfo")
        {
            _ampcorApplyInPhysics = _externalObj as IBooleanParameterArray;
            _correctionStates  = dict["AmpcorState"] as IBooleanParameterArray;
            _ampcorY = dict["AmpcorY"] as IListParameterArray;
            _ampcorX = dict["AmpcorX"] as IListParameterArray;
            _freqInterpolation = dict["AmpcorFrequencyInterpolation"] as IEnumParameterArray;
            _selectedCor = dict["AmpcorSelected"] as IIntParameter;

            _mpaCorrectionStates = dict["MPAdapterAmpcorState"] as IBooleanParameterArray;
            _mpaAmpcorY = dict["MPAdapterAmpcorY"] as IListParameterArray;
            _mpaAmpcorX = dict["MPAdapterAmpcorX"] as IListParameterArray;
            _mpaFreqInterpolation = dict["MPAdapterAmpcorFrequencyInterpolation"] as IEnumParameterArray;
            _mpaSelectedCor = dict["MPAdapterAmpcorSelected"] as IIntParameter;
        }

        public override void Adjust()
        {
            base.Adjust();

            // changedIndex defaults to 0 and is set either from the parameter-array instigator or
            // from a 1-based selection parameter.
            var instigator = _dependencyResolver.Instigator;
            int changedIndex = 0;
            if (instigator != null && instigator is ParameterArrayDepInfo)
            {
                changedIndex = ((ParameterArrayDepInfo)instigator).ChangedIndex;
            }
            else if (instigator != null)
            {
                // Description instigators carry no index, so the selected correction number is
                // converted to 0-based: AmpcorSelected = 3 gives index 2. Any other named
                // instigator uses the MPA selection, and the group branch ignores the value
                // because it works on a fixed slot.
                if (instigator.Name.Equals("AmpcorDescription"))
                    changedIndex = _selectedCor.Value - 1;
                else
                    changedIndex = _mpaSelectedCor.Value - 1;
            }

            // With no instigator there is no single changed entry, so every slot is rebuilt from
            // scratch.
            if (instigator == null)
            {
                changedIndex = 0;

                // save all the existing amp corrs and reload them
                for (; changedIndex < _ampcorApplyInPhysics.Size; changedIndex++)
                {
                    // Every flagged slot, including MPA and group slots, is unloaded through
                    // RemoveAmpcorSetup and its flag cleared before anything is reloaded.
                    if (_ampcorApplyInPhysics[changedIndex].Value)
                    {
                        AmpcorPhysicsUtil.RemoveAmpcorSetup(changedIndex);
                        _ampcorApplyInPhysics[changedIndex].Value = false;
                    }
                }

                changedIndex = 0;

                // save all the existing amp corrs and reload them
                for (; changedIndex < _correctionStates.Size; changedIndex++)
                {
                    // Only log-frequency-interpolated corrections are loaded. The loop bound is
                    // the size of the state array, and the state values themselves are not tested
                    // here.
                    if ((_freqInterpolation[changedIndex].Value).Equals(EnumLogLin.Log))
                    {
                       var ampcorSetAvailable =  AmpcorPhysicsUtil.LoadNewAmpcorSetup(_data, changedIndex);
                       // The flag takes LoadNewAmpcorSetup's result, so a setup that could not be
                       // loaded stays marked as not loaded.
                       _ampcorApplyInPhysics[changedIndex].Value = ampcorSetAvailable;
                    }
                }

                changedIndex = 0;
                // save all the existing amp corrs and reload them
                for (; changedIndex < _mpaCorrectionStates.Size; changedIndex++)
                {
                    if ((_mpaFreqInterpolation[changedIndex].Value).Equals(EnumLogLin.Log))
                    {
                        var ampcorSetAvailable = AmpcorPhysicsUtil.LoadNewMPAAmpcorSetup(_data, changedIndex);
                        // MPA entries are loaded by their own index but flagged at the offset
                        // slot.
                        _ampcorApplyInPhysics[changedIndex + AmpcorPhysicsUtil.AmpcorDefaultNumber].Value = ampcorSetAvailable;
                    }
                }

                // reload the correction group too
                _ampcorApplyInPhysics[AmpcorPhysicsUtil.AmpcorDefaultNumber + 16].Value = AmpcorPhysicsUtil.LoadNewAmpcorGroupSetup(_data);
                return;
            }

            // AmpcorDeleteDepInfo is matched by type, while the other ordinary-correction changes
            // are matched by parameter name.
            if (instigator.Name.Equals("AmpcorY") || instigator.Name.Equals("AmpcorX") ||
                instigator.Name.Equals("AmpcorFrequencyInterpolation") ||
                instigator.Name.Equals("AmpcorState") ||
                instigator.Name.Equals("AmpcorDescription") ||
                instigator is AmpcorDeleteDepInfo)
            {
                // Only log-interpolated corrections are mirrored; under linear interpolation any
                // loaded setup is removed.
                if ((_freqInterpolation[changedIndex].Value).Equals(EnumLogLin.Log))
                {
                    if (instigator.Name.Equals("AmpcorY") || instigator.Name.Equals("AmpcorX") ||
                        instigator.Name.Equals("AmpcorFrequencyInterpolation"))
                    {
                        // A slot that is not loaded gets a full load whose result sets the flag. A
                        // loaded slot only has its X/Y data refreshed.
                        if (!_ampcorApplyInPhysics[changedIndex].Value)
                        {
                            bool ampcorSetAvailable = AmpcorPhysicsUtil.LoadNewAmpcorSetup(_data, changedIndex);
                            _ampcorApplyInPhysics[changedIndex].Value = ampcorSetAvailable;
                        }
                        else
                            AmpcorPhysicsUtil.LoadDataOnlyAmpcorSetup(_data, changedIndex);
                    }
                    else if (instigator.Name.Equals("AmpcorState") || instigator.Name.Equals("AmpcorDescription"))
                    {
                        // When the slot is already loaded, both a state change and a description
                        // change go through the description-only update.
                        if (!_ampcorApplyInPhysics[changedIndex].Value)
                        {
                            bool ampcorSetAvailable = AmpcorPhysicsUtil.LoadNewAmpcorSetup(_data, changedIndex);
                            _ampcorApplyInPhysics[changedIndex].Value = ampcorSetAvailable;
                        }
                        else
                            AmpcorPhysicsUtil.LoadDescOnlyAmpcorSetup(_data, changedIndex);
                    }
                    else if (instigator is AmpcorDeleteDepInfo)
                    {
                        // A delete removes the setup only if the slot is flagged, so deleting an
                        // entry that was never loaded does nothing.
                        if (_ampcorApplyInPhysics[changedIndex].Value)
                        {
                            AmpcorPhysicsUtil.RemoveAmpcorSetup(changedIndex);
                            _ampcorApplyInPhysics[changedIndex].Value = false;
                        }
                    }
                }
                else  // Linear interpolation
                {
                    if (_ampcorApplyInPhysics[changedIndex].Value)
                    {
                        AmpcorPhysicsUtil.RemoveAmpcorSetup(changedIndex);
                        _ampcorApplyInPhysics[changedIndex].Value = false;
                    }
                }
            }
            else if (instigator.Name.Equals("MPAdapterAmpcorState") || instigator.Name.Equals("MPAdapterAmpcorY") ||
                     instigator.Name.Equals("MPAdapterAmpcorX") || instigator.Name.Equals("MPAdapterAmpcorFrequencyInterpolation") ||
                     instigator.Name.Equals("MPAdapterAmpcorDelete") || instigator.Name.Equals("MPAdapterAmpcorDescription"))
            {
                // MPA entry k uses flag slot AmpcorDefaultNumber + k. The load helpers take k,
                // while RemoveAmpcorSetup takes the offset slot.
                int index = changedIndex + AmpcorPhysicsUtil.AmpcorDefaultNumber;
                // Interpolation is read from the MPA array with the MPA-local index, not the
                // offset slot.
                if ((_mpaFreqInterpolation[changedIndex].Value).Equals(EnumLogLin.Log))
                {
                    if (instigator.Name.Equals("MPAdapterAmpcorY") || instigator.Name.Equals("MPAdapterAmpcorX") ||
                        instigator.Name.Equals("MPAdapterAmpcorFrequencyInterpolation"))
                    {
                        if (!_ampcorApplyInPhysics[index].Value)
                        {
                            bool ampcorSetAvailable = AmpcorPhysicsUtil.LoadNewMPAAmpcorSetup(_data, changedIndex);
                            _ampcorApplyInPhysics[index].Value = ampcorSetAvailable;
                        }
                        else
                            AmpcorPhysicsUtil.LoadDataOnlyMPAAmpcorSetup(_data, changedIndex);
                    }
                    else if (instigator.Name.Equals("MPAdapterAmpcorState") || instigator.Name.Equals("MPAdapterAmpcorDescription"))
                    {
                        if (!_ampcorApplyInPhysics[index].Value)
                        {
                            bool ampcorSetAvailable = AmpcorPhysicsUtil.LoadNewMPAAmpcorSetup(_data, changedIndex);
                            _ampcorApplyInPhysics[index].Value = ampcorSetAvailable;
                        }
                        else
                            AmpcorPhysicsUtil.LoadDescOnlyMPAAmpcorSetup(_data, changedIndex);
                    }
                    else if (instigator.Name.Equals("MPAdapterAmpcorDelete"))
                    {
                        if (_ampcorApplyInPhysics[index].Value)
                        {
                            AmpcorPhysicsUtil.RemoveAmpcorSetup(index);
                            _ampcorApplyInPhysics[index].Value = false;
                        }
                    }
                }
                else // Linear interpolation
                {
                    if (_ampcorApplyInPhysics[index].Value)
                    {
                        AmpcorPhysicsUtil.RemoveAmpcorSetup(index);
                        _ampcorApplyInPhysics[index].Value = false;
                    }
                }
            }
            else // Ampcor Group
            {
                // The group occupies a fixed slot, the same one written during the full reload,
                // and its handling does not depend on interpolation.
                int groupIndex = AmpcorPhysicsUtil.AmpcorDefaultNumber + 16;
                // Group instigator names not listed in these branches leave the group setup
                // untouched.
                if (instigator.Name.Equals("AmpcorGroupRangeCompositeX") || instigator.Name.Equals("AmpcorGroupRangeCompositeY"))
                {
                    if (!_ampcorApplyInPhysics[groupIndex].Value)
                    {
                        bool ampcorSetAvailable = AmpcorPhysicsUtil.LoadNewAmpcorGroupSetup(_data);
                        _ampcorApplyInPhysics[groupIndex].Value = ampcorSetAvailable;
                    }
                    else
                        AmpcorPhysicsUtil.LoadDataOnlyAmpcorGroupSetup(_data);
                }
                else if (instigator.Name.Equals("AmpcorGroupState") || instigator.Name.Equals("AmpcorGroupDescription"))
                {
                    if (!_ampcorApplyInPhysics[groupIndex].Value)
                    {
                        bool ampcorSetAvailable = AmpcorPhysicsUtil.LoadNewAmpcorGroupSetup(_data);
                        _ampcorApplyInPhysics[groupIndex].Value = ampcorSetAvailable;
                    }
                    else // Only Description changed, so changing description only
                        AmpcorPhysicsUtil.LoadDescOnlyAmpcorGroupSetup(_data);
                }
                else if (instigator.Name.Equals("AmpcorGroupDelete"))
                {
                    // The group is unloaded through its own removal call instead of the per-slot
                    // RemoveAmpcorSetup.
                    if (_ampcorApplyInPhysics[groupIndex].Value)
                    {
                        AmpcorPhysicsUtil.RemoveAmpcorGroupSetup();
                        _ampcorApplyInPhysics[groupIndex].Value = false;
                    }
                }
            }
        }

        /// <summary>
        /// 1-based number of the selected ordinary correction, used when a description change
        /// supplies no index.
        /// </summary>
        private IIntParameter _selectedCor;
        private IBooleanParameterArray _correctionStates;
        private IListParameterArray _ampcorY;
        private IListParameterArray _ampcorX;
        /// <summary>
        /// Per-correction interpolation mode that decides whether a correction is mirrored at all.
        /// </summary>
        private IEnumParameterArray _freqInterpolation;

        /// <summary>
        /// 1-based number of the selected MPA correction.
        /// </summary>
        private IIntParameter _mpaSelectedCor;
        private IBooleanParameterArray _mpaCorrectionStates;
        private IListParameterArray _mpaAmpcorY;
        private IListParameterArray _mpaAmpcorX;
        private IEnumParameterArray _mpaFreqInterpolation;

        /// <summary>
        /// Loaded flags, indexed by slot as described at the top of the file.
        /// </summary>
        private IBooleanParameterArray _ampcorApplyInPhysics;


        /// <summary>
        /// Names of the parameters whose changes run Adjust; the delete entry uses the dependency
        /// type's name, not a parameter name.
        /// </summary>
        private static string[] m_superiors = 
            {
                "AmpcorState", 
                "AmpcorY", 
                "AmpcorX", 
                "AmpcorFrequencyInterpolation",
                typeof(AmpcorDeleteDepInfo).Name,
                "AmpcorDescription", 

                "MPAdapterAmpcorState", 
                "MPAdapterAmpcorY", 
                "MPAdapterAmpcorX",
                "MPAdapterAmpcorFrequencyInterpolation",
                "MPAdapterAmpcorDelete",
                "MPAdapterAmpcorDescription",

                "AmpcorGroupState",
                "AmpcorGroupRangeCompositeX",
                "AmpcorGroupRangeCompositeY",
                "AmpcorGroupDescription",
                "AmpcorGroupDelete"
            }; 
    }
}
