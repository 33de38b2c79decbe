namespace Xsa.Host
{
    public partial class SweptMeasurement
    {
        /// <summary>Registers the dependency rules of system inputs and outputs, the external mixer and the hardware configuration with the measurement's resolver.</summary>
        private void AddSystemIORules()
        {
        }
    }
}
