namespace Agilent.SA.StateMachine
{
  /// <summary>
  /// A list of the steps in the record -> process -> store measurement loop.
  /// </summary>
  internal enum MeasSteps
  {
    /// <summary>
    /// Nothing happening.
    /// </summary>
    Idle = 0,

    /// <summary>
    /// Measurements are stepping through setup steps.  Generally this means 
    /// they're tuning center frequency, but in Swept SA mode also means 
    /// they're collecting sweep data at a givne frequency.
    /// </summary>
    Setup,

    /// <summary>
    /// If Ext Arm is enabled, acquisition won't begin until this element is
    /// exited.
    /// </summary>
    SetPointArm,

    /// <summary>
    /// Acquiring data from the hardware.
    /// </summary>
    Acquisition,

    /// <summary>
    /// Processing the data into results.
    /// </summary>
    ProcessResults,

    /// <summary>
    /// Done with current setpoint, preparing for next setpoint.
    /// </summary>
    Done,

    /// <summary>
    /// Aborting (or Pausing) current measurement.
    /// </summary>
    Abort,
  }
}
