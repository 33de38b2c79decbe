namespace Xsa.Host
{
    public partial class SweptMeasurement
    {
        /// <summary>Registers the dependency rules of external source control with the measurement's resolver.</summary>
        private void AddSourceRules()
        {
        }
    }
}
