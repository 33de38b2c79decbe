// Stand-in for the instrument's platform database (Agilent.SA.PlatformDatabase): the hardware's fixed facts
// and capability flags, by name.
namespace Agilent.SA.PlatformDatabase
{
    public interface IPlatformDatabase
    {
        object this[string key] { get; }
    }
}
