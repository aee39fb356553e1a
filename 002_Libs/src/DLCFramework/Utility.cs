namespace DLCFramework
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Reflection;
    using System.Text;
    using System.Xml.Serialization;

    /// <summary>
    /// Small helpers shared by the DLC framework.
    /// </summary>
    public static class Utility
    {
        /// <summary>
        /// Runs the action on the game thread (in the next Update).
        /// </summary>
        public static void PerformActionOnUIThread(Action action)
        {
            // The action runs in XnaTaskQueue.Update on the next frame, after any actions queued
            // before it.
            XnaTaskQueue.RunOnMainThread(action);
        }

        /// <summary>
        /// Debug text of an object: its type name and its public fields and properties.
        /// </summary>
        public static string ToStringHelper(this object obj)
        {
            // The format is the type name and then its members, as in "Entry { Key=a, Value=1 }";
            // a type with no readable members gives "Entry { }".
            if (obj == null)
            {
                return "null";
            }

            Type type = obj.GetType();
            StringBuilder sb = new StringBuilder(type.Name);
            sb.Append(" {");
            bool first = true;
            foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public))
            {
                sb.Append(first ? " " : ", ").Append(field.Name).Append('=').Append(ValueToString(field.GetValue(obj)));
                first = false;
            }
            foreach (PropertyInfo property in type.GetProperties(BindingFlags.Instance | BindingFlags.Public))
            {
                // Write-only properties and indexers are skipped, because indexers would need
                // arguments to be read.
                if (!property.CanRead || property.GetIndexParameters().Length > 0)
                {
                    continue;
                }
                sb.Append(first ? " " : ", ").Append(property.Name).Append('=').Append(ValueToString(property.GetValue(obj, null)));
                first = false;
            }
            sb.Append(" }");
            return sb.ToString();
        }

        static string ValueToString(object value)
        {
            if (value == null)
            {
                return "null";
            }
            // Strings are tested before IEnumerable because a string is also a sequence of chars
            // and would otherwise print as "[a, b]".
            if (value is string)
            {
                return (string)value;
            }
            if (value is IEnumerable)
            {
                return ContainerToString((IEnumerable)value);
            }
            // The invariant culture keeps decimal points as '.' whatever the device's language.
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Debug text of a container: its items in brackets.
        /// </summary>
        public static string ContainerToString(IEnumerable container)
        {
            // Items are printed with their own ToString and are not expanded further; for example,
            // a list holding 1, null and "x" prints "[1, null, x]", and an empty container prints
            // "[]".
            if (container == null)
            {
                return "null";
            }

            StringBuilder sb = new StringBuilder("[");
            bool first = true;
            foreach (object item in container)
            {
                if (!first)
                {
                    sb.Append(", ");
                }
                sb.Append(item == null ? "null" : item.ToString());
                first = false;
            }
            sb.Append(']');
            return sb.ToString();
        }

        /// <summary>
        /// Time of day to the millisecond, for trace output.
        /// </summary>
        public static string DbgDateTimeToPreciseTimeString(DateTime time)
        {
            // "HH" gives a 24-hour clock, so 13:05:07.042 does not need an AM/PM suffix.
            return time.ToString("HH:mm:ss.fff", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Writes and reads a dictionary as XML (XmlSerializer cannot handle dictionaries directly).
        /// </summary>
        public static class DictionarySerializer<K, V>
        {
            /// <summary>
            /// Public fields are used so that XmlSerializer can write and read them.
            /// </summary>
            public class Entry
            {
                public K Key;
                public V Value;
            }

            /// <summary>
            /// A static field of a generic class is separate for each K,V pair, so one serializer
            /// is built per pair and then reused.
            /// </summary>
            static readonly XmlSerializer serializer = new XmlSerializer(typeof(List<Entry>));

            public static void Serialize(Dictionary<K, V> dictionary, Stream stream)
            {
                // Entries are written in the dictionary's enumeration order.
                List<Entry> entries = new List<Entry>(dictionary.Count);
                foreach (KeyValuePair<K, V> kvp in dictionary)
                {
                    entries.Add(new Entry { Key = kvp.Key, Value = kvp.Value });
                }
                serializer.Serialize(stream, entries);
            }

            public static Dictionary<K, V> Deserialize(Stream stream)
            {
                List<Entry> entries = (List<Entry>)serializer.Deserialize(stream);
                Dictionary<K, V> dictionary = new Dictionary<K, V>(entries.Count);
                foreach (Entry entry in entries)
                {
                    // The indexer is used, so with duplicate keys the last one read wins; a null
                    // key still throws.
                    dictionary[entry.Key] = entry.Value;
                }
                return dictionary;
            }
        }
    }
}
