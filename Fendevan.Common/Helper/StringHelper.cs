using System;
using System.Collections;
using System.Text;

namespace Fendevan.Common.Helper
{
	/// <summary>
	/// Contains helper functions for strings.
	/// </summary>
	public abstract class StringHelper
	{
        /// <summary>
        /// Transforms an ICollection into a string
        /// </summary>
        /// <param name="collection">The collection</param>
        public static string ToString(ICollection collection)
        {
            StringBuilder result = new StringBuilder();
            // An IList is wrapped in square brackets and any other collection in braces; for
            // example, an ArrayList holding 1 and null gives "[1, null]".
            result.Append(collection is IList ? "[" : "{");
            bool first = true;
            foreach (object obj in collection)
            {
                if (!first) result.Append(", ");
                first = false;
                if (obj == null) result.Append("null");
                else if (obj is DictionaryEntry)
                {
                    // Dictionary entries print as "key => value", and a key or value that is
                    // itself a collection is rendered recursively the same way.
                    DictionaryEntry element = (DictionaryEntry)obj;
                    if (element.Key == null) result.Append("null");
                    else if (element.Key is ICollection) result.Append(ToString((ICollection)element.Key));
                    else result.Append(element.Key);
                    result.Append(" => ");
                    if (element.Value == null) result.Append("null");
                    else if (element.Value is ICollection) result.Append(ToString((ICollection)element.Value));
                    else result.Append(element.Value);
                }
                else if (obj is ICollection) result.Append(ToString((ICollection)obj));
                else result.Append(obj);
            }
            result.Append(collection is IList ? "]" : "}");
            return result.ToString();
        }

        /// <summary>
        /// Transforms a portion of a buffer into a string
        /// </summary>
        /// <param name="array">Array of bytes</param>
        /// <param name="offset">Offset of the portion to transform</param>
        /// <param name="length">Length of the portion to transform</param>
        public static string ToString(byte[] array, int offset, int length)
        {
            StringBuilder result = new StringBuilder();
            // The range offset to offset + length must lie inside the array; otherwise indexing
            // throws IndexOutOfRangeException.
            for (int i = offset; i < offset + length; i++)
                if (array[i] >= 32 && array[i] < 128 && array[i] != '\\') result.Append((char)array[i]);
                else if (array[i] == 10) result.Append(@"\n");
                else if (array[i] == 13) result.Append(@"\r");
                else result.Append("\\x" + string.Format("{0:X2}", array[i]));
            return result.ToString();
        }
	}
}
