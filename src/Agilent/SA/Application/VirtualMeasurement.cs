/*
 * Provides a measurement whose setup, acquisition, result-processing and abort steps all do
 * nothing. Its only work is to keep the parent measurement it was built for and to supply default
 * measurement info built from its name and display name.
 */
using Agilent.SA.ApertureCorrection;
using Agilent.SA.FPK;
using Agilent.SA.InstInterfaces;
using Agilent.SA.Measurement;
using Agilent.SA.StateMachine;
using Keysight.SA.Data;

namespace Agilent.SA.Application
{
    public class VirtualMeasurement : MeasurementBase
    {
        /// <summary>
        /// Set once in the constructor, and only subclasses can read it.
        /// </summary>
        protected IMeasurement ParentMeasurement { get; private set; }

        public VirtualMeasurement(string name, IApplication parent, IMeasurement parentMeas,
            Xsa.Measurement.Core.IMeasConfig measConfig)
            : base(name, parent, false, measConfig)
        {
            ParentMeasurement = parentMeas;
        }

        protected override void OnAbort(MeasStateMachine.MeasState lastState)
        {
        }

        protected override void OnAcquisition()
        {
        }

        protected override void OnProcessResults()
        {
        }

        protected override void OnSetup()
        {
        }

        protected override void SetMeasurementInfo()
        {
            MeasurementInfo = MeasurementInfo.CreateDefaultMeasInfo(Name, DisplayName);
        }
    }
}
