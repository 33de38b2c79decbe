// Stand-in for the native-memory array library (Keysight.NativeMemory.Arrays); only the type is named.
namespace Keysight.NativeMemory.Arrays
{
    public class SingleArray
    {
    }
}
