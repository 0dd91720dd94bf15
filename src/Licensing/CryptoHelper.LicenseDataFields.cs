/*
 * Enumerates a list of DictionaryEntry items with a cursor that starts before the first item, and
 * declares a data class made only of public fields holding flags, strings, numbers, dates, colors,
 * byte arrays and a Hashtable. The enumerator keeps the list it was given and reads its count and
 * items on every access, so it sees later changes to that list. The data class has no logic,
 * initializers or validation of its own.
 */
using System;
using System.Collections;
using System.Runtime.CompilerServices;

namespace Licensing
{
internal sealed partial class CryptoHelper
{

internal sealed partial class OrderedDictionaryEnumerator : IDictionaryEnumerator, IEnumerator
{
	/// <summary>
	/// Casts to ArrayList, so any other object type throws InvalidCastException; the count is read
	/// fresh on every call rather than cached.
	/// </summary>
	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static int GetCount(object list)
	{
		return ((ArrayList)list).Count;
	}

	/// <summary>
	/// Same cast as GetCount; an index outside 0 to Count-1 makes ArrayList throw
	/// ArgumentOutOfRangeException.
	/// </summary>
	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static object GetItem(object list, int index)
	{
		return ((ArrayList)list)[index];
	}
	
	/// <summary>
	/// Cursor into the list: -1 means before the first item, and a value equal to or past the count
	/// means enumeration has ended.
	/// </summary>
	private int position;
	/// <summary>
	/// Holds the caller's list itself, not a copy, so additions or removals made through the owner
	/// show up here.
	/// </summary>
	private ArrayList entries;

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal OrderedDictionaryEnumerator(ArrayList list)
	{
		// Starting at -1 means MoveNext must be called once before Current, Entry, Key or Value
		// return anything.
		position = -1;
		entries = list;
	}

	object IEnumerator.Current
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		get
		{
			// Throws both before the first MoveNext and after the end; with 2 items, positions 0
			// and 1 succeed and position 2 throws.
			if (position < 0 || position >= 
				GetCount(entries))
			{
				throw new InvalidOperationException();
			}
			return GetItem(entries, position);
		}
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	[SpecialName]
	public DictionaryEntry GetCurrentEntry()
	{
		if (position < 0 ||
			position >= 
			GetCount(entries))
		{
			throw new InvalidOperationException();
		}
		// The cast assumes every item is a DictionaryEntry; any other item type throws
		// InvalidCastException.
		return (DictionaryEntry)GetItem(entries, position);
	}

	public DictionaryEntry Entry
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		get
		{
			return GetCurrentEntry();
		}
	}

	public object Key
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		get
		{
			// Key and Value both go through Entry, so they throw in exactly the same cursor states
			// as GetCurrentEntry.
			return Entry.Key;
		}
	}

	public object Value
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		get
		{
			return Entry.Value;
		}
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	public bool MoveNext()
	{
		// Increments even after the end, so with 2 items successive calls return true, true,
		// false, false while the cursor moves 0, 1, 2, 3 and stays out of range until Reset.
		position++;
		if (position >= GetCount(entries))
		{
			return false;
		}
		return true;
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	public void Reset()
	{
		// Returns the cursor to before the first item; the list itself is left unchanged.
		position = -1;
	}
}

internal sealed partial class LicenseData
{
    /// <summary>
    /// No field has an initializer, so a new instance starts with false flags, zero integers, null
    /// strings, arrays and Entries, DateTime.MinValue dates and empty Color values until code
    /// assigns them.
    /// </summary>
    public bool ShowHeader;
    public bool IsActive;
    public bool EnableCompression;
    public bool IsEnabled;
    public bool IncludeHidden;
    public string Prefix2;
    public string Author;
    public string Description;
    public string Notes;
    public bool IsHidden;
    public string Tag;
    public bool IsReadOnly;
    public bool ShowGridLines;
    public bool AutoFitColumns;
    public bool IsLocked;
    public bool UseColorPalette;
    public bool IsReadOnly2;
    public bool PrintBackground;
    public bool IsVisible;
    public bool RepeatHeaderRow;
    public bool WrapText;
    public bool ShowComments;
    public bool TrackChanges;
    public bool ProtectSheet;
    public bool HideEmptyRows;
    public bool ConfirmOnExit;
    public bool IsCached;
    public bool IsPublic;
    public bool ShowToolbar;
    public bool ShowStatusBar;
    public bool EnableSpellCheck;
    public bool AutoSave;
    public bool CreateBackup;
    public bool IsDirty;
    public bool ZoomToFit;
    public int Priority;
    public bool ShowTooltips;
    public bool IsPinned;
    public string CertificateText;
    public string Prefix;
    public string Content;
    public bool EnableLogging;
    public bool VerboseLogging;
    public bool UseProxy;
    public bool UseSsl;
    public bool RetryOnFailure;
    public bool IsSecure;
    public bool IsTrusted;
    public bool IsEditable;
    internal CryptoHelper.ByteTable KeyPair;
    public string Label;
    public string Owner;
    public string Source;
    public string ContentText;
    public string Alias;
    public string Key;
    public string Token;
    public string Signature;
    public bool IsBusy;
    public bool IsLoaded;
    public bool SkipEmptyLines;
    public bool IsSaved;
    public bool IsWarm;
    public bool IsRefreshing;
    public bool EnableAnimations;
    /// <summary>
    /// Created and CreatedOn are separate DateTime fields; setting one does not touch the other.
    /// </summary>
    public System.DateTime Created;
    public string Hash;
    public bool IsFlagged;
    public bool IsDraft;
    public bool IncludeNotes;
    public bool CheckHardware;
    public bool IsShared;
    public bool AutoRefresh;
    public bool ShowSplash;
    public int Counter;
    public int Offset;
    public bool ReopenLastSession;
    /// <summary>
    /// DisplayModeSetting and Level share the LicenseModel.LicenseLevel type but are stored
    /// independently, each starting at the enum's zero value.
    /// </summary>
    public LicenseModel.LicenseLevel DisplayModeSetting;
    public int Depth;
    public int MaxSize;
    public int Limit;
    public int GraceDays;
    public bool IsEncrypted;
    public string DisplayName;
    public string Domain;
    public bool IsCompressed;
    public bool IsPreloaded;
    public bool IsGlobal;
    public string Location;
    public string Format;
    public string ContentType;
    public string Category;
    public string Group;
    public string Scope;
    public System.Drawing.Color Background;
    public System.Drawing.Color Foreground;
    public bool IsArchived;
    public bool HasColor;
    /// <summary>
    /// Payload and RawData hold arrays by reference, so assigning one shares the same array with
    /// whoever supplied it.
    /// </summary>
    public byte[] Payload;
    public bool AllowNetwork;
    public bool IsSigned;
    public CryptoHelper.CipherStream Archive;
    public string Label2;
    public bool HasExpiry;
    public System.DateTime CreatedOn;
    public bool AllowOfflineGrace;
    public LicenseModel.LicenseLevel Level;
    public int Revision;
    /// <summary>
    /// Entries stays null until assigned, so code reading it must set it or check for null first.
    /// </summary>
    public System.Collections.Hashtable Entries;
    public bool IsLocked2;
    internal byte[] RawData;
}
}
}
