/*
 * Tracks the set or clear state of one status bit in one of three roles. A base state wraps a
 * plain StatusBit. An alias state wraps a StatusBitAlias; once InitializeAliasBaseState links it
 * to its base in the state table, it keeps the base's alias flag true while the alias is set. A
 * forwarding state built from another StatusBitState passes every call on to that state. Each
 * instance guards its flags with its own lock, and an alias that clears takes its base's lock
 * while still holding its own.
 */
using System;
using System.Collections.Generic;

using Agilent.SA.Types;

using Agilent.SA.Physics;
using Agilent.SA.InstInterfaces;

using PlatformDataBase = Agilent.SA.PlatformDatabase.PlatformDatabase;

namespace Agilent.SA.Measurements
{
    public class StatusBitState
    {
        #region member variables

        private bool _bitSet;
        /// <summary>
        /// On a base state, true while at least one linked alias is set.
        /// </summary>
        private bool _aliasSet;

        private StatusBit _bit;
        private StatusBitState _baseBitState;
        /// <summary>
        /// When this is non-null, the instance forwards every call to it and _bit stays null.
        /// </summary>
        private StatusBitState _realBitState;

        private bool _isAlias = false;
        private string _bitName;

        private List<StatusBitState> _aliasList = new List<StatusBitState>();

        private object _stateLock = new object();
        #endregion

        #region ctor
        public StatusBitState( StatusBit bit )
        {
            _bit = bit;
            _isAlias = bit is StatusBitAlias;
        }
        public StatusBitState( StatusBitState realBitState )
        {
            _realBitState = realBitState;
            // IsAlias is copied once here; Bit is always read from the real state.
            _isAlias = _realBitState.IsAlias;
        }
        #endregion

        #region public methods
        /// <summary>
        /// Must run for every alias state before SetBit, ClearBit or ForceFalse, because those use
        /// _baseBitState. The base must already be in stateTable or the indexer throws
        /// KeyNotFoundException. Calling this twice adds the alias to the base's list twice.
        /// </summary>
        public void InitializeAliasBaseState( SortedDictionary<StatusBit, StatusBitState> stateTable)
        {
            lock (_stateLock)
            {
                if (_realBitState != null)
                {
                    return;
                }
                if (_isAlias)
                {
                    _baseBitState = stateTable[_bit.BaseStatusBit];
                    _baseBitState._aliasList.Add(this);
                }
            }
        }
        /// <summary>
        /// Clears both flags; an alias then makes its base recompute the alias flag from the
        /// remaining aliases.
        /// </summary>
        public void ForceFalse()
        {
            lock (_stateLock)
            {
                if (_realBitState != null)
                {
                    _realBitState.ForceFalse();
                    return;
                }
                _bitSet = false;
                _aliasSet = false;
                if (_isAlias)
                {
                    _baseBitState.UpdateAliasState();
                }
            }
        }
        #endregion

        #region public properties

        public StatusBit Bit 
        {
            get
            {
                if (_realBitState != null)
                {
                    return _realBitState.Bit;
                }
                return _bit;
            }
        }
        #endregion

        #region public methods
        public override string ToString()
        {
            if (Bit == null)
            {
                return ("Uninitialized");
            }
            if (_realBitState != null)
            {
                return "->" + _realBitState.ToString();
            }

            // The name is built once and cached. A trailing Set is removed, so XyzSet becomes Xyz,
            // and an alias appends ";" followed by its AliasMsg.
            if (_bitName == null)
            {
                string bitName = Bit.BitSetValue.m_value.ToString(); //this returns the StatusBit name, but includes the word "set"
                if (bitName.EndsWith("Set"))
                {
                    bitName = bitName.Substring(0, bitName.LastIndexOf("Set"));
                }
                if (_isAlias)
                {
                    _bitName = bitName + ";" + Bit.AliasMsg;
                }
                else
                {
                    _bitName = bitName;
                }
            }

            string bitSetValue;
            // An alias shows only its own flag, as in Xyz {True}. A base shows own/alias, as in
            // Xyz {False/True} when only one of its aliases is set.
            if (_isAlias)
            {
                bitSetValue = _bitSet.ToString();
            }
            else
            {
                bitSetValue = (_bitSet.ToString() + "/" + this._aliasSet.ToString());
            }

            return (_bitName + " {" + bitSetValue + "}");
        }
        
        #endregion

        #region set/clear methods
        /// <summary>
        /// Setting an alias marks its base's alias flag directly, without rescanning the base's
        /// alias list.
        /// </summary>
        public void SetBit()
        {
            lock (_stateLock)
            {
                if (_realBitState != null)
                {
                    _realBitState.SetBit();
                    return;
                }
                _bitSet = true;
                if (_isAlias)
                {
                    _baseBitState._aliasSet = true;
                }
            }
        }
        public void ClearBit()
        {
            lock (_stateLock)
            {
                if (_realBitState != null)
                {
                    _realBitState.ClearBit();
                    return;
                }
                // Clearing cannot simply reset the base's alias flag, because another alias may
                // still be set, so the base rescans its list.
                _bitSet = false;
                if (_isAlias)
                {
                    _baseBitState.UpdateAliasState();
                }
            }
        }
        /// <summary>
        /// This function only applies if this is a Base state bit
        /// It checks its list of Alias states
        /// </summary>
        private void UpdateAliasState()
        {
            lock (_stateLock)
            {
                if (_realBitState != null)
                {
                    _realBitState.UpdateAliasState();
                    return;
                }
                // Example: alias A is set and alias B is clear. Clearing A makes this scan find
                // none set, so _aliasSet ends false; had B been set, it would stay true.
                _aliasSet = false;
                foreach (StatusBitState bitState in _aliasList)
                {
                    if (bitState._bitSet)
                    {
                        _aliasSet = true;
                        break;
                    }
                }
            }
        }
        #endregion

        #region properties
        /// <summary>
        /// Returns true if this is a 'delegee'
        /// </summary>
        public bool IsAlias
        {
            get 
            {
                if (_realBitState != null)
                {
                    return _realBitState.IsAlias;
                }
                return _isAlias;
            }
        }

        /// <summary>
        /// State as seen by this 'delegee' or as seen by a base that has no delegees
        /// </summary>
        public bool IsSet
        {
            get
            {
                if (_realBitState != null)
                {
                    return _realBitState.IsSet;
                }
                return _bitSet;
            }
            set // we need this set accessor since the Status Bit screen can't tell the difference between Aliases and Real bits
            {
                if (value)
                {
                    SetBit();
                }
                else
                {
                    ClearBit();
                }
            }
        }

        /// <summary>
        /// Returns true if this is a base Bit and there are no Alias bits that are set, or if this is an Alias and this bit is not set
        /// </summary>
        public bool IsClear
        {
            get
            {
                if (_realBitState != null)
                {
                    return _realBitState.IsClear;
                }
                // A base whose own flag is clear but which has a set alias is not clear, even
                // though IsSet returns false.
                return ((_bitSet == false) && (_aliasSet == false));
            }
        }
        #endregion
    }
}
