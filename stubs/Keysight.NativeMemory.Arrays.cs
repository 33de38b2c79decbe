// Stand-in for the native-memory array library (Keysight.NativeMemory.Arrays): arrays of samples in native
// memory, here held in managed arrays, read by length, index, enumeration and copy.
using System.Collections;

namespace Keysight.NativeMemory.Arrays
{
    /// <summary>The samples of a native array, held in a managed array.</summary>
    public abstract class ManagedArray<T> : IEnumerable
    {
        private readonly T[] _values;

        protected ManagedArray(T[] values)
        {
            _values = values;
        }

        public int Length
        {
            get { return _values.Length; }
        }

        public T this[int index]
        {
            get { return _values[index]; }
        }

        public void CopyTo(T[] destination)
        {
            _values.CopyTo(destination, 0);
        }

        public IEnumerator GetEnumerator()
        {
            return _values.GetEnumerator();
        }
    }

    public class SingleArray : ManagedArray<float>
    {
        public SingleArray(float[] values)
            : base(values)
        {
        }
    }

    public class DoubleArray : ManagedArray<double>
    {
        public DoubleArray(double[] values)
            : base(values)
        {
        }
    }
}
