// Stand-in for the firmware's trace-memory manager (Agilent.Common.MemoryManager): array managers hand out
// segments of trace memory; here a manager is a list of segments handed down from a provider to its observers,
// and a segment (ArraySegmentEx) an array of samples read by length, index, enumeration and copy.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Agilent.Common.MemoryManager
{
    public class ArrayManager<T>
    {
        private readonly List<T[]> _segments = new List<T[]>();

        public List<T[]> Segments
        {
            get { return _segments; }
        }
    }

    public class ArrayManagerProvider
    {
        public ArrayManager<float> FloatManager { get; private set; }
        public ArrayManager<double> DoubleManager { get; private set; }
        public string User { get; set; }

        internal event EventHandler AllocateArraySegments;

        public void SetArrayManager(ArrayManager<float> floatManager, ArrayManager<double> doubleManager)
        {
            FloatManager = floatManager;
            DoubleManager = doubleManager;
        }

        public void RaiseAllocateArraySegmentsEvent(bool allocate)
        {
            if (allocate && AllocateArraySegments != null)
            {
                AllocateArraySegments(this, EventArgs.Empty);
            }
        }

        public void RaiseFreeSegmentMemory()
        {
            if (FloatManager != null)
            {
                FloatManager.Segments.Clear();
            }
            if (DoubleManager != null)
            {
                DoubleManager.Segments.Clear();
            }
        }
    }

    public class ArrayManagerObserver
    {
        private ArrayManagerProvider _provider;

        public event EventHandler AllocateArraySegments;

        public void AddParentArrayManagerProvider(ArrayManagerProvider provider)
        {
            _provider = provider;
            _provider.AllocateArraySegments += (s, e) =>
            {
                if (AllocateArraySegments != null)
                {
                    AllocateArraySegments(this, e);
                }
            };
        }

        public ArrayManager<T> GetArrayManager<T>()
        {
            if (_provider == null)
            {
                return null;
            }
            if (typeof(T) == typeof(float))
            {
                return _provider.FloatManager as ArrayManager<T>;
            }
            return typeof(T) == typeof(double) ? _provider.DoubleManager as ArrayManager<T> : null;
        }
    }

    public class ArraySegmentEx<T> : IEnumerable
    {
        private readonly T[] _values;

        public ArraySegmentEx(T[] values)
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

        public T[] ToArray()
        {
            return (T[])_values.Clone();
        }

        public IEnumerator GetEnumerator()
        {
            return _values.GetEnumerator();
        }
    }
}
