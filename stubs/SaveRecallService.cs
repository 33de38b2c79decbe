// Stand-in for the instrument's save/recall service (Agilent.SA.InstInterfaces): exports and imports data
// (measurement results, traces) through the current application's serializer of that kind, as MMEMory storing
// and loading do on the instrument; a file name without a folder lies in the serializer's data folder.
using System.IO;

using Agilent.SA.Serialize;
using Keysight.Ccl.Api;

namespace Agilent.SA.InstInterfaces
{
    public class SaveRecallService : ISaveRecallService
    {
        private readonly IApplicationContainer _applications;
        private readonly IMessageService _messages;

        public SaveRecallService(IApplicationContainer applications, IMessageService messages)
        {
            _applications = applications;
            _messages = messages;
        }

        private IDataSerializer FindDataSerializer(DataContainerType type)
        {
            IDataSerializerContainer application = _applications.CurrentApplication as IDataSerializerContainer;
            return application == null ? null : application.FindDataSerializer(type);
        }

        public string GetDataDefaultDirectory(DataContainerType type, object context)
        {
            IDataSerializer serializer = FindDataSerializer(type);
            return serializer == null ? null : Directory.CreateDirectory(serializer.GetAbsolutePath(string.Empty)).FullName;
        }

        /// <summary>Exports to the file, handing back its full path; posts an error when nothing was exported.</summary>
        public void DoExportDataToFile(ref string path, DataContainerType type, int flag)
        {
            IDataSerializer serializer = FindDataSerializer(type);
            if (serializer != null)
            {
                path = serializer.GetAbsolutePath(path);
                Directory.CreateDirectory(Path.GetDirectoryName(path));
            }
            if (serializer == null || !serializer.Export(path, flag))
            {
                _messages.PostErrorMsg(ScpiStatusNumber.ExecutionError, "Execution error;" + type + " not exported to " + path);
            }
        }

        public bool DoImportDataFromFile(string path, DataContainerType type, int flag)
        {
            IDataSerializer serializer = FindDataSerializer(type);
            return serializer != null && serializer.Import(serializer.GetAbsolutePath(path), flag);
        }
    }
}
