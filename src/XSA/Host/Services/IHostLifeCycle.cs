using System.ComponentModel;

namespace Xsa.Host.Services
{
    /// <summary>
    /// The host's life cycle service: exit of the application and the close of its user interface.
    /// </summary>
    public interface IHostLifeCycle
    {
        /// <summary>
        /// The only writable member; IsExiting is read-only here and changes only inside the
        /// implementation.
        /// </summary>
        bool SystemShutdownForced { get; set; }
        bool IsExiting { get; }
        void Exit();
        void SafeClose();
        void OnHostUIClosing(CancelEventArgs e);
        bool WaitForExitComplete(int timeout);
    }
}
