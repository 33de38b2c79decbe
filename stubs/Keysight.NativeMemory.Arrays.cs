// Stand-in for the native-memory array library (Keysight.NativeMemory.Arrays): arrays of samples in native
// memory, here held in managed arrays, read by length, index, enumeration and copy.
using System.Collections;

namespace Keysight.NativeMemory.Arrays
{
    public class SingleArray : IEnumerable
    {
        private readonly float[] _values;

        public SingleArray(float[] values)
        {
            _values = values;
        }

        public int Length
        {
            get { return _values.Length; }
        }

        public float this[int index]
        {
            get { return _values[index]; }
        }

        public void CopyTo(float[] destination)
        {
            _values.CopyTo(destination, 0);
        }

        public IEnumerator GetEnumerator()
        {
            return _values.GetEnumerator();
        }
    }

    public class DoubleArray : IEnumerable
    {
        private readonly double[] _values;

        public DoubleArray(double[] values)
        {
            _values = values;
        }

        public int Length
        {
            get { return _values.Length; }
        }

        public double this[int index]
        {
            get { return _values[index]; }
        }

        public void CopyTo(double[] destination)
        {
            _values.CopyTo(destination, 0);
        }

        public IEnumerator GetEnumerator()
        {
            return _values.GetEnumerator();
        }
    }
}
