/*
 * Holds the static helpers of CipherWorker, most of which cast their object arguments to a
 * concrete type and make one call into the framework (streams, text encoding, symmetric ciphers,
 * SHA-256, WMI queries, string operations) or into another CipherWorker member. Because the
 * arguments are cast, passing the wrong type throws InvalidCastException inside the helper rather
 * than at the call site. The static constructor registers the resource handler, then calls
 * RunLauncher, then resets the paired text and flag fields. DecodeNumericString is the one helper
 * with logic of its own: it turns digit groups into bytes, passes them through DecryptMemoryStream
 * and maps the result to characters.
 */
using System;
using System.Collections;
using System.IO;
using System.Management;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;
using Bootstrap;
using Bootstrap.Resources;
using Licensing2;

namespace Configuration
{
	internal sealed partial class CipherWorker
	{
		/// <summary>
		/// Reads the input as three-digit decimal groups, so "072101" gives the bytes 72 and 101.
		/// Integer division drops up to two trailing characters. A group that is not digits throws
		/// FormatException, and a group above 255 throws OverflowException.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static string DecodeNumericString(string e)
		{
			byte[] data = new byte[e.Length / 3];
			for (int i = 0; i < e.Length / 3; i++)
			{
				data[i] = Convert.ToByte(e.Substring(i * 3, 3));
			}
			// Write leaves the stream position at the end, so the position is rewound to zero; any
			// read then starts at the first byte instead of finding nothing.
			MemoryStream buffer = new MemoryStream();
			buffer.Write(data, 0, data.Length);
			buffer.Position = 0L;
			// A new instance is created only to reach the instance method through
			// CallDecryptMemoryStream, passing true as its flag. If the result is not a byte
			// array, the cast throws.
			CipherWorker worker = new CipherWorker();
			data = (byte[])CallDecryptMemoryStream(worker, buffer, true);
			string result = "";
			// Each byte becomes the char with the same code, 0 to 255, so the string length equals
			// the byte count.
			for (int i = 0; i < data.Length; i++)
			{
				result += Convert.ToChar(data[i]);
			}
			return result;
		}

		/// <summary>
		/// Runs once, before the first use of any static member or instance. The handler is
		/// registered before RunLauncher, and both run before any field below is reset. Every text
		/// field starts empty and its paired flag starts false, including saek6apsdO and
		/// SDakFUALO9.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		static CipherWorker()
		{
			RegisterResourceHandler();
			RunLauncher();
			CachedText1 = "";
			CachedFlag1 = false;
			CachedText2 = "";
			CachedFlag2 = false;
			CachedText3 = "";
			CachedFlag3 = false;
			CachedText4 = "";
			CachedFlag4 = false;
			CachedText5 = "";
			CachedFlag5 = false;
			CachedText6 = "";
			CachedFlag6 = false;
			CachedText7 = "";
			CachedFlag7 = false;
			CachedText8 = "";
			CachedFlag8 = false;
			CachedText9 = "";
			CachedFlag9 = false;
			saek6apsdO = "";
			SDakFUALO9 = false;
			CachedText11 = "";
			CachedFlag11 = false;
			CachedText12 = "";
			CachedFlag12 = false;
			CachedText13 = "";
			CachedFlag13 = false;
			CachedText14 = "";
			CachedFlag14 = false;
		}

		/// <summary>
		/// Forwards the integer unchanged to AssemblyIntegrity.DecodeString and returns whatever
		/// that call yields.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object ResolveString(int e)
		{
			return AssemblyIntegrity.DecodeString(e);
		}

		/// <summary>
		/// string.Concat treats a null argument as empty, so only a non-string argument fails, at
		/// the cast.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object ConcatTwo(object e, object o)
		{
			return string.Concat((string)e, (string)o);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static void RunLauncher()
		{
			Launcher.DoNothing();
		}

		/// <summary>
		/// Stream.Length throws NotSupportedException for a stream that cannot seek.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static long GetStreamLength(object e)
		{
			return ((Stream)e).Length;
		}

		/// <summary>
		/// Returns how many bytes were actually read. This can be fewer than count, and it is zero
		/// once the stream is at its end.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static int ReadStream(object e, object o, int offset, int count)
		{
			return ((Stream)e).Read((byte[])o, offset, count);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static void CloseStream(object e)
		{
			((Stream)e).Close();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object GetUnicodeEncoding()
		{
			// Encoding.Unicode is UTF-16 little-endian, so EncodeText produces two bytes per char;
			// "AB" gives four bytes.
			return Encoding.Unicode;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object EncodeText(object e, object o)
		{
			return ((Encoding)e).GetBytes((string)o);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static void WriteStream(object e, object o, int offset, int count)
		{
			((Stream)e).Write((byte[])o, offset, count);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object GetDirectory(object e)
		{
			// Path.GetDirectoryName returns null for a root path or a null argument, so callers
			// must expect null.
			return Path.GetDirectoryName((string)e);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static char CharAt(object e, int o)
		{
			// An index outside 0 to Length-1 throws IndexOutOfRangeException.
			return ((string)e)[o];
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static int GetTextLength(object e)
		{
			return ((string)e).Length;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static byte CharToByte(char e)
		{
			// Convert.ToByte(char) throws OverflowException for any char above 255.
			return Convert.ToByte(e);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static void SetCipherMode(object e, CipherMode o)
		{
			((SymmetricAlgorithm)e).Mode = o;
		}

		/// <summary>
		/// The key and IV lengths must be valid for the algorithm, or CreateEncryptor throws
		/// CryptographicException. CreateDecryptor below follows the same rule.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object CreateEncryptor(object e, object key, object iv)
		{
			return ((SymmetricAlgorithm)e).CreateEncryptor((byte[])key, (byte[])iv);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object StreamToArray(object e)
		{
			// ToArray copies the whole buffer whatever the current Position is.
			return ((MemoryStream)e).ToArray();
		}

		/// <summary>
		/// Writes the last, padded block. It must be called after the final write, and a second
		/// call on the same CryptoStream throws NotSupportedException.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static void FlushFinalBlock(object e)
		{
			((CryptoStream)e).FlushFinalBlock();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object ConcatFour(object e, object o, object third, object fourth)
		{
			return string.Concat((string)e, (string)o, (string)third, (string)fourth);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object CreateAes()
		{
			return AssemblyIntegrity.CreateAesProvider();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static DialogResult ShowMessage(object e)
		{
			return MessageBox.Show((string)e);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object CreateDecryptor(object e, object key, object iv)
		{
			return ((SymmetricAlgorithm)e).CreateDecryptor((byte[])key, (byte[])iv);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object GetClassInstances(object e)
		{
			return ((ManagementClass)e).GetInstances();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object GetProperties(object e)
		{
			return ((ManagementBaseObject)e).Properties;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object GetProperty(object e, object o)
		{
			return ((PropertyDataCollection)e)[(string)o];
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object GetPropertyValue(object e)
		{
			// The value of a WMI property may be null when the instance does not set it.
			return ((PropertyData)e).Value;
		}

		/// <summary>
		/// Passes the three strings on to SIaUlIPh36 of ConfigWriter in the same order.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static void WriteConfigEntry(object e, object o, object second, object third)
		{
			((CipherWorker.ConfigWriter)e).SIaUlIPh36((string)o, (string)second, (string)third);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object ReadConfigSource(object e)
		{
			return ((CipherWorker.ConfigSource)e).FZVBOdAhQa();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static void DisposeObject(object e)
		{
			((IDisposable)e).Dispose();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object GetObjectEnumerator(object e)
		{
			// The returned enumerator must have MoveNextObject called and return true before
			// GetCurrentObject is read.
			return ((ManagementObjectCollection)e).GetEnumerator();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object GetCurrentObject(object e)
		{
			return ((ManagementObjectCollection.ManagementObjectEnumerator)e).Current;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static void SendReport(object e, object o)
		{
			((CipherWorker.IReportSink)e).pn5UZmE36o((CipherWorker.ConfigWriter)o);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static bool MoveNextObject(object e)
		{
			return ((ManagementObjectCollection.ManagementObjectEnumerator)e).MoveNext();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object CreateSha256()
		{
			// SHA-256 yields 32 bytes, which ToBase64 turns into a 44-character string (11 groups
			// of 4).
			return SHA256.Create();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object ComputeHash(object e, object o)
		{
			return ((HashAlgorithm)e).ComputeHash((byte[])o);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object ToBase64(object e)
		{
			return Convert.ToBase64String((byte[])e);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object CallCollectInventory()
		{
			// This and the other Call-prefixed helpers with no parameters return another member's
			// result unchanged, typed as object.
			return CollectInventory();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object ExportDocument(object e)
		{
			return CipherWorker.ExportSession.ExportDocumentBytes((CipherWorker.ConfigSource)e);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object CallGetProcessorId()
		{
			return GetProcessorId();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object CallGetMacAddress()
		{
			return GetMacAddress();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object CallReadSystemValue()
		{
			return ReadSystemValue();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object CallGetBaseboardSerial()
		{
			return GetBaseboardSerial();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object CallGetHostId()
		{
			return GetHostId();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object CallGetCombinedIdentifier()
		{
			return GetCombinedIdentifier();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object CallGetMacAddress2()
		{
			return GetMacAddress2();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object CallReadDiskDeviceId()
		{
			return ReadDiskDeviceId();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static void SetUseMachineKeyStore(bool e)
		{
			// A process-wide static setting. It affects RSACryptoServiceProvider instances created
			// afterwards without explicit key-store flags.
			RSACryptoServiceProvider.UseMachineKeyStore = e;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object HashWithIntegrity(object e)
		{
			return AssemblyIntegrity.HashBytes((byte[])e);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object ConcatThree(object e, object o, object third)
		{
			return string.Concat((string)e, (string)o, (string)third);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object CallReadAdapterDeviceId()
		{
			return ReadAdapterDeviceId();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object CallGetBiosSerial()
		{
			return GetBiosSerial();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object CallGetDiskSerial()
		{
			return GetDiskSerial();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static bool TextEquals(object e, object o)
		{
			// Uses ordinal string equality. Two nulls compare equal, and a null never equals a
			// non-null string.
			return (string)e == (string)o;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object SplitText(object e, object o)
		{
			// Splits on any of the given chars. Adjacent separators produce empty entries, because
			// no removal option is passed.
			return ((string)e).Split((char[])o);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static int IndexOfText(object e, object o)
		{
			// String.IndexOf(string) compares by the current culture. It returns -1 when the text
			// is not found and 0 when o is empty.
			return ((string)e).IndexOf((string)o);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object GetSearchResults(object e)
		{
			// Runs the same query call as RunSearch below, so either helper yields a new result
			// collection.
			return ((ManagementObjectSearcher)e).Get();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object GetObjectProperty(object e, object o)
		{
			return ((ManagementBaseObject)e)[(string)o];
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static bool TextDiffers(object e, object o)
		{
			return (string)e != (string)o;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object TrimText(object e)
		{
			return ((string)e).Trim();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static char IntToChar(int e)
		{
			// Accepts only 0 to 65535; any other value throws OverflowException.
			return Convert.ToChar(e);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static int AddToList(object e, object o)
		{
			// Returns the index the item was stored at, which is the list count before the add.
			return ((ArrayList)e).Add(o);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object GetCurrentItem(object e)
		{
			return ((IEnumerator)e).Current;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object ReplaceText(object e, object o, object replacement)
		{
			// Throws ArgumentException when o is empty and ArgumentNullException when it is null.
			// A null replacement removes each match.
			return ((string)e).Replace((string)o, (string)replacement);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static bool MoveNextItem(object e)
		{
			return ((IEnumerator)e).MoveNext();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object RunSearch(object e)
		{
			return ((ManagementObjectSearcher)e).Get();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object GetListEnumerator(object e)
		{
			return ((ArrayList)e).GetEnumerator();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object CallCryptoHelper()
		{
			return CipherWorker.CryptoHelpers.usxp8KmR0a();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object ToUpperText(object e)
		{
			// ToUpper follows the current culture, so results can differ between machines with
			// different culture settings.
			return ((string)e).ToUpper();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object CallReadAlternateId()
		{
			return ReadAlternateId();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object CallReadSecondaryId()
		{
			return ReadSecondaryId();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object CallReadValue()
		{
			return vuFMD5Fufr();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object ConcatAll(object e)
		{
			// Null elements of the array are treated as empty strings.
			return string.Concat((string[])e);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object CallReadFirstNonEmptyProperty()
		{
			return ReadFirstNonEmptyProperty();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object CallReadFirstPropertyDataValue()
		{
			return ReadFirstPropertyDataValue();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object Slice(object e, int start, int length)
		{
			// Throws ArgumentOutOfRangeException when start plus length runs past the end of the
			// string.
			return ((string)e).Substring(start, length);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static byte ParseByte(object e)
		{
			// A null string gives 0, "256" throws OverflowException, and text that is not digits
			// throws FormatException.
			return Convert.ToByte((string)e);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object CallDecompressToText(object e)
		{
			return DecompressToText((byte[])e);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static void SetStreamPosition(object e, long o)
		{
			((Stream)e).Position = o;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static int ParseInt(object e)
		{
			// As with ParseByte, null gives 0 rather than throwing.
			return Convert.ToInt32((string)e);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object CallStreamTransform(object e, object o, bool flag)
		{
			// This and the three other instance wrappers below cast their first argument to
			// CipherWorker and the stream argument to MemoryStream. The bool is passed through
			// unchanged.
			return ((CipherWorker)e).T4mM3Gryc5((MemoryStream)o, flag);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object CallBytesToText(object e)
		{
			return BytesToText((byte[])e);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object CallEncryptStream(object e, object o, object key, bool flag)
		{
			return ((CipherWorker)e).EncryptStream((MemoryStream)o, (byte[])key, flag);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object CallComputeSha256String(object e)
		{
			return ComputeSha256String((string)e);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object FromBase64(object e)
		{
			return Convert.FromBase64String((string)e);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object CallKeyedStreamTransform(object e, object o, object key, bool flag)
		{
			return ((CipherWorker)e).JFrMUxETTR((MemoryStream)o, (byte[])key, flag);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object ConcatObjects(object e, object o)
		{
			// The object overload calls ToString on each argument and treats null as empty.
			return string.Concat(e, o);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object CallDecryptMemoryStream(object e, object o, bool flag)
		{
			return ((CipherWorker)e).DecryptMemoryStream((MemoryStream)o, flag);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static char ByteToChar(byte e)
		{
			// Maps a byte to the char with the same code, which is the mapping DecodeNumericString
			// relies on.
			return Convert.ToChar(e);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static void RegisterResourceHandler()
		{
			// Runs first in the static constructor, so the handler is in place before RunLauncher
			// runs.
			ResourceLoader.EnsureHandlerRegistered();
		}
	}
}
