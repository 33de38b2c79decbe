using System.Collections;
using System.IO;
using System.Linq;
using Agilent.SA.Application;
using Agilent.SA.InstInterfaces;
using Keysight.SA.Data;

namespace Xsa.Tests
{
    /// <summary>
    /// A test of the program as its start wires it, through the settings of its current measurement (whose dictionary
    /// reaches the application's and the system's) and the hardware flags.
    /// </summary>
    public abstract class CurrentMeasurementTest
    {
        protected readonly StringWriter _output = new StringWriter();
        protected readonly Xsa.Host.Instrument _instrument;
        protected readonly IDataDictionary _data;

        protected CurrentMeasurementTest()
        {
            _instrument = Xsa.Host.Program.Setup(null, _output);
            // The dictionary is taken once, here. If the current measurement changes later, _data
            // still refers to the first one's dictionary.
            _data = Current.DataDictionary;
        }

        protected MeasurementBase Current
        {
            get { return (MeasurementBase)_instrument.Application.CurrentMeasurement; }
        }

        protected IParameter this[string key]
        {
            get { return _data.SafeGet<IParameter>(key); }
        }

        protected T Get<T>(string key)
        {
            return _data.SafeGet<T>(key);
        }

        protected object Value(string key)
        {
            return this[key].Value;
        }

        protected void Set(string key, object value)
        {
            this[key].Value = value;
        }

        /// <summary>Sets a hardware flag or fact, in the system's table and in the application's copy of it.</summary>
        protected void Platform(string key, object value)
        {
            // Both tables are written. The application holds its own copy, so writing only the
            // system's table would leave the application's value stale.
            InstrumentServiceProvider.GetService<ISystemDataService>().DataDictionary.SafeGet<Hashtable>("PlatformDatabase")[key] = value;
            _data.SafeGet<Hashtable>("PlatformDatabase")[key] = value;
        }

        protected string[] Errors()
        {
            // Errors are read from the same writer that was handed to Setup.
            return _output.Errors();
        }
    }
}
