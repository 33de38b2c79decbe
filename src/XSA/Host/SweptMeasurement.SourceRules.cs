using Agilent.SA.Measurements;
using Common.DR;

namespace Xsa.Host
{
    public partial class SweptMeasurement
    {
        /// <summary>
        /// The superiors the source rules name that no rule carries: the parameter each stands for, and the name.
        /// </summary>
        private static readonly string[,] _sourceSuperiors =
        {
            { "SourceTrackingEnabled", "EscTrackingEnabledDepInfo" },
            { "SourceOutputOn", "EscSourceOutputDepInfo" },
            { "SourceState", "EscSourceStateDepInfo" },
            { "Trig1Out", "TrigOutDepInfo" },
            { "Trig2Out", "Trig2OutDepInfo" },
            { "Center Frequency", "CFUIDepInfo" },
            { "Span", "SpanDepInfo" },
            { "YScalePerDiv", "ScalePerDivDepInfo" },
        };

        /// <summary>Registers the dependency rules of external source control with the measurement's resolver.</summary>
        private void AddSourceRules()
        {
            EscDepFactory.AddDeps(this, DependencyResolver);
            DependencyResolver.Add(new GeneralAbortAndRestartDepInfo(this, new[] { typeof(ESCAbortRestartDepInfo) }));
            for (int i = 0; i < _sourceSuperiors.GetLength(0); i++)
            {
                DependencyResolver.Add(new PureSuperiorDepInfo(DataDictionary, _sourceSuperiors[i, 0], _sourceSuperiors[i, 1]));
            }
        }
    }
}
