/*
 * Fills an export session's license settings from a key-value payload, and turns encrypted bytes
 * into a source that is handed on for loading. LoadFromPayload opens a reader over the source's
 * bytes and reads each setting by a looked-up key, parsing booleans, integers, an enum, a date, a
 * Base64 hash, an embedded document and a pipe-separated attribute list. Nearly every read has its
 * own try block, so a missing or malformed value falls back to a per-field default instead of
 * ending the load. DecryptPayload decrypts through a new CipherWorker and passes the result to
 * LoadSettings.
 */
namespace Configuration
{
	using System;
	using System.IO;
	using System.Runtime.CompilerServices;
	internal sealed partial class CipherWorker
	{
		internal sealed partial class ExportSession
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			public void LoadFromPayload(ConfigSource source)
			{
				ConfigWriter writer;
				// If the opened object is not a ConfigWriter, the cast throws before any field is
				// set.
				writer = (ConfigWriter)OpenWriter(GetStreamBytes(source), LookupString(12018));
				try
				{
					if (writer.GetValue((string)LookupString(10016)) != null)
					{
						// An empty value leaves HasExpiry unchanged, while a value bool.Parse
						// rejects sets it to false.
						if (writer.GetValue((string)LookupString(10016)).Length > 0)
						{
							this.HasExpiry = bool.Parse(writer.GetValue(Licensing2.AssemblyIntegrity.DecodeString(10016)));
						}
					}
				}
				catch
				{
					this.HasExpiry = false;
				}
				try
				{
					if (writer.GetValue((string)LookupString(10058)) != null)
					{
						string year, month, day;
						// The value is read by position: characters 0–3 are the year, 4–5 the
						// month and 6–7 the day. A value that is too short or names an impossible
						// date leaves CreatedOn unchanged, since the catch is empty.
						year = writer.GetValue((string)LookupString(10058)).Substring(0, 4);
						month = writer.GetValue((string)LookupString(10058)).Substring(4, 2);
						day = writer.GetValue(Licensing2.AssemblyIntegrity.DecodeString(10058)).Substring(6, 2);
						CreatedOn = new DateTime(int.Parse(year), int.Parse(month), int.Parse(day));
					}
				}
				catch
				{
				}
				// This read has no try block, so Seed takes whatever the reader returns, null
				// included.
				Hasher.Seed = writer.GetValue(Licensing2.AssemblyIntegrity.DecodeString(8842));
				// From here each block applies one pattern: a missing value and an unparsable
				// value both give the same default, so a bad entry never stops the remaining
				// fields from loading.
				try
				{
					if (writer.GetValue(Licensing2.AssemblyIntegrity.DecodeString(11070)) != null)
					{
						this.IsArchived = bool.Parse(writer.GetValue(Licensing2.AssemblyIntegrity.DecodeString(11070)));
					}
					else
					{
						this.IsArchived = false;
					}
				}
				catch
				{
					this.IsArchived = false;
				}
				try
				{
					if (writer.GetValue((string)LookupString(9860)) != null)
					{
						this.IsEnabled = bool.Parse(writer.GetValue((string)LookupString(9860)));
					}
					else
					{
						this.IsEnabled = false;
					}
				}
				catch
				{
					this.IsEnabled = false;
				}
				// Unlike the flags above, a missing or bad value here gives true.
				try
				{
					if (writer.GetValue((string)LookupString(9898)) != null)
					{
						this.AllowsExport = bool.Parse(writer.GetValue((string)LookupString(9898)));
					}
					else
					{
						this.AllowsExport = true;
					}
				}
				catch
				{
					this.AllowsExport = true;
				}
				try
				{
					if (writer.GetValue((string)LookupString(9936)) != null)
					{
						this.IsEncrypted = bool.Parse(writer.GetValue((string)LookupString(9936)));
					}
					else
					{
						this.IsEncrypted = true;
					}
				}
				catch
				{
					this.IsEncrypted = true;
				}
				try
				{
					if (writer.GetValue(Licensing2.AssemblyIntegrity.DecodeString(9978)) != null)
					{
						this.IsVisible = bool.Parse(writer.GetValue((string)LookupString(9978)));
					}
					else
					{
						this.IsVisible = true;
					}
				}
				catch
				{
					this.IsVisible = true;
				}
				try
				{
					if (writer.GetValue((string)LookupString(11120)) != null)
					{
						this.IsLocked = bool.Parse(writer.GetValue((string)LookupString(11120)));
					}
					else
					{
						this.IsLocked = false;
					}
				}
				catch
				{
					this.IsLocked = false;
				}
				try
				{
					if (writer.GetValue(Licensing2.AssemblyIntegrity.DecodeString(11174)) != null)
					{
						// Enum.Parse is case-sensitive and also accepts a numeric string, which it
						// converts even if no named member has that value.
						this.Kind = (LicenseModel.LicenseKind)System.Enum.Parse(typeof(LicenseModel.LicenseKind), writer.GetValue((string)LookupString(11174)));
					}
					else
					{
						this.Kind = LicenseModel.LicenseKind.Trial_Days;
					}
				}
				catch
				{
					this.Kind = LicenseModel.LicenseKind.Trial_Days;
				}
				try
				{
					if (writer.GetValue((string)LookupString(11224)) != null)
					{
						this.ItemLimit = int.Parse(writer.GetValue((string)LookupString(11224)));
					}
					else
					{
						this.ItemLimit = 1;
					}
				}
				catch
				{
					this.ItemLimit = 1;
				}
				try
				{
					if (writer.GetValue((string)LookupString(10856)) != null)
					{
						this.IsDeleted = bool.Parse(writer.GetValue(Licensing2.AssemblyIntegrity.DecodeString(10856)));
					}
					else
					{
						this.IsDeleted = false;
					}
				}
				catch
				{
					this.IsDeleted = false;
				}
				// IsHidden must be settled before the branch below, because it decides where
				// HashBytes comes from.
				try
				{
					if (writer.GetValue((string)LookupString(10918)) != null)
					{
						this.IsHidden = bool.Parse(writer.GetValue((string)LookupString(10918)));
					}
					else
					{
						this.IsHidden = true;
					}
				}
				catch
				{
					this.IsHidden = true;
				}
				if (this.IsHidden)
				{
					this.HashBytes = new HashProvider().ComputeHash();
				}
				else
				{
					// This decode is unguarded: a missing or non-Base64 value throws out of the
					// method, and the fields after it are not loaded.
					this.HashBytes = Convert.FromBase64String(writer.GetValue((string)LookupString(12054)));
				}
				try
				{
					if (writer.GetValue((string)LookupString(10990)) != null)
					{
						this.IsBeta = bool.Parse(writer.GetValue(Licensing2.AssemblyIntegrity.DecodeString(10990)));
					}
					else
					{
						this.IsBeta = false;
					}
				}
				catch
				{
					this.IsBeta = false;
				}
				try
				{
					if (writer.GetValue((string)LookupString(10546)) != null)
					{
						this.MajorVersion = int.Parse(writer.GetValue((string)LookupString(10546)));
					}
					else
					{
						this.MajorVersion = 1;
					}
				}
				catch
				{
					this.MajorVersion = 1;
				}
				try
				{
					if (writer.GetValue((string)LookupString(10594)) != null)
					{
						this.Revision = int.Parse(writer.GetValue((string)LookupString(10594)));
					}
					else
					{
						this.Revision = 5;
					}
				}
				catch
				{
					this.Revision = 5;
				}
				try
				{
					// A missing entry leaves Licensee null; only a throwing read sets it to empty.
					this.Licensee = writer.GetValue((string)LookupString(11974));
				}
				catch
				{
					this.Licensee = "";
				}
				try
				{
					// Cleared first so that a missing entry or any failure while decoding leaves
					// Document null rather than a stale value.
					this.Document = null;
					if (writer.GetValue((string)LookupString(12102)) != null)
					{
						string encoded = writer.GetValue(Licensing2.AssemblyIntegrity.DecodeString(12102));
						byte[] bytes;
						// Each byte is stored as three decimal digits, e.g. "072101" gives {72,
						// 101}. Characters past the last full group of three are ignored, and a
						// group above 255 makes Convert.ToByte throw.
						bytes = new byte[encoded.Length / 3];
						MemoryStream stream;
						stream = new MemoryStream();
						int index = 0;
						while (index < bytes.Length)
						{
							string chunk = encoded.Substring(index * 3, 3);
							bytes[index] = Convert.ToByte(chunk);
							index++;
						}
						stream.Write(bytes, 0, bytes.Length);
						stream.Position = 0L;
						this.Document = new ConfigSource(stream);
					}
				}
				catch
				{
				}
				try
				{
					// Cleared first so the list holds only the pairs from this payload; a failure
					// partway keeps the pairs already added.
					this.Attributes.Clear();
					string text = writer.GetValue(Licensing2.AssemblyIntegrity.DecodeString(9056));
					string[] parts = text.Split('|');
					int pair = 0;
					// Parts alternate key, value, so "a|1|b|2" yields two pairs, and an odd
					// trailing part is dropped.
					while (pair < parts.Length / 2)
					{
						this.Attributes.Add(parts[pair * 2].Replace((string)LookupString(9012), (string)LookupString(9006)).Replace((string)LookupString(9028), Licensing2.AssemblyIntegrity.DecodeString(2460)), parts[pair * 2 + 1].Replace((string)LookupString(9012), Licensing2.AssemblyIntegrity.DecodeString(9006)).Replace((string)LookupString(9028), Licensing2.AssemblyIntegrity.DecodeString(2460)));
						pair++;
					}
				}
				catch
				{
				}
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			public void DecryptPayload(byte[] data)
			{
				MemoryStream input;
				input = new MemoryStream();
				input.Write(data, 0, data.Length);
				CipherWorker worker;
				worker = new CipherWorker();
				byte[] decrypted;
				// The decrypted bytes are copied into a fresh stream rewound to position 0, so the
				// ConfigSource reads from the start.
				decrypted = worker.Decrypt(input, true);
				MemoryStream stream;
				stream = new MemoryStream(decrypted.Length);
				stream.Position = 0L;
				stream.Write(decrypted, 0, decrypted.Length);
				stream.Position = 0L;
				ConfigSource source;
				source = new ConfigSource(stream);
				CipherWorker.ReleaseStream(stream);
				LoadSettings(source);
			}
		}
	}
}
