using System.Collections;
using System.Collections.Generic;
using System.IO;

using Agilent.SA.Application;
using Agilent.SA.Measurements;
using Keysight.Ccl.Api.UI.Scpi;
using Keysight.SA.Data;

namespace Xsa.Host
{
    /// <summary>
    /// The program's SA application: its measurements share the center frequency, it takes part in the global
    /// center frequency, presets from radio-standard files, offers its API object, keeps the analyzer part of a
    /// sequence, and makes the measurements and modes it leases its own: their CONFigure/INITiate commands, and their
    /// state saved and preset with its own.
    /// </summary>
    public class XsaApplication : ApplicationBaseEx
    {
        private readonly List<string> _analyzerSequence = new List<string>();

        public XsaApplication()
        {
            _sharingTable.Add("Center Frequency", new SharingInfo("[:SENSe]:FREQuency:CENTer"));
            DataDictionary.Add("PropertyApi", new Hashtable
            {
                { "ContinuousMode", new Hashtable { { "DicKey", "Continuous Mode" } } },
                { "CenterFrequency", new Hashtable { { "DicKey", "Center Frequency" } } },
            });
            GlobalStateUtility.InitGlobalCenterFrequencySupportedState(DataDictionary);
            AddPresetModeMask(ALL_MODES);
        }

        /// <summary>The application's API object, made with its SCPI actions.</summary>
        public ApplicationImpl Api { get; private set; }

        /// <summary>Shares the parameters of the sharing table among the measurements; call before one is made current.</summary>
        public override void PostInitialize()
        {
            base.PostInitialize();
            StateSharing.Configure(this, _sharingTable);
            StandardPreset.SubscribeEvents(DataDictionary, OnRadioStandardAfterValueChanged);
        }

        protected override void AddScpi(ScpiTree theTree)
        {
            IParameter radioStandard = DataDictionary.SafeGet<IParameter>(Agilent.SA.Names.RadioStandard);
            ScpiExtender.SetScpiCommand(radioStandard, "[:SENSe]:RADio:STANdard");
            ScpiExtender.SetScpiQuery(radioStandard, "[:SENSe]:RADio:STANdard");
            Api = new ApplicationImpl(this);
            base.AddScpi(theTree);
        }

        protected override void AddLeasedMeasurementScpiCommands(IMeasurement meas)
        {
            AddConfInitCmd(new ConfMeas(meas, this), meas.ScpiAliasNames, meas.ScpiName);
        }

        protected override void AddLeasedModeScpiCommands(ApplicationBase app)
        {
            AddPresetModeMask(app.Name);
        }

        protected override void DoImportSequence(List<string> sequenceList)
        {
            _analyzerSequence.Clear();
            _analyzerSequence.AddRange(sequenceList);
        }

        protected override void DoExportSequence(StreamWriter sw)
        {
            sw.WriteLine("### Analyzer ###");
            _analyzerSequence.ForEach(sw.WriteLine);
        }
    }
}
