/*
 * Implements a dictionary that remembers insertion order by storing every entry twice: a Hashtable
 * for key lookup and an ArrayList of DictionaryEntry values for order and positions. Add, Insert,
 * Remove, RemoveAt and Clear update both stores, while enumeration, Values and CopyTo read only
 * the list and Contains reads only the table, so the two must always hold the same keys.
 * Enumerators are built over the live list rather than a snapshot. Static helpers cast their
 * object arguments to ArrayList or Hashtable before each operation, throwing InvalidCastException
 * on any other type.
 */
using System;
using System.Collections;
using System.Runtime.CompilerServices;

namespace Licensing
{
internal sealed partial class CryptoHelper
{

internal sealed partial class OrderedDictionary : IDictionary, ICollection, IEnumerable
{
	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static int GetListCount(object list)
	{
		return ((ArrayList)list).Count;
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static object GetEntryAt(object list, int index)
	{
		return ((ArrayList)list)[index];
	}

	/// <summary>
	/// Supplies the message text for the ArgumentOutOfRangeException thrown by Insert and RemoveAt.
	/// </summary>
	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static object GetResourceString(int id)
	{
		return Licensing2.AssemblyIntegrity.DecodeString(id);
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static void SetListItem(object list, int index, object item)
	{
		((ArrayList)list)[index] = item;
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static object GetTableValue(object table, object key)
	{
		return ((Hashtable)table)[key];
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static void
	SetTableValue(object table, object key, object value)
	{
		((Hashtable)table)[key] = value;
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static int
	AddToList(object list, object item)
	{
		// Returns the index at which the item was appended, which is the old count.
		return ((ArrayList)list).Add(item);
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static void
	AddToTable(object table, object key, object value)
	{
		((Hashtable)table).Add(key, value);
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static void ClearTable(object table)
	{
		((Hashtable)table).Clear();
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static void ClearList(object list)
	{
		((ArrayList)list).Clear();
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static void
	InsertIntoList(object list, int index, object item)
	{
		((ArrayList)list).Insert(index, item);
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static void
	RemoveFromTable(object table, object key)
	{
		((Hashtable)table).Remove(key);
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static void RemoveFromList(object list, int index)
	{
		((ArrayList)list).RemoveAt(index);
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	public OrderedDictionary()
	{
		// Both stores are created here, so every other member can assume they are non-null and
		// start empty.
		lookupTable = new Hashtable();
		orderList = new ArrayList();
	}

	public ICollection Values
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		get
		{
			// Copies values into a new list in insertion order; later changes to the dictionary do
			// not appear in the returned collection.
			ArrayList values = new ArrayList();
			for (int index = 0; index < GetListCount(orderList); index++)
			{
				values.Add(((DictionaryEntry)
					GetEntryAt(orderList, index)).Value);
			}
			return values;
		}
	}

	public object SyncRoot
	{ 
		[MethodImpl(MethodImplOptions.NoInlining)]
		get
		{
			// The dictionary itself serves as the lock object for callers that synchronize on
			// SyncRoot.
			return this;
		}
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	public void Add(object key, object value)
	{
        // The table is updated first because Hashtable.Add throws on a duplicate or null key,
        // which stops the call before the list gains an entry and keeps both stores matched.
        AddToTable(lookupTable, key, value);
        AddToList(orderList, new DictionaryEntry(key, value));
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	public void Clear()

	{
        ClearTable(lookupTable);
        ClearList(orderList);
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	public bool Contains(object key)
	{
		// Lookup goes through the hash table rather than scanning the list.
		return lookupTable.Contains(key);
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	public void CopyTo(Array array, int index)
	{
        // This copies from the order list, so entries arrive in insertion order.
        orderList.CopyTo(array, index);
	}
	
	[MethodImpl(MethodImplOptions.NoInlining)]
	public void CopyTo(DictionaryEntry[] array, int index)
	{
        // Copies DictionaryEntry items in insertion order like the untyped overload; the array
        // needs room for every entry from index onward.
        orderList.CopyTo(array, index);
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	public void Insert(int index, object key, object value)
	{
		// An index equal to Count is allowed and appends; with 3 entries, Insert(3, ...) adds at
		// the end while Insert(4, ...) throws.
		if (index > Count)
		{
			throw new ArgumentOutOfRangeException(
				(string)GetResourceString(3416));
		}
		// As in Add, the table insert comes first so a duplicate key throws before the list
		// changes.
		AddToTable(lookupTable, key, value);
        InsertIntoList(orderList, index, new DictionaryEntry(key, value));
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	public void Remove(object key)
	{
        // Hashtable.Remove ignores a missing key and IndexOfKey then returns -1, so removing an
        // absent key leaves both stores unchanged.
        RemoveFromTable(lookupTable, key);
        // Finding the position is a linear scan, so Remove takes time proportional to the number
        // of entries.
        int index = IndexOfKey(key);
        if (index >= 0)
        {
            RemoveFromList(orderList, index);
        }
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	public void RemoveAt(int index)
	{
		if (index >= Count)
		{
			throw new ArgumentOutOfRangeException(
				(string)GetResourceString(3416));
		}
		// The key has to be read from the list before the list entry is removed; with entries a,
		// b, c, RemoveAt(1) drops key b from the table and leaves the list as a, c.
		RemoveFromTable(lookupTable,
			((DictionaryEntry)GetEntryAt(orderList, index))
			.Key);
		RemoveFromList(orderList, index);
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	public IEnumerator GetEnumerator()
	{
		// Each enumerator shares this dictionary's list, so entries added or removed during
		// enumeration change what it yields.
		return new OrderedDictionaryEnumerator(orderList);
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	IDictionaryEnumerator IDictionary.GetEnumerator()
	{
		return new OrderedDictionaryEnumerator(orderList);
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	IEnumerator IEnumerable.GetEnumerator()
	{
		return new OrderedDictionaryEnumerator(orderList);
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	private int IndexOfKey(object key)
	{
		for (int index = 0; index < orderList.Count; index++)
		{
			DictionaryEntry entry = (DictionaryEntry)
				GetEntryAt(orderList, index);
			// Returns the first position whose key Equals the argument, or -1 when none matches.
			if (entry.Key.Equals(key))
			{
				return index;
			}
		}
		return -1;
	}
}
}
}
