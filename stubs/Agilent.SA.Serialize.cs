// Stand-in for the instrument's serialization library (Agilent.SA.Serialize): the save/recall flags,
// the file types and the service that writes and reads the state tables.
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
