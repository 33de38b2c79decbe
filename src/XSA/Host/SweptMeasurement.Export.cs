/*
 * Adds two export serializers to the swept measurement, one for its results and one for its trace.
 * Each one reads the ExportKeys settings from the measurement's own dictionary and both write the
 * same Trace array as column 1, so a result export and a trace export of one sweep hold the same
 * numbers.
 */
using Agilent.SA.Application;
using Agilent.SA.Serialize;
using Keysight.SA.Data;

namespace Xsa.Host
{
    public partial class SweptMeasurement
    {
        /// <summary>The settings an exported file lists before the results.</summary>
        private static readonly string[] ExportKeys = { "Center Frequency", "Span", "Sweep Points", "Start Frequency", "Stop Frequency" };

        /// <summary>Adds the serializers that export the measurement's results and trace to files.</summary>
        private void AddExportSerializers()
        {
            DataSerializers.Add(DataContainerType.MeasResult, new ResultSerializer(this));
            DataSerializers.Add(DataContainerType.Trace, new TraceSerializer(this));
        }

        /// <summary>Exports the measurement's result, its trace, as the column MeasResult1.</summary>
        private class ResultSerializer : MeasResultSerializerBase
        {
            private readonly SweptMeasurement _measurement;

            /// <summary>
            /// The cast requires the measurement's dictionary to be a concrete DataDictionary; any
            /// other IDataDictionary throws InvalidCastException when the serializer is built.
            /// </summary>
            public ResultSerializer(SweptMeasurement measurement)
                : base(measurement.DataDictionary.SyncRoot, ExportKeys, (DataDictionary)measurement.DataDictionary,
                    measurement.ParentApplication.Name, measurement.Name)
            {
                _measurement = measurement;
            }

            protected override void AddResults()
            {
                // With a zero-length trace, no result column is added.
                if (_measurement.Trace.Length > 0)
                {
                    AddMeasResult(1, _measurement.Trace);
                }
            }
        }

        /// <summary>Exports the measurement's trace as the column Trace1.</summary>
        private class TraceSerializer : TraceSerializerBase
        {
            private readonly SweptMeasurement _measurement;

            public TraceSerializer(SweptMeasurement measurement)
                : base(measurement.DataDictionary.SyncRoot, ExportKeys, (DataDictionary)measurement.DataDictionary,
                    measurement.ParentApplication.Name, measurement.Name)
            {
                _measurement = measurement;
            }

            /// <summary>
            /// The path and index are not used: every call writes the single trace as index 1.
            /// </summary>
            protected override void AddResults(string path, int index)
            {
                if (_measurement.Trace.Length > 0)
                {
                    AddMeasResult(1, _measurement.Trace);
                }
            }
        }
    }
}
