namespace Xsa.Host
{
    public partial class SweptMeasurement
    {
        /// <summary>Adds the serializers that export the measurement's results and trace to files.</summary>
        private void AddExportSerializers()
        {
        }
    }
}
