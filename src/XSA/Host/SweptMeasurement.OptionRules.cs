namespace Xsa.Host
{
    public partial class SweptMeasurement
    {
        /// <summary>Registers the dependency rules of amplitude corrections, the multiport adapter, LISN, external digital IF, USB preamp, radio device, Bluetooth DUT control, frequency restriction, image protection, instrument lock and the active database with the measurement's resolver.</summary>
        private void AddOptionRules()
        {
        }
    }
}
