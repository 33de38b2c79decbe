/*
 * Tracks the nested lock count of the instrument lock and, on each adjust, mirrors it into the
 * SCPI server's lock filter flag and the InstrumentLocked status bit. The filter follows the
 * current count and is on while the count is above zero. The status bit only changes on a
 * transition, using PreviousValue to detect the edge. Either service may be absent, in which case
 * that step is skipped.
 */
using Common.DR;
using Agilent.SA.InstInterfaces;
using Keysight.SA.Data;
using Agilent.SA.Types;

namespace Agilent.SA.Measurements
{
    /// <summary>
    /// Adjust to control SCPI filtering behavior for Instrument LOCK on host. 
    /// [18227-SwRS-0022 Instrument Lock] 
    /// </summary>
    public class InstrumentLockScpiFilterDepInfo : SADepInfo
    {
        /// <summary>
        /// Count of outstanding nested locks; zero means unlocked.
        /// </summary>
        private IIntParameter _instLockNestedLockCount;

        public InstrumentLockScpiFilterDepInfo(IDataDictionary data) :
            base(new string[] { "Instrument Lock Nested Lock Count" })
        {
            _instLockNestedLockCount = data.SafeGet<IIntParameter>("Instrument Lock Nested Lock Count");
        }

        public override void Adjust()
        {
            base.Adjust();

            IScpiServer scpiServer = InstrumentServiceProvider.GetService<IScpiServer>();
            if (scpiServer != null)
            {
                scpiServer.InstrumentLockScpiFilterEnabled = (_instLockNestedLockCount.Value > 0 ? true : false);
            }

            // Set or clear lock status bit
            if (_instLockNestedLockCount.Value > 0)
            {
                // Example: a count going from 0 to 1 sets the bit; going from 1 to 2 leaves it
                // alone, so nested locks do not set it again.
                if (_instLockNestedLockCount.PreviousValue == 0)
                {
                    // set lock status bit
                    IMessageService hostMsgService = InstrumentServiceProvider.GetService<IMessageService>();
                    if (hostMsgService != null)
                    {                        
                        hostMsgService.SetStatusBit(StatusOperationInstrument.InstrumentLocked);
                    }
                }
            }
            else
            {
                // Only a drop from a positive count to zero clears the bit; a count that was
                // already zero leaves it untouched.
                if (_instLockNestedLockCount.PreviousValue > 0)
                {
                    // clear lock status bit
                    IMessageService hostMsgService = InstrumentServiceProvider.GetService<IMessageService>();
                    if (hostMsgService != null)
                    {
                        hostMsgService.ClearStatusBit(StatusOperationInstrument.InstrumentLocked);
                    }
                }
            }
        }

    }
}
