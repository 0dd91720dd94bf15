/*
 * Holds the settings of one license record as public, mutable fields, and the constructor fills
 * every one of them with a default. The constructor calls Initialize first and then assigns the
 * fields. Several text defaults are fetched by numeric id, either through
 * CryptoHost.Lookup.GetString or by casting the result of LookupValue to string. Last, it passes
 * the filled instance to InitializeBase. Later, ApplyKeyPair reads the KeyPair table created here
 * and hands the result of ReadKeyContainer to LoadKey.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Runtime.CompilerServices;

namespace Licensing
{
	internal sealed partial class CryptoHelper
	{
		internal sealed partial class LicenseData
		{
			public bool IsActive;
			public bool IsEnabled;
			public string Prefix2;
			public string Author;
			public string Description;
			public string Notes;
			public bool IsHidden;
			public string Tag;
			public bool IsLocked;
			public bool IsReadOnly2;
			public bool IsVisible;
			public bool IsCached;
			public bool IsPublic;
			public bool IsDirty;
			public int Priority;
			public bool IsPinned;
			public string CertificateText;
			public string Prefix;
			public string Content;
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
			public bool IsSaved;
			public bool IsWarm;
			public bool IsRefreshing;
			public DateTime Created;
			public string Hash;
			public bool IncludeNotes;
			public bool CheckHardware;
			public bool IsChecked;
			public int Level;
			public int Offset;
			public int Depth;
			public int MaxSize;
			public int Limit;
			public int GraceDays;
			public bool IsEncrypted;
			public string Title;
			public string Domain;
			public bool IsCompressed;
			public bool IsPreloaded;
			public bool IsGlobal;
			public string Name;
			public string Format;
			public string ContentType;
			public string Category;
			public string Group;
			public string Scope;
			public Color Background;
			public Color Foreground;
			public bool HasColor;
			public byte[] Payload;
			public CryptoHelper.CipherStream Archive;
			public string Label2;
			public DateTime CreatedOn;
			public int Revision;
			public Hashtable Entries;
			internal byte[] RawData;

			/// <summary>
			/// The assignments after Initialize replace any value that call left in these fields.
			/// Nothing here validates or reads the values; they are only defaults.
			/// </summary>
			[MethodImpl(MethodImplOptions.NoInlining)]
			public LicenseData()
			{
				Initialize();
				this.IsActive = true;
				this.IsEnabled = true;
				this.Prefix2 = "";
				this.Author = "";
				this.Description = "";
				this.Notes = "";
				this.IsHidden = true;
				this.Tag = "";
				this.IsLocked = true;
				this.IsReadOnly2 = true;
				this.IsVisible = true;
				this.IsCached = true;
				this.IsPublic = true;
				this.IsDirty = true;
				this.Priority = 9;
				this.IsPinned = true;
				this.CertificateText = "";
				this.Prefix = "";
				this.Content = CryptoHost.Lookup.GetString(3430);
				this.IsSecure = true;
				this.IsTrusted = true;
				this.IsEditable = true;
				this.KeyPair = new CryptoHelper.ByteTable();
				this.Label = "";
				this.Owner = "";
				this.Source = "";
				this.ContentText = "";
				this.Alias = "";
				this.Key = "";
				// The cast fails with InvalidCastException if LookupValue returns a non-string
				// object for this id. A null return passes through as a null Token.
				this.Token = (string)LookupValue(3552);
				this.Signature = CryptoHost.Lookup.GetString(3656);
				this.IsBusy = true;
				this.IsLoaded = true;
				this.IsSaved = true;
				// The chained assignment sets IsRefreshing to true first, then gives IsWarm that
				// same value.
				this.IsWarm = (this.IsRefreshing = true);
				// This uses local time, whereas CreatedOn below comes from GetTimestamp, so the
				// two need not match.
				this.Created = DateTime.Now;
				this.Hash = "";
				this.IncludeNotes = true;
				this.CheckHardware = true;
				this.IsChecked = true;
				this.Level = 5;
				this.Offset = -1;
				this.Depth = 14;
				this.MaxSize = 10;
				this.Limit = 10;
				this.GraceDays = 5;
				this.IsEncrypted = true;
				this.Title = CryptoHost.Lookup.GetString(3726);
				this.Domain = "";
				this.IsCompressed = true;
				this.IsPreloaded = (this.IsGlobal = true);
				this.Name = (string)LookupValue(3752);
				this.Format = CryptoHost.Lookup.GetString(3936);
				this.ContentType = (string)LookupValue(4580);
				this.Category = (string)LookupValue(4850);
				this.Group = (string)LookupValue(5194);
				this.Scope = (string)LookupValue(5588);
				this.Background = Color.White;
				// FromArgb with three arguments gives an opaque colour, alpha 255, with red 157,
				// green 211 and blue 252.
				this.Foreground = Color.FromArgb(157, 211, 252);
				this.HasColor = true;
				// Payload and, below, RawData start as empty arrays rather than null, so reading
				// Length gives 0 without a null check.
				this.Payload = new byte[0];
				this.Archive = new CryptoHelper.CipherStream();
				this.Label2 = CryptoHost.Lookup.GetString(5762);
				this.CreatedOn = GetTimestamp();
				this.Revision = 1;
				this.Entries = new Hashtable();
				this.RawData = new byte[0];
				// This runs after every field assignment, so it receives the instance with all
				// defaults in place.
				InitializeBase(this);
			}

			/// <summary>
			/// This does nothing when KeyPair is null or its GetKeyContainer returns null. KeyPair
			/// is assignable from inside the assembly, so the null check matters.
			/// </summary>
			[MethodImpl(MethodImplOptions.NoInlining)]
			internal void ApplyKeyPair()
			{
				if (this.KeyPair != null && this.KeyPair.GetKeyContainer() != null)
				{
					LoadKey(ReadKeyContainer(this.KeyPair));
				}
			}
		}
	}
}
