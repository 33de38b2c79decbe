namespace Agilent.SA.Application
{
    /// <summary>The API object of one measurement of an application (see ApplicationImpl).</summary>
    public class MeasurementImpl : Agilent.Instrument.Api.Measurement
    {
        /// <summary>
        /// The wrapped measurement, stored as given without a null check.
        /// </summary>
        private readonly IMeasurement _measurement;

        public MeasurementImpl(IMeasurement measurement)
        {
            _measurement = measurement;
        }
    }
}
