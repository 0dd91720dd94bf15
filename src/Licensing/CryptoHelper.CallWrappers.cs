/*
 * Wraps single framework calls (string and conversion helpers, streams, text encodings, symmetric
 * cipher setup, SHA-256, WMI instance and query access, message boxes) as static methods of
 * CryptoHelper, plus forwarders to its hardware-identifier getters and a decoder that turns a
 * digit string into text. Each wrapper casts its object arguments to the needed type and makes one
 * call, so a wrong argument type fails with InvalidCastException at the cast. The static
 * constructor runs two startup hooks first, then resets every paired cache string to empty and its
 * ready flag to false before any other member of the class runs.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using System.Management;
using System.Collections;
using System.Runtime.CompilerServices;

namespace Licensing
{
	internal sealed partial class CryptoHelper
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static string DecodePayload(string encoded)
		{
			// Each byte is encoded as exactly three decimal digits, so the length divided by 3 is
			// the byte count and up to two trailing characters are ignored. For example, "072101"
			// yields two bytes, 72 and 101.
			byte[] bytes = new byte[GetLength(encoded) / 3];
			for (int index = 0; index < GetLength(encoded) / 3; index++)
			{
				// A group that is not a number throws FormatException, and a group above 255, such
				// as "300", throws OverflowException.
				bytes[index] = StringToByte(GetSubstring(encoded, index * 3, 3));
			}
			MemoryStream stream = new MemoryStream();
			stream.Write(bytes, 0, bytes.Length);
			// The write leaves Position at the end; without the rewind the decryption step would
			// read nothing.
			SetStreamPosition(stream, 0L);
			CryptoHelper helper = new CryptoHelper();
			// ReadCompressed forwards to the instance method DecryptStream on the new helper, and
			// the returned object is cast back to a byte array.
			bytes = (byte[])ReadCompressed(helper, stream, true);
			string result = "";
			for (int position = 0; position < bytes.Length; position++)
			{
				// Each byte becomes the char with the same code point (0 to 255), so the result is
				// a one-char-per-byte mapping, not a UTF-8 decode. The object overload of Concat
				// appends the boxed char through its ToString.
				result = (string)ConcatTwo(result, (object)ByteToChar(bytes[position]));
			}
			return result;
		}

		/// <summary>
		/// Runs once, before the first use of CryptoHelper; an exception here leaves the type
		/// unusable and every later access throws TypeInitializationException.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		static CryptoHelper()
		{
			// The two startup hooks run before any cache field is reset, and in this order.
			RunStartup();
			Bootstrap.RuntimeInitializer.Initialize();
			// Cache fields come in pairs of a string and a ready flag, and each pair starts as
			// empty and false; baseBoardCache pairs with baseBoardLoaded and cachedInstanceId with
			// cachedTextNineReady.
			cachedLeafName = "";
			cachedTextOneReady = false;
			cachedAlternateLeafName = "";
			alternateLeafNameResolved = false;
			cachedTextThree = "";
			cachedTextThreeReady = false;
			cachedTextFour = "";
			cachedTextFourReady = false;
			cachedTextFive = "";
			cachedTextFiveReady = false;
			cachedTextSix = "";
			cachedTextSixReady = false;
			baseBoardCache = "";
			baseBoardLoaded = false;
			cachedTextEight = "";
			cachedTextEightReady = false;
			cachedInstanceId = "";
			cachedTextNineReady = false;
			cachedCompositeId = "";
			cachedTextTenReady = false;
			cachedJoinedId = "";
			cachedTextElevenReady = false;
			cachedFallbackId = "";
			cachedTextTwelveReady = false;
			cachedSearchId = "";
			cachedTextThirteenReady = false;
			cachedSerialId = "";
			cachedTextFourteenReady = false;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static int GetLength(object e)
		{
			// Throws NullReferenceException on null and InvalidCastException on a non-string.
			return ((string)e).Length;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object ToBoxedInt(int e)
		{
			return CryptoHost.Lookup.Box(e);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object ConcatStrings(object e, object o)
		{
			return string.Concat((string)e, (string)o);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static bool AlwaysTrue()
		{
			// Returns a constant; NoInlining keeps the call itself in place instead of letting the
			// JIT fold it away.
			return true;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static bool AlwaysFalse()
		{
			return false;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static long GetStreamLength(object e)
		{
			return ((Stream)e).Length;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static int ReadStream(object e, object o, int offset, int count)
		{
			// Returns the count actually read, which can be less than count and is 0 at the end of
			// the stream.
			return ((Stream)e).Read((byte[])o, offset, count);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static void WriteStream(object e, object o, int offset, int count)
		{
			((Stream)e).Write((byte[])o, offset, count);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static void CloseStream(object e)
		{
			((Stream)e).Close();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object GetUnicodeEncoding()
		{
			// UTF-16 little-endian, so each char becomes two bytes.
			return Encoding.Unicode;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object EncodeString(object e, object o)
		{
			return ((Encoding)e).GetBytes((string)o);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object EnsureDirectory(object e)
		{
			// Returns the DirectoryInfo and does not fail when the directory already exists.
			return Directory.CreateDirectory((string)e);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object DecodeBytes(object e, object o, int offset, int count)
		{
			return ((Encoding)e).GetString((byte[])o, offset, count);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static byte CharToByte(char e)
		{
			// Chars with a code above 255 throw OverflowException.
			return Convert.ToByte(e);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static char GetCharAt(object e, int o)
		{
			return ((string)e)[o];
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static void SetCipherMode(object e, CipherMode o)
		{
			((SymmetricAlgorithm)e).Mode = o;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object GetEncryptor(object e, object o, object iv)
		{
			// Key and IV lengths must suit the algorithm, or CreateEncryptor throws
			// CryptographicException.
			return ((SymmetricAlgorithm)e).CreateEncryptor((byte[])o, (byte[])iv);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static void FlushCryptoStream(object e)
		{
			((CryptoStream)e).FlushFinalBlock();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object ToByteArray(object e)
		{
			// Copies the whole buffer regardless of the current Position.
			return ((MemoryStream)e).ToArray();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static DialogResult ShowMessage(object e)
		{
			return MessageBox.Show((string)e);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object FetchValue()
		{
			return CryptoHost.Lookup.Fetch();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object ConcatFour(object e, object o, object third, object fourth)
		{
			return string.Concat((string)e, (string)o, (string)third, (string)fourth);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object GetDecryptor(object e, object o, object iv)
		{
			return ((SymmetricAlgorithm)e).CreateDecryptor((byte[])o, (byte[])iv);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object QueryInstances(object e)
		{
			// WMI access follows this path: GetInstances, GetInstanceEnumerator, MoveNextEntry and
			// GetCurrentEntry per instance, then GetProperties, GetPropertyData and
			// GetPropertyValue, with DisposeObject for cleanup.
			return ((ManagementClass)e).GetInstances();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object GetInstanceEnumerator(object e)
		{
			return ((ManagementObjectCollection)e).GetEnumerator();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object GetProperties(object e)
		{
			return ((ManagementBaseObject)e).Properties;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object GetPropertyData(object e, object o)
		{
			return ((PropertyDataCollection)e)[(string)o];
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object GetPropertyValue(object e)
		{
			// A WMI property that has no value yields null here.
			return ((PropertyData)e).Value;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static void InvokeMethod3(object e, object o, object second, object third)
		{
			((ConfigNode)e).SetValue((string)o, (string)second, (string)third);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static void RegisterItem(object e, object o)
		{
			((ConfigDocument)e).AddNode((ConfigNode)o);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static bool MoveNextEntry(object e)
		{
			return ((ManagementObjectCollection.ManagementObjectEnumerator)e).MoveNext();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static void DisposeObject(object e)
		{
			((IDisposable)e).Dispose();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object ReadItem(object e)
		{
			// Forwards to CipherStream.Properties.
			return ((CipherStream)e).Properties();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object GetCurrentEntry(object e)
		{
			return ((ManagementObjectCollection.ManagementObjectEnumerator)e).Current;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object CreateSha256()
		{
			// Returns a new SHA-256 instance that the caller must dispose.
			return SHA256.Create();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object ComputeDigest(object e, object o)
		{
			// For SHA-256 the digest is always 32 bytes.
			return ((HashAlgorithm)e).ComputeHash((byte[])o);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static void ReverseArray(object e)
		{
			// Reverses in place; nothing is returned.
			Array.Reverse((Array)e);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object ToBase64Text(object e)
		{
			// 32 bytes encode to 44 characters ending in one '='.
			return Convert.ToBase64String((byte[])e);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object ExtractResult(object e)
		{
			return LicenseData.SerializeNode((CipherStream)e);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object ReadFirstPart()
		{
			// The Read*Part forwarders are not named after their targets; for example
			// ReadFirstPart calls GetProcessorId and ReadThirdPart calls GetBaseBoardSerial, so
			// follow the call rather than the name.
			return GetProcessorId();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object ReadSecondPart()
		{
			return GetCompositeId();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object ReadThirdPart()
		{
			return GetBaseBoardSerial();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object ReadFourthPart()
		{
			return GetSystemUuid();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object ReadFifthPart()
		{
			return GetMacAddress();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object ReadSixthPart()
		{
			return GetFirstInstanceId();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object ReadSeventhPart()
		{
			return GetJoinedId();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object ReadEighthPart()
		{
			return ReadWmiLeafName();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object DecodeUnits(object e)
		{
			return CryptoHost.Lookup.Decode((byte[])e);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object ConcatThree(object e, object o, object third)
		{
			return string.Concat((string)e, (string)o, (string)third);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object ReadNinthPart()
		{
			return ReadWmiLeafNameAlt();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static void SetMachineKeyStore(bool e)
		{
			// This static setting is process-wide and affects later RSACryptoServiceProvider
			// instances built without explicit CspParameters.
			RSACryptoServiceProvider.UseMachineKeyStore = e;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object ReadTenthPart()
		{
			return GetSerialNumber();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static bool IsEqual(object e, object o)
		{
			// Ordinal comparison in which two nulls are equal.
			return (string)e == (string)o;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static int IndexOfText(object e, object o)
		{
			// Culture-sensitive search that returns -1 when the text is absent and 0 for an empty
			// search string.
			return ((string)e).IndexOf((string)o);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object ToUpperText(object e)
		{
			// Uses the current culture's casing rules.
			return ((string)e).ToUpper();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object SplitText(object e, object o)
		{
			return ((string)e).Split((char[])o);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object RunSearch(object e)
		{
			// RunSearch and RunQuery make the same call.
			return ((ManagementObjectSearcher)e).Get();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object GetPropertyByName(object e, object o)
		{
			// Uses the ManagementBaseObject indexer directly, with no PropertyData step.
			return ((ManagementBaseObject)e)[(string)o];
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static bool IsNotEqual(object e, object o)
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
			return Convert.ToChar(e);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static int AddToList(object e, object o)
		{
			// Returns the index at which the item was stored.
			return ((ArrayList)e).Add(o);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object GetListEnumerator(object e)
		{
			return ((ArrayList)e).GetEnumerator();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object ReplaceText(object e, object o, object replacement)
		{
			// An empty search string throws ArgumentException.
			return ((string)e).Replace((string)o, (string)replacement);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static bool MoveNextItem(object e)
		{
			return ((IEnumerator)e).MoveNext();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object ReadInnerPart()
		{
			// Forwards to DiskControl.ReadSerialNumber.
			return DiskControl.ReadSerialNumber();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object RunQuery(object e)
		{
			return ((ManagementObjectSearcher)e).Get();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object GetCurrentItem(object e)
		{
			return ((IEnumerator)e).Current;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object ReadTailPart()
		{
			return GetFallbackId();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object ReadHeadPart()
		{
			return GetSerialId();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object ConcatArray(object e)
		{
			// Null elements of the array are treated as empty strings.
			return string.Concat((string[])e);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object ReadRootPart()
		{
			return GetFirstNonNullProperty();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object ReadLeafPart()
		{
			return FindInstancePropertyValue();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object GetSubstring(object e, int o, int length)
		{
			// A start or length outside the string throws ArgumentOutOfRangeException.
			return ((string)e).Substring(o, length);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static byte StringToByte(object e)
		{
			// Parses with the current culture; a null string yields 0 and "256" throws
			// OverflowException.
			return Convert.ToByte((string)e);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static byte IntToByte(int e)
		{
			return Convert.ToByte(e);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static void SetStreamPosition(object e, long o)
		{
			((System.IO.Stream)e).Position = o;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object ReadCompressed(object e, object o, bool flag)
		{
			// ReadCompressed calls the instance method DecryptStream, and WriteCompressed calls
			// EncryptBytes; both require a MemoryStream argument.
			return ((CryptoHelper)e).DecryptStream((MemoryStream)o, flag);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static int StringToInt(object e)
		{
			return Convert.ToInt32((string)e);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object WriteCompressed(object e, object o, bool flag)
		{
			return ((CryptoHelper)e).EncryptBytes((MemoryStream)o, flag);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object DecryptBytes(object e)
		{
			// Despite its name, this wrapper returns ToHexString of the bytes.
			return ToHexString((byte[])e);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object DecryptStream(object e, object o, object key, bool flag)
		{
			// This static DecryptStream calls the instance method EncryptStream, and the static
			// EncryptStream calls ProcessCipherStream; the key must be a byte array.
			return ((CryptoHelper)e).EncryptStream((MemoryStream)o, (byte[])key, flag);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object GetNamedPart(object e)
		{
			// Forwards to HashToBase64.
			return HashToBase64((string)e);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object FromBase64Text(object e)
		{
			return Convert.FromBase64String((string)e);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object EncryptStream(object e, object o, object key, bool flag)
		{
			return ((CryptoHelper)e).ProcessCipherStream((MemoryStream)o, (byte[])key, flag);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static char ByteToChar(byte e)
		{
			return Convert.ToChar(e);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object ConcatTwo(object e, object o)
		{
			// The object overload turns null into empty and any other value into its ToString.
			return string.Concat(e, o);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static void RunStartup()
		{
			// Forwards to ConfigLoader.Bootstrap.Initialize; it is the first step of the static
			// constructor.
			ConfigLoader.Bootstrap.Initialize();
		}

		internal partial class CallShims
		{
			/// <summary>
			/// CallShims holds static state shared across the process, with no synchronization
			/// shown here.
			/// </summary>
			internal static string ComputerIdentifier;

			internal static bool IsReady;

			internal static bool HasRunOnce;

			internal static bool IsDisabled;

			internal static bool IsPolling;

			private static string ReportText;

			private static string OutputBuffer;

			private static ArrayList SeenDevices;

			private static ArrayList CollectedValues;

			private static bool IsElevated;

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static string GetResourceText()
			{
				// Casts the result that ResolveString returns for the fixed id; a non-string
				// result throws InvalidCastException.
				return (string)ResolveString(1656);
			}
		}
	}
}
