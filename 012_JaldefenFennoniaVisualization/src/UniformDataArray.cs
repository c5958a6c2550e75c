using System;
using System.Collections;
using System.Collections.Generic;
using Jaldefen.Fennonia.Core;

namespace Jaldefen.Fennonia.Visualization
{
    /// <summary>
    /// Represents a one-dimensional array of data objects of one type.
    /// </summary>
    [DataObject("Represents a one-dimensional array of data objects of one type.")]
    public class UniformDataArray : FennoniaArray
    {
        public UniformDataArray()
        {
            UpdateModificationTime();
        }

        /// <summary>
        /// Creates an array of the given element type with the given count.
        /// </summary>
        public UniformDataArray(Type type, int count)
            : base(type, count)
        {
            UpdateModificationTime();
        }

        /// <summary>
        /// Number of elements.
        /// </summary>
        public int Count
        {
            get { return array.Length; }
        }

        /// <summary>
        /// Creates an array of the given element type holding the items of the list.
        /// </summary>
        public static UniformDataArray FromArrayList(Type type, ArrayList list)
        {
            UniformDataArray result = new UniformDataArray(type, list.Count);
            for (int i = 0; i < list.Count; i++)
                result[i] = (IDataObject)list[i];
            return result;
        }

        /// <summary>
        /// Creates an array of the list's element type holding the items of the list.
        /// </summary>
        public static UniformDataArray FromList<T>(List<T> list)
        {
            UniformDataArray result = new UniformDataArray(typeof(T), list.Count);
            for (int i = 0; i < list.Count; i++)
                result[i] = (IDataObject)list[i];
            return result;
        }

        /// <summary>
        /// Creates an array of the key type holding the keys of the dictionary.
        /// </summary>
        public static UniformDataArray FromDictionaryKeys<K, V>(Dictionary<K, V> dictionary)
        {
            UniformDataArray result = new UniformDataArray(typeof(K), dictionary.Count);
            int i = 0;
            foreach (K key in dictionary.Keys)
                result[i++] = (IDataObject)key;
            return result;
        }
    }
}
