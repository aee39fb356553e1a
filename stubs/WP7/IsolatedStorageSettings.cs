// Stands in for System.IO.IsolatedStorage.IsolatedStorageSettings (Windows Phone): a key/value store kept in a file in the user's isolated storage, written by Save() and read back when an instance is created.
using System;
using System.Collections.Generic;
using System.IO;

namespace System.IO.IsolatedStorage
{
	/// <summary>
	/// A string-keyed dictionary that the constructor fills from a binary file in the user's
	/// isolated store and that Save rewrites whole. The file holds a count, then each key followed
	/// by its value, written by WriteValue as a one-byte Tag and its data; dictionaries and lists
	/// nest recursively and ReadValue reads them back.
	/// </summary>
	public class IsolatedStorageSettings
	{
		const string FileName = "__ApplicationSettings";

		static IsolatedStorageSettings applicationSettings;

		Dictionary<string, object> values = new Dictionary<string, object>();

		// The settings the program uses (loaded from the file on first use).
		public static IsolatedStorageSettings ApplicationSettings
		{
			get
			{
				if (applicationSettings == null)
				{
					applicationSettings = new IsolatedStorageSettings();
				}
				return applicationSettings;
			}
		}

		// A fresh instance holds what the last Save() wrote (as after a restart).
		public IsolatedStorageSettings()
		{
			using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
			{
				if (!store.FileExists(FileName))
				{
					return;
				}
				using (IsolatedStorageFileStream stream = store.OpenFile(FileName, FileMode.Open, FileAccess.Read))
				using (BinaryReader reader = new BinaryReader(stream))
				{
					int count = reader.ReadInt32();
					for (int i = 0; i < count; i++)
					{
						string key = reader.ReadString();
						values[key] = ReadValue(reader);
					}
				}
			}
		}

		public object this[string key]
		{
			get { return values[key]; }
			set { values[key] = value; }
		}

		public bool Contains(string key)
		{
			return values.ContainsKey(key);
		}

		public bool Remove(string key)
		{
			return values.Remove(key);
		}

		public void Save()
		{
			using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
			using (IsolatedStorageFileStream stream = store.OpenFile(FileName, FileMode.Create, FileAccess.Write))
			using (BinaryWriter writer = new BinaryWriter(stream))
			{
				writer.Write(values.Count);
				foreach (KeyValuePair<string, object> pair in values)
				{
					writer.Write(pair.Key);
					WriteValue(writer, pair.Value);
				}
			}
		}

		enum Tag : byte
		{
			Null, String, Bool, Int, Long, Float, Double, Bytes, Dictionary, List, DateTime
		}

		/// <summary>
		/// Only null and the types that have a Tag can be stored. Any other value makes Save throw
		/// NotSupportedException, whereas the Windows Phone class accepts any serializable type.
		/// </summary>
		static void WriteValue(BinaryWriter writer, object value)
		{
			if (value == null)
			{
				writer.Write((byte)Tag.Null);
			}
			else if (value is string)
			{
				writer.Write((byte)Tag.String);
				writer.Write((string)value);
			}
			else if (value is bool)
			{
				writer.Write((byte)Tag.Bool);
				writer.Write((bool)value);
			}
			else if (value is int)
			{
				writer.Write((byte)Tag.Int);
				writer.Write((int)value);
			}
			else if (value is long)
			{
				writer.Write((byte)Tag.Long);
				writer.Write((long)value);
			}
			else if (value is float)
			{
				writer.Write((byte)Tag.Float);
				writer.Write((float)value);
			}
			else if (value is double)
			{
				writer.Write((byte)Tag.Double);
				writer.Write((double)value);
			}
			else if (value is byte[])
			{
				byte[] bytes = (byte[])value;
				writer.Write((byte)Tag.Bytes);
				writer.Write(bytes.Length);
				writer.Write(bytes);
			}
			else if (value is Dictionary<string, object>)
			{
				Dictionary<string, object> dict = (Dictionary<string, object>)value;
				writer.Write((byte)Tag.Dictionary);
				writer.Write(dict.Count);
				foreach (KeyValuePair<string, object> pair in dict)
				{
					writer.Write(pair.Key);
					WriteValue(writer, pair.Value);
				}
			}
			else if (value is List<object>)
			{
				List<object> list = (List<object>)value;
				writer.Write((byte)Tag.List);
				writer.Write(list.Count);
				foreach (object item in list)
				{
					WriteValue(writer, item);
				}
			}
			else if (value is DateTime)
			{
				writer.Write((byte)Tag.DateTime);
				writer.Write(((DateTime)value).ToBinary());
			}
			else
			{
				throw new NotSupportedException("IsolatedStorageSettings cannot store a " + value.GetType());
			}
		}

		static object ReadValue(BinaryReader reader)
		{
			Tag tag = (Tag)reader.ReadByte();
			switch (tag)
			{
				case Tag.Null:
					return null;
				case Tag.String:
					return reader.ReadString();
				case Tag.Bool:
					return reader.ReadBoolean();
				case Tag.Int:
					return reader.ReadInt32();
				case Tag.Long:
					return reader.ReadInt64();
				case Tag.Float:
					return reader.ReadSingle();
				case Tag.Double:
					return reader.ReadDouble();
				case Tag.Bytes:
					return reader.ReadBytes(reader.ReadInt32());
				case Tag.Dictionary:
				{
					int count = reader.ReadInt32();
					Dictionary<string, object> dict = new Dictionary<string, object>(count);
					for (int i = 0; i < count; i++)
					{
						string key = reader.ReadString();
						dict[key] = ReadValue(reader);
					}
					return dict;
				}
				case Tag.List:
				{
					int count = reader.ReadInt32();
					List<object> list = new List<object>(count);
					for (int i = 0; i < count; i++)
					{
						list.Add(ReadValue(reader));
					}
					return list;
				}
				case Tag.DateTime:
					return DateTime.FromBinary(reader.ReadInt64());
				default:
					throw new InvalidDataException("IsolatedStorageSettings: unknown value tag " + tag);
			}
		}
	}
}
