// Stand-in for the instrument host's state manager (Agilent.SA.InstInterfaces.IStateManager): saves and recalls
// the power-on settings, the last state, the power-on persistent values and saved states as files under
// SaveRecallHelper.DataRoot; a file that is missing or no state file is reported as an error.
using System;
using System.Collections;
using System.IO;
using System.Runtime.Serialization;

using Agilent.SA.Serialize;
using Agilent.SA.Utils;
using Keysight.Ccl.Api;

namespace Agilent.SA.InstInterfaces
{
    /// <summary>
    /// The system's values go to the "System" state folder: the power-on settings (SaveRecallType.Setting), the
    /// power-on persistent values (PowerOnPersistent) and the last state (State). A state is the current
    /// application's, or the system's while no application is loaded.
    /// </summary>
    public class StateManager : IStateManager
    {
        public const string PowerOnSettingsFile = "PowerOnSettings.state";
        public const string LastStateFile = "LastState.state";

        private readonly ISystemApplication _system;

        public StateManager(ISystemApplication system)
        {
            _system = system;
        }

        public bool RecallingPonPersistent { get; private set; }

        /// <summary>The folder of the system's files.</summary>
        public static string SystemStateDirectory
        {
            get { return SaveRecallHelper.GetStateDefaultDirectory("System"); }
        }

        public void SavePowerOnSettings()
        {
            Hashtable settings = _system.DataDictionary.GetDataCollection((int)SaveRecallType.Setting);
            SerializeService.Save(settings, Path.Combine(SystemStateDirectory, PowerOnSettingsFile), FileType.Binary);
        }

        public void SaveLastState()
        {
            SaveState(Path.Combine(SystemStateDirectory, LastStateFile), FileType.Binary);
        }

        public void SavePowerOnPersistents(IDataDictionary dictionary)
        {
            SavePowerOnPersistents(dictionary, Path.Combine(SystemStateDirectory, SaveRecallHelper.PonPersistentFile));
        }

        public void SavePowerOnPersistents(IDataDictionary dictionary, string path)
        {
            SerializeService.Save(dictionary.GetDataCollection((int)SaveRecallType.PowerOnPersistent), path, FileType.Binary);
        }

        public void RecallPowerOnPersistents(IDataDictionary dictionary, string path)
        {
            if (!File.Exists(path))
            {
                return;
            }
            Hashtable values = Recall(path);
            if (values == null)
            {
                return;
            }
            RecallingPonPersistent = true;
            try
            {
                dictionary.SetDataCollection(values);
            }
            finally
            {
                RecallingPonPersistent = false;
            }
        }

        public void SaveState(string path, FileType fileType)
        {
            Agilent.SA.Application.IApplication application = CurrentApplication;
            if (application != null)
            {
                application.SaveState((int)SaveRecallType.State, path, fileType);
                return;
            }
            SerializeService.Save(_system.DataDictionary.GetDataCollection((int)SaveRecallType.State), path, fileType);
        }

        public void RecallState(string path)
        {
            Hashtable state = Recall(path);
            if (state == null)
            {
                return;
            }
            Agilent.SA.Application.IApplication application = CurrentApplication;
            if (application != null)
            {
                application.RecallState(state);
                return;
            }
            _system.DataDictionary.SetDataCollection(state);
        }

        /// <summary>The table the file holds; null, with an error posted, when it is missing or holds no state.</summary>
        private static Hashtable Recall(string path)
        {
            try
            {
                return SerializeService.Recall(path);
            }
            catch (Exception e) when (e is IOException || e is SerializationException || e is InvalidCastException)
            {
                IMessageService messages = InstrumentServiceProvider.GetService<IMessageService>();
                if (messages != null)
                {
                    messages.PostErrorMsg(e is FileNotFoundException ? ScpiStatusNumber.FileNameNotFound : ScpiStatusNumber.MassStorageError,
                        (e is FileNotFoundException ? "File name not found;" : "Mass storage error;not a state file ") + path);
                }
                return null;
            }
        }

        private static Agilent.SA.Application.IApplication CurrentApplication
        {
            get
            {
                IApplicationContainer container = InstrumentServiceProvider.GetService<IApplicationContainer>();
                return container == null ? null : container.CurrentApplication as Agilent.SA.Application.IApplication;
            }
        }
    }
}
