/*
 * Wraps a string-keyed dictionary of SValue entries so save data and node parameters can be built
 * as named fields and read back. Looking up a missing key returns a new SValue instead of
 * throwing.
 */
using System.Collections;
using System.Collections.Generic;

namespace TiltedEngine
{
    /// <summary>
    /// A dictionary converted into a struct. (Sort of...)
    /// </summary>
    public class SObject : IEnumerable<KeyValuePair<string, SValue>>
    {
        private Dictionary<string, SValue> values;

        public SObject()
        {
            values = new Dictionary<string, SValue>();
        }

        /// <summary>
        /// Reading a missing key yields a default-constructed SValue, and writing replaces any
        /// existing entry.
        /// </summary>
        public SValue this[string index]
        {
            get
            {
                SValue value;
                if (values.TryGetValue(index, out value))
                {
                    return value;
                }
                else
                {
                    return new SValue();
                }
            }
            set
            {
                values[index] = value;
            }
        }

        /// <summary>
        /// Unlike the indexer, a missing key here gives an SValue explicitly typed Null.
        /// </summary>
        public SValue Get(string index)
        {
            SValue value;
            if (values.TryGetValue(index, out value))
            {
                return value;
            }
            else
            {
                return new SValue(null, SValueType.Null);
            }
        }

        /// <summary>
        /// Dictionary.Add throws ArgumentException if the key is already present, so use the
        /// indexer to overwrite a key.
        /// </summary>
        public void Set(string index, SValue value)
        {
            values.Add(index, value);
        }

        public int Size { get { return values.Count; } }

        public IEnumerator<KeyValuePair<string, SValue>> GetEnumerator()
        {
            return values.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

    }
}
