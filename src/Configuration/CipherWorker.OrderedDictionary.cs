/*
 * Keeps key/value pairs in two stores at once: a Hashtable for lookup by key, and an ArrayList of
 * DictionaryEntry values that holds the entries in the order they were added or inserted. Every
 * change to the dictionary goes to both stores, so the lookup keys and the listed keys stay the
 * same set. Enumeration, CopyTo, Keys and Values all read the ArrayList, so they return entries in
 * list order. The static helpers take plain object arguments and cast them to the real Stream,
 * TextWriter, Hashtable or ArrayList type before calling it.
 */
using System;
using System.Collections;
using System.IO;

namespace Configuration
{
	internal sealed partial class CipherWorker
	{
		internal partial class SectionWriter : IDisposable
		{
			/// <summary>
			/// Each helper here casts its object argument and forwards one call, so a wrong
			/// argument type throws InvalidCastException rather than failing quietly.
			/// </summary>
			internal static void CloseStream(object stream)
			{
				((Stream)stream).Close();
			}

			internal static void SuppressFinalize(object target)
			{
				GC.SuppressFinalize(target);
			}

			internal static void InvokeDispose(object writer, bool disposing)
			{
				((CipherWorker.SectionWriter)writer).Dispose(disposing);
			}

			/// <summary>
			/// string.Concat treats a null argument as empty, so ConcatStrings(null, "ab") returns
			/// "ab".
			/// </summary>
			internal static object ConcatStrings(object first, object second)
			{
				return string.Concat((string)first, (string)second);
			}

			internal static void WriteText(object writer, object text)
			{
				((TextWriter)writer).Write((string)text);
			}

			internal static void InitializeCallers()
			{
				Bootstrap.Resources.ResourceLoader.EnsureHandlerRegistered();
			}
		}

		/// <summary>
		/// Lookups by key go to the Hashtable; lookups by position and all ordered reads go to the
		/// list of entries.
		/// </summary>
		internal sealed class OrderedDictionary : IDictionary, ICollection, IEnumerable
		{
			private Hashtable lookupTable = new Hashtable();

			/// <summary>
			/// Holds DictionaryEntry values; Count, position access and enumeration all come from
			/// this list.
			/// </summary>
			private ArrayList orderList = new ArrayList();

			public int Count
			{
				get
				{
					return orderList.Count;
				}
			}

			public bool IsFixedSize
			{
				get
				{
					return false;
				}
			}

			public bool IsReadOnly
			{
				get
				{
					return false;
				}
			}

			public bool IsSynchronized
			{
				get
				{
					return false;
				}
			}

			public object SyncRoot
			{
				get
				{
					return this;
				}
			}

			/// <summary>
			/// Index checking is left to ArrayList, which throws ArgumentOutOfRangeException for a
			/// bad index.
			/// </summary>
			public object ValueAt(int index)
			{
				return ((DictionaryEntry)orderList[index]).Value;
			}

			public void SetValueAt(int index, object value)
			{
				if (index < 0 || index >= Count)
				{
					throw new ArgumentOutOfRangeException((string)GetResourceString(3416));
				}
				// The entry keeps its key and position and only its value changes: for entries
				// (a,1),(b,2), SetValueAt(1, 9) gives (a,1),(b,9) and sets the lookup value for b
				// to 9.
				DictionaryEntry entry = (DictionaryEntry)GetEntryAt(orderList, index);
				object key = entry.Key;
				SetEntryAt(orderList, index, new DictionaryEntry(key, value));
				SetLookupValue(lookupTable, key, value);
			}

			/// <summary>
			/// The getter reads only the Hashtable, so a missing key returns null rather than
			/// throwing.
			/// </summary>
			public object this[object key]
			{
				get
				{
					return GetLookupValue(lookupTable, key);
				}
				set
				{
					// A new key goes through Add and lands at the end of the order; an existing
					// key is updated in place and keeps its position.
					if (!lookupTable.Contains(key))
					{
						Add(key, value);
						return;
					}
					SetLookupValue(lookupTable, key, value);
					SetEntryAt(orderList, IndexOfKey(key), new DictionaryEntry(key, value));
				}
			}

			/// <summary>
			/// Builds a new list on each call, so the result does not follow later changes to the
			/// dictionary.
			/// </summary>
			public ICollection Keys
			{
				get
				{
					ArrayList keys = new ArrayList();
					for (int i = 0; i < orderList.Count; i++)
					{
						AddToList(keys, ((DictionaryEntry)orderList[i]).Key);
					}
					return keys;
				}
			}

			public ICollection Values
			{
				get
				{
					ArrayList values = new ArrayList();
					for (int i = 0; i < GetListCount(orderList); i++)
					{
						AddToList(values, ((DictionaryEntry)orderList[i]).Value);
					}
					return values;
				}
			}

			/// <summary>
			/// Hashtable.Add throws on a null or duplicate key before the list is touched, so a
			/// rejected key leaves both stores unchanged.
			/// </summary>
			public void Add(object key, object value)
			{
				AddToLookup(lookupTable, key, value);
				AddToList(orderList, new DictionaryEntry(key, value));
			}

			public void Clear()
			{
				ClearLookup(lookupTable);
				ClearList(orderList);
			}

			public bool Contains(object key)
			{
				return lookupTable.Contains(key);
			}

			public void CopyTo(Array array, int index)
			{
				orderList.CopyTo(array, index);
			}

			public void CopyTo(DictionaryEntry[] array, int index)
			{
				orderList.CopyTo(array, index);
			}

			/// <summary>
			/// An index equal to Count appends, so for two entries Insert(2, k, v) adds at the end
			/// and Insert(0, k, v) puts the new entry first.
			/// </summary>
			public void Insert(int index, object key, object value)
			{
				if (index > Count)
				{
					throw new ArgumentOutOfRangeException((string)GetResourceString(3416));
				}
				AddToLookup(lookupTable, key, value);
				InsertIntoList(orderList, index, new DictionaryEntry(key, value));
			}

			public void Remove(object key)
			{
				// A missing key leaves both stores unchanged.
				RemoveFromLookup(lookupTable, key);
				// The position is found by a linear scan of the list, so removal costs time in
				// proportion to Count.
				int index = IndexOfKey(key);
				if (index >= 0)
				{
					RemoveListAt(orderList, index);
				}
			}

			public void RemoveAt(int index)
			{
				if (index >= Count)
				{
					throw new ArgumentOutOfRangeException((string)GetResourceString(3416));
				}
				// The key is read from the list before the entry is removed, because it is needed
				// to drop the matching Hashtable entry.
				RemoveFromLookup(lookupTable, ((DictionaryEntry)GetEntryAt(orderList, index)).Key);
				RemoveListAt(orderList, index);
			}

			public IEnumerator GetEnumerator()
			{
				return new CipherWorker.OrderedDictionaryEnumerator(orderList);
			}

			IDictionaryEnumerator IDictionary.GetEnumerator()
			{
				return new CipherWorker.OrderedDictionaryEnumerator(orderList);
			}

			IEnumerator IEnumerable.GetEnumerator()
			{
				return new CipherWorker.OrderedDictionaryEnumerator(orderList);
			}

			/// <summary>
			/// Returns the first position whose key Equals the argument, or -1 when no entry
			/// matches.
			/// </summary>
			private int IndexOfKey(object key)
			{
				for (int i = 0; i < GetListCount(orderList); i++)
				{
					DictionaryEntry entry = (DictionaryEntry)GetEntryAt(orderList, i);
					if (entry.Key.Equals(key))
					{
						return i;
					}
				}
				return -1;
			}

			internal static object GetResourceString(int id)
			{
				return Licensing2.AssemblyIntegrity.DecodeString(id);
			}

			internal static object GetEntryAt(object list, int index)
			{
				return ((ArrayList)list)[index];
			}

			internal static void SetEntryAt(object list, int index, object entry)
			{
				((ArrayList)list)[index] = entry;
			}

			internal static void SetLookupValue(object table, object key, object value)
			{
				((Hashtable)table)[key] = value;
			}

			internal static object GetLookupValue(object table, object key)
			{
				return ((Hashtable)table)[key];
			}

			internal static int AddToList(object list, object item)
			{
				return ((ArrayList)list).Add(item);
			}

			internal static int GetListCount(object list)
			{
				return ((ArrayList)list).Count;
			}

			internal static void AddToLookup(object table, object key, object value)
			{
				((Hashtable)table).Add(key, value);
			}

			internal static void ClearLookup(object table)
			{
				((Hashtable)table).Clear();
			}

			internal static void ClearList(object list)
			{
				((ArrayList)list).Clear();
			}

			internal static void InsertIntoList(object list, int index, object item)
			{
				((ArrayList)list).Insert(index, item);
			}

			internal static void RemoveFromLookup(object table, object key)
			{
				((Hashtable)table).Remove(key);
			}

			internal static void RemoveListAt(object list, int index)
			{
				((ArrayList)list).RemoveAt(index);
			}
		}

		/// <summary>
		/// Walks the entry list it is given by position and returns each element as a
		/// DictionaryEntry.
		/// </summary>
		internal sealed class OrderedDictionaryEnumerator : IDictionaryEnumerator, IEnumerator
		{
			private int position;

			private ArrayList entries;

			internal OrderedDictionaryEnumerator(ArrayList entries)
			{
				// Starting before the first element means MoveNext must be called before Current
				// or Entry can be read.
				position = -1;
				this.entries = entries;
			}

			object IEnumerator.Current
			{
				get
				{
					// Throws both before the first MoveNext and after MoveNext has returned false.
					if (position < 0 || position >= GetEntryCount(entries))
					{
						throw new InvalidOperationException();
					}
					return ReadEntryAt(entries, position);
				}
			}

			public DictionaryEntry GetCurrentEntry()
			{
				if (position < 0 || position >= GetEntryCount(entries))
				{
					throw new InvalidOperationException();
				}
				return (DictionaryEntry)ReadEntryAt(entries, position);
			}

			public DictionaryEntry Entry
			{
				get
				{
					return GetCurrentEntry();
				}
			}

			public object Key
			{
				get
				{
					return Entry.Key;
				}
			}

			public object Value
			{
				get
				{
					return Entry.Value;
				}
			}

			public bool MoveNext()
			{
				// For two entries, successive calls move position to 0 and 1 and return true, then
				// move it to 2 and return false.
				position++;
				if (position >= GetEntryCount(entries))
				{
					return false;
				}
				return true;
			}

			public void Reset()
			{
				position = -1;
			}

			internal static int GetEntryCount(object list)
			{
				return ((ArrayList)list).Count;
			}

			internal static object ReadEntryAt(object list, int index)
			{
				return ((ArrayList)list)[index];
			}
		}
	}
}
