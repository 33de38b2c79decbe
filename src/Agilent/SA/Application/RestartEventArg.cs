/*
 * Event arguments carrying one flag, fixed at construction, that says whether the restart is
 * forced.
 */
using System;

namespace Agilent.SA.Application
{
    public class RestartEventArg: EventArgs
    {
        private bool _forceRestart;
        public bool ForceRestart { get { return _forceRestart; } }
        public RestartEventArg(bool forceRestart)
        {
            _forceRestart = forceRestart;
        }
    }
}
