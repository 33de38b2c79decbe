namespace Xsa.Host.Services
{  
  /// <summary>
  /// User interface interface for the Xsa.Host app to override.
  /// </summary>
  public interface IHostUI
  {
    void SafeClose();
    /// <summary>
    /// The boolean result distinguishes OK from Cancel, and callers branch on it.
    /// </summary>
    bool ShowOkCancelMessage(string msg, string title);
  }
}
