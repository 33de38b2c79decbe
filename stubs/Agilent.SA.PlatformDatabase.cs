// Stand-in for the instrument's platform database (Agilent.SA.PlatformDatabase): the hardware's fixed facts
// and capability flags, by name.
namespace Agilent.SA.PlatformDatabase
{
    public interface IPlatformDatabase
    {
        object this[string key] { get; }
        System.Collections.Hashtable Items { get; }
    }
}

namespace Agilent.SA.PlatformDatabase
{
    /// <summary>The hardware stand-in's table of facts and capability flags, read from the parameter schema.</summary>
    public class PlatformDatabase : IPlatformDatabase
    {
        private readonly System.Collections.Hashtable _items;

        public PlatformDatabase(System.Collections.Hashtable items)
        {
            _items = items;
        }

        public object this[string key]
        {
            get { return _items[key]; }
        }

        /// <summary>All facts and flags, by name.</summary>
        public System.Collections.Hashtable Items
        {
            get { return _items; }
        }
    }
}
