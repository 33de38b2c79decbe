// Stand-in for the instrument's serialization library (Agilent.SA.Serialize): the save/recall flags,
// the file types, the service that writes and reads the state tables, and the base of the data serializers
// that export results and traces to files.
using System;
using System.Collections;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

namespace Agilent.SA.Serialize
{
    [Flags]
    public enum SaveRecallType
    {
        None = 0,
        DoNothing = 0,
        Preset = 0x2,
        State = 0x4,
        PowerOnPersistent = 0x8,
        Setting = 0x10,
        Device = 0x20,
        PresetIncludeSource = 0x40,
        PresetAutoFilenameInfo = 0x80,
        PresetForced = 0x100,
        VerifySelfRecallVersion = 0x200,
    }

    public interface ISaveRecallable
    {
        string Name { get; set; }
        Hashtable GetDataCollection(int flag);
        void SetDataCollection(Hashtable data);
        void PresetDataObjects(SaveRecallType type);
    }
}

namespace Agilent.SA.Serialize
{
    public enum FileType
    {
        Binary,
        SaRegisterState,
        Xml,
    }
}

namespace Agilent.SA.Serialize
{
    /// <summary>The kinds of data a serializer exports and imports.</summary>
    public enum DataContainerType
    {
        MeasResult,
        Trace,
    }

    /// <summary>Exports (and imports) one kind of data to and from a file.</summary>
    public interface IDataSerializer
    {
        /// <summary>Writes the data to the file; false when there is nothing to write or the file type is not served.</summary>
        bool Export(string path, int index);
        bool Import(string path, int index);

        /// <summary>A file name without a folder lies in the serializer's data folder.</summary>
        string GetAbsolutePath(string fileName);
    }

    /// <summary>
    /// The base of the serializers: the file dialog's extension, filter, prefix and folder (relative to the
    /// instrument's data root), and the export and import entries that call the serializer's own DoExport/DoImport.
    /// </summary>
    public abstract class DataSerializerBase : IDataSerializer
    {
        protected bool _importable = true;

        public bool IsImportable
        {
            get { return _importable; }
        }

        public string FileExtension { get; set; }
        public string FileNameFilter { get; set; }
        public string FilePrefix { get; set; }
        public string InitialDirectory { get; set; }

        public bool Export(string path, int index)
        {
            return DoExport(path, index);
        }

        public bool Import(string path, int index)
        {
            return DoImport(path, index);
        }

        protected abstract bool DoExport(string path, int index);
        protected abstract bool DoImport(string path, int index, System.Collections.Generic.List<IRecallWarning> warnings = null);

        public string GetAbsolutePath(string fileName)
        {
            return Path.IsPathRooted(fileName) ? fileName : Path.Combine(Agilent.SA.Utils.SaveRecallHelper.DataRoot,
                (InitialDirectory ?? string.Empty).Replace('\\', Path.DirectorySeparatorChar), fileName);
        }
    }

    /// <summary>A warning an import reports about the data it read.</summary>
    public interface IRecallWarning
    {
    }

    public interface IDataSerializerContainer
    {
        DataSerializerDictionary DataSerializers { get; }
        IDataSerializer FindDataSerializer(DataContainerType type);
    }

    public class DataSerializerDictionary
    {
        private readonly System.Collections.Generic.Dictionary<DataContainerType, IDataSerializer> _serializers =
            new System.Collections.Generic.Dictionary<DataContainerType, IDataSerializer>();

        public IDataSerializer this[DataContainerType type]
        {
            get { return _serializers[type]; }
        }

        public bool Contains(DataContainerType type)
        {
            return _serializers.ContainsKey(type);
        }

        public void Add(DataContainerType type, IDataSerializer serializer)
        {
            _serializers.Add(type, serializer);
        }
    }
}

namespace Agilent.SA.Serialize
{
    /// <summary>
    /// Writes and reads state tables (nested Hashtables of values) to and from files or streams; XML files are
    /// written for export only. Paths written with backslashes, as on the instrument, name the same files here.
    /// </summary>
    public static class SerializeService
    {
        static SerializeService()
        {
            Model = "N9020B";
            FirmwareVersion = typeof(SerializeService).Assembly.GetName().Version.ToString();
            Options = string.Empty;
        }

        /// <summary>The instrument's model number, firmware version and installed options, as file headers show them.</summary>
        public static string Model { get; set; }
        public static string FirmwareVersion { get; set; }
        public static string Options { get; set; }

        /// <summary>What the last Recall read.</summary>
        public static EventArgs RecalledInfo { get; private set; }

        public static bool Save(Hashtable table, string path, FileType fileType)
        {
            path = path.Replace('\\', Path.DirectorySeparatorChar);
            string directory = Path.GetDirectoryName(Path.GetFullPath(path));
            Directory.CreateDirectory(directory);
            using (FileStream stream = File.Create(path))
            {
                Save(table, stream, fileType);
            }
            return true;
        }

        public static void Save(Hashtable table, Stream stream, FileType fileType)
        {
            if (fileType == FileType.Xml)
            {
                using (System.Xml.XmlWriter writer = System.Xml.XmlWriter.Create(stream, new System.Xml.XmlWriterSettings { Indent = true }))
                {
                    writer.WriteStartElement("State");
                    WriteXml(writer, table);
                    writer.WriteEndElement();
                }
                return;
            }
            new BinaryFormatter().Serialize(stream, table);
        }

        public static Hashtable Recall(string path)
        {
            path = path.Replace('\\', Path.DirectorySeparatorChar);
            using (FileStream stream = File.OpenRead(path))
            {
                Hashtable table = (Hashtable)new BinaryFormatter().Deserialize(stream);
                RecalledInfo = new RecalledEventArgs(path, table);
                return table;
            }
        }

        private static void WriteXml(System.Xml.XmlWriter writer, Hashtable table)
        {
            ArrayList keys = new ArrayList(table.Keys);
            keys.Sort();
            foreach (object key in keys)
            {
                object value = table[key];
                writer.WriteStartElement("Item");
                writer.WriteAttributeString("Key", key.ToString());
                if (value is Hashtable)
                {
                    WriteXml(writer, (Hashtable)value);
                }
                else if (value is IEnumerable && !(value is string))
                {
                    foreach (object element in (IEnumerable)value)
                    {
                        writer.WriteElementString("Value", Convert.ToString(element, System.Globalization.CultureInfo.InvariantCulture));
                    }
                }
                else
                {
                    writer.WriteAttributeString("Value", Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture));
                }
                writer.WriteEndElement();
            }
        }
    }

    public class RecalledEventArgs : EventArgs
    {
        public RecalledEventArgs(string path, Hashtable data)
        {
            Path = path;
            Data = data;
        }

        public string Path { get; private set; }
        public Hashtable Data { get; private set; }
    }
}

namespace Agilent.SA.Serialize
{
    /// <summary>The devices whose data can be copied; this instrument has none.</summary>
    public enum DeviceDataType
    {
    }
}

namespace Agilent.SA.Serialize
{
    /// <summary>The state table a recall is about to apply.</summary>
    public class SaveRecallValuesTableArgs : EventArgs
    {
        public SaveRecallValuesTableArgs(Hashtable table)
        {
            Table = table;
        }

        public Hashtable Table { get; private set; }
    }
}

namespace Agilent.SA.Serialize
{
    /// <summary>The flags of a measurement's whole state.</summary>
    public static class MeasStates
    {
        public const int ALL = (int)(SaveRecallType.State | SaveRecallType.Preset | SaveRecallType.PowerOnPersistent | SaveRecallType.Setting);
    }
}
