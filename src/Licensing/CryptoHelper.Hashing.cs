/*
 * Builds SHA-256 digests of text, writes gathered system data to a file, and assembles
 * hardware-derived strings for licensing. The hash methods all UTF-16-encode their input through
 * GetUnicodeEncoding or Encoding.Unicode and fall back to a second SHA-256 factory when the
 * crypto-service-provider constructor throws. The Compose methods each join up to four
 * machine-specific parts chosen by boolean flags, always in a fixed order. BuildKeyMaterial chains
 * four flag-driven stages; each stage can read the string built so far, so stage order changes the
 * result.
 */
using System.IO;
using System.Management;
using System.Runtime.CompilerServices;
using System.Text;
using System.Security.Cryptography;

using System.ServiceModel;
using System.Security.Cryptography.X509Certificates;
using System.Net.Security;

namespace Licensing
{
	internal sealed partial class CryptoHelper
	{
		#region Hash

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static byte[] HashStringBytes(string text)
		{
			byte[] data = (byte[])EncodeString(GetUnicodeEncoding(), text);

			HashAlgorithm hash = null;
			try
			{
				// If this constructor throws, SHA256.Create supplies the algorithm instead, so
				// callers still get a 32-byte SHA-256 digest.
				hash = new SHA256CryptoServiceProvider();
			}
			catch
			{
				hash = SHA256.Create();
			}

			return hash.ComputeHash(data);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static byte[] ComputeHashBytes(string text)
		{
			byte[] data = (byte[])EncodeString(GetUnicodeEncoding(), text);
			// The byte order is changed before hashing, so for most input this digest differs from
			// HashStringBytes on the same text.
			ReverseArray(data);

			HashAlgorithm hash = null;
			try
			{
				hash = new SHA256CryptoServiceProvider();
			}
			catch 
			{
				hash = (HashAlgorithm)CreateSha256();
			}

			return (byte[])ComputeDigest(hash, data);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static string HashToBase64(string text)
		{
			byte[] data = ((Encoding)GetUnicodeEncoding()).GetBytes(text);

			HashAlgorithm hash;
			try
			{
				hash = new SHA256CryptoServiceProvider();
			}
			catch
			{
				hash = (HashAlgorithm)CreateSha256();
			}

			byte[] result = (byte[])ComputeDigest(hash, data);

			// Unlike the two methods above, the digest is returned as text through ToBase64Text
			// rather than as raw bytes.
			return (string)ToBase64Text(result);
		}

		#endregion

		#region File

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static void SaveEncryptedFile(string path)
		{
			CipherStream pd = CollectSystemInfo();
			byte[] data = (byte[])ExtractResult(pd);
			// FileMode.Create truncates any existing file at path, so each call replaces the
			// file's contents.
			FileStream fs = new FileStream(path, FileMode.Create, FileAccess.ReadWrite);
			fs.Write(data, 0, data.Length);
			CloseStream(fs);
		}

		#endregion


		#region BuildProp

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static string ComposeFlaggedText(bool formatText, bool isUsed, bool useMAC, bool useSerialNumber)
		{
			// Each flag appends one part, always in the order formatText, isUsed, useMAC,
			// useSerialNumber. The string looked up under 990 is inserted only when build is
			// already non-empty, so it never leads. For example, isUsed and useSerialNumber alone
			// give the GetMacAddress result, the 990 string, then ReadThirdPart. All flags false
			// returns an empty string.
			string build = "";
			if (true == formatText)
			{
				build = (string)ReadFirstPart();
			}
			if (true == isUsed)
			{
				if (0 < GetLength(build))
				{
					build = (string)ConcatStrings(build, CryptoHost.Lookup.GetString(990));
				}
				// Under isUsed this appends the GetMacAddress result; the useMAC flag appends
				// ReadSecondPart instead.
				build = (string)ConcatStrings(build, GetMacAddress());
			}
			if (true == useMAC)
			{
				if (0 < GetLength(build))
				{
					build = (string)ConcatStrings(build, ToBoxedInt(990));
				}
				build = (string)ConcatStrings(build, ReadSecondPart());
			}
			if (true == useSerialNumber)
			{
				if (0 < GetLength(build))
				{
					build = (string)ConcatStrings(build, CryptoHost.Lookup.GetString(990));
				}
				build = (string)ConcatStrings(build, ReadThirdPart());
			}

			return build;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static string ComposeConditionalText(bool formatText, bool isUsed, bool useMAC, bool useSerialNumber)
		{
			// Same joining rule as ComposeFlaggedText, but with different sources: ReadFourthPart,
			// ReadFifthPart, ReadSecondPart, then GetBaseBoardSerial.
			string build = "";
			if (true == formatText)
			{
				build = (string)ReadFourthPart();
			}
			if (true == isUsed)
			{
				if (0 < GetLength(build))
				{
					build += CryptoHost.Lookup.GetString(990);
				}
				build += (string)ReadFifthPart();
			}
			if (true == useMAC)
			{
				if (0 < build.Length)
				{
					build = (string)ConcatStrings(build, ToBoxedInt(990));
				}
				build = (string)ConcatStrings(build, ReadSecondPart());
			}
			if (true == useSerialNumber)
			{
				if (0 < GetLength(build))
				{
					build = (string)ConcatStrings(build, ToBoxedInt(990));
				}
				build += GetBaseBoardSerial();
			}
			return build;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static string ComposeOptionalText(bool formatText, bool isUsed, bool useMAC, bool useSerialNumber)
		{
			// Same joining rule, drawing from ReadFirstPart, ReadSixthPart, ReadSeventhPart and
			// ReadFourthPart in that order.
			string build = "";

			if (true == formatText)
			{
				build = (string)ReadFirstPart();
			}
			if (true == isUsed)
			{
				if (0 < GetLength(build))
				{
					build = (string)ConcatStrings(build, CryptoHost.Lookup.GetString(990));
				}
				build += (string)ReadSixthPart();
			}
			if (true == useMAC)
			{
				if (0 < GetLength(build))
				{
					build += (string)ToBoxedInt(990);
				}
				build = (string)ConcatStrings(build, ReadSeventhPart());
			}
			if (true == useSerialNumber)
			{
				if (0 < GetLength(build))
				{
					build = (string)ConcatStrings(build, ToBoxedInt(990));
				}
				build = (string)ConcatStrings(build, ReadFourthPart());
			}
			return build;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static string ComposeMarkedText(bool formatText, bool isUsed, bool useMAC, bool useSerialNumber)
		{
			// Same joining rule, but starting from GetProcessorId and ending with ReadEighthPart.
			string build = "";

			if (true == formatText)
			{
				build = GetProcessorId();
			}
			if (true == isUsed)
			{
				if (0 < GetLength(build))
				{
					build = (string)ConcatStrings(build, ToBoxedInt(990));
				}
				build = (string)ConcatStrings(build, ReadSixthPart());
			}
			if (true == useMAC)
			{
				if (0 < GetLength(build))
				{
					build += (string)ToBoxedInt(990);
				}
				build += (string)ReadSeventhPart();
			}
			if (true == useSerialNumber)
			{
				if (0 < GetLength(build))
				{
					build = (string)ConcatStrings(build, ToBoxedInt(990));
				}
				build = (string)ConcatStrings(build, ReadEighthPart());
			}
			return build;
		}

		#endregion


		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static string BuildKeyMaterial(bool isDefault, bool hex, bool symb, bool isSolo)
		{
			// Each of the four stages appends two bytes, each formatted with the string looked up
			// under 996, followed by the 990 string. A final step appends two more bytes without a
			// trailing 990 string.
			string info = "";

			#region Warning

			#region Read

			// This static setting is process-wide, so RSA providers created after this call use
			// the machine key store instead of the user store.
			RSACryptoServiceProvider.UseMachineKeyStore = true;

			#endregion

			#region Cal

			if (true == isDefault)
			{
				byte[] bytes = (byte[])DecodeUnits(EncodeString(GetUnicodeEncoding(), ReadFirstPart()));

				// Indexing bytes 3 and 11 needs DecodeUnits to return at least 12 bytes, or an
				// IndexOutOfRangeException is thrown.
				info = (string)ConcatStrings(info, bytes[3].ToString((string)ToBoxedInt(996)));
				info = (string)ConcatThree(info, bytes[11].ToString(CryptoHost.Lookup.GetString(996)), CryptoHost.Lookup.GetString(990));
			}
			else
			{
				info = (string)ToBoxedInt(1004);
			}

			if (true == hex)
			{
				byte[] bytes2 = (byte[])DecodeUnits(Encoding.Unicode.GetBytes((string)ReadSixthPart()));

				info = (string)ConcatStrings(info, bytes2[3].ToString((string)ToBoxedInt(996)));
				info = (string)ConcatThree(info, bytes2[11].ToString((string)ToBoxedInt(996)), ToBoxedInt(990));
			}
			else
			{
				// When hex is false, bytes come from the string built so far, so this stage
				// depends on the isDefault stage. Indexing bytes 15 and 7 needs at least 16 bytes.
				byte[] bytes2 = (byte[])DecodeUnits(EncodeString(Encoding.Unicode, info));

				info = (string)ConcatStrings(info, bytes2[15].ToString((string)ToBoxedInt(996)));
				info = (string)ConcatThree(info, bytes2[7].ToString((string)ToBoxedInt(996)), ToBoxedInt(990));
			}

			if (true == symb)
			{
				byte[] bytes2 = (byte[])DecodeUnits(EncodeString(GetUnicodeEncoding(), GetJoinedId()));

				info = (string)ConcatStrings(info, bytes2[3].ToString((string)ToBoxedInt(996)));
				info = (string)ConcatThree(info, bytes2[11].ToString((string)ToBoxedInt(996)), ToBoxedInt(990));
			}
			else
			{
				// Like the hex fallback, this reads from the accumulated info, here at bytes 2 and
				// 14.
				byte[] bytes2 = (byte[])DecodeUnits(Encoding.Unicode.GetBytes(info));

				info += bytes2[2].ToString((string)ToBoxedInt(996));
				info = string.Concat(info, bytes2[14].ToString((string)ToBoxedInt(996)), (string)ToBoxedInt(990));
			}

			if (true == isSolo)
			{
				byte[] bytes2 = (byte[])DecodeUnits(EncodeString(Encoding.Unicode, ReadNinthPart()));

				info += bytes2[3].ToString((string)ToBoxedInt(996));
				info = string.Concat(info, bytes2[11].ToString(CryptoHost.Lookup.GetString(996)), CryptoHost.Lookup.GetString(990));
			}
			else
			{
				// Fallback reads bytes 1 and 9 of the accumulated info.
				byte[] bytes2 = (byte[])DecodeUnits(EncodeString(GetUnicodeEncoding(), info));

				info += bytes2[1].ToString((string)ToBoxedInt(996));
				info = string.Concat(info, bytes2[9].ToString((string)ToBoxedInt(996)), (string)ToBoxedInt(990));
			}

			// This last step always runs and draws on the whole string built by all four stages,
			// so changing any earlier stage also changes these two appended bytes.
			byte[] bytes3 = (byte[])DecodeUnits(EncodeString(Encoding.Unicode, info));
			info = (string)ConcatStrings(info, bytes3[1].ToString(CryptoHost.Lookup.GetString(996)));
			info = (string)ConcatStrings(info, bytes3[9].ToString(CryptoHost.Lookup.GetString(996)));

			#endregion

			#endregion

			return info;
		}
	}
}
