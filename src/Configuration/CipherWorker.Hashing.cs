/*
 * Computes SHA-256 digests of UTF-8 text, either as raw bytes, over reversed bytes, or as hex,
 * writes configuration bytes to a file, and builds composite strings from the GetHardwarePart and
 * related getters. The four BuildFlaggedString methods join whichever getter results their flags
 * select with the separator from DecodeString(990). BuildHashDerivedString first calls
 * InitializeHardwareQuery(true). For each flag it then hashes either the selected value or the
 * text built so far, appends two digest bytes, and ends with two bytes from a digest of the whole
 * text.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Text;

namespace Configuration
{
	internal sealed partial class CipherWorker
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static byte[] ComputeSha256Bytes(string str)
		{
			byte[] bytes = Encoding.UTF8.GetBytes(str);
			// If constructing the provider throws, SHA256.Create() is used instead, and the using
			// block disposes whichever instance was made.
			HashAlgorithm hashAlgorithm = null;
			try
			{
				hashAlgorithm = new SHA256CryptoServiceProvider();
			}
			catch
			{
				hashAlgorithm = SHA256.Create();
			}
			using (hashAlgorithm)
			{
				return hashAlgorithm.ComputeHash(bytes);
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static byte[] ComputeReversedSha256Bytes(string str)
		{
			byte[] array = Encoding.UTF8.GetBytes(str);
			// The bytes are reversed, not the characters, so a two-byte UTF-8 character such as
			// "é" ends up with its bytes swapped; this is not the hash of the reversed string.
			Array.Reverse(array);
			HashAlgorithm hashAlgorithm = null;
			try
			{
				hashAlgorithm = new SHA256CryptoServiceProvider();
			}
			catch
			{
				hashAlgorithm = SHA256.Create();
			}
			using (hashAlgorithm)
			{
				return hashAlgorithm.ComputeHash(array);
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static string ComputeSha256String(string str)
		{
			byte[] bytes = Encoding.UTF8.GetBytes(str);
			HashAlgorithm hashAlgorithm = null;
			try
			{
				hashAlgorithm = new SHA256CryptoServiceProvider();
			}
			catch
			{
				hashAlgorithm = SHA256.Create();
			}
			using (hashAlgorithm)
			{
				byte[] hash = hashAlgorithm.ComputeHash(bytes);
				// BitConverter.ToString gives uppercase pairs such as "AB-01"; removing the dashes
				// leaves 64 uppercase hex characters for a 32-byte digest.
				return BitConverter.ToString(hash).Replace("-", string.Empty);
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static void SaveStateToFile(string path)
		{
			// FileMode.Create truncates any existing file at path, so the file ends up holding
			// only these bytes.
			ConfigSource configSource = CreateConfigSource();
			byte[] bytes = GetConfigBytes(configSource);

			using (FileStream fileStream = new FileStream(path, FileMode.Create, FileAccess.ReadWrite))
			{
				fileStream.Write(bytes, 0, bytes.Length);
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static string BuildFlaggedStringA(bool includeFirst, bool includeSecond, bool includeThird, bool includeFourth)
		{
			// A separator is added only when text is already non-empty, so flags (false, true,
			// true, false) give part2, separator, part3 with no leading separator; a getter
			// returning an empty string also suppresses the next separator.
			string text = "";

			if (includeFirst)
			{
				text = GetHardwarePart1();
			}

			if (includeSecond)
			{
				if (text.Length > 0)
				{
					text += Licensing2.AssemblyIntegrity.DecodeString(990);
				}
				text += GetHardwarePart2();
			}

			if (includeThird)
			{
				if (text.Length > 0)
				{
					text += Licensing2.AssemblyIntegrity.DecodeString(990);
				}
				text += GetHardwarePart3();
			}

			if (includeFourth)
			{
				if (text.Length > 0)
				{
					text += Licensing2.AssemblyIntegrity.DecodeString(990);
				}
				text += GetHardwarePart4();
			}

			return text;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static string BuildFlaggedStringB(bool includeFirst, bool includeSecond, bool includeThird, bool includeFourth)
		{
			// Same joining rules as BuildFlaggedStringA, but the first slot uses GetHardwarePart5.
			string text = "";

			if (includeFirst)
			{
				text = GetHardwarePart5();
			}

			if (includeSecond)
			{
				if (text.Length > 0)
				{
					text += Licensing2.AssemblyIntegrity.DecodeString(990);
				}
				text += GetHardwarePart2();
			}

			if (includeThird)
			{
				if (text.Length > 0)
				{
					text += Licensing2.AssemblyIntegrity.DecodeString(990);
				}
				text += GetHardwarePart3();
			}

			if (includeFourth)
			{
				if (text.Length > 0)
				{
					text += Licensing2.AssemblyIntegrity.DecodeString(990);
				}
				text += GetHardwarePart4();
			}

			return text;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static string BuildFlaggedStringC(bool includeFirst, bool includeSecond, bool includeThird, bool includeFourth)
		{
			// Same joining rules, with GetMacAddress2, GetHardwarePart6 and GetHardwarePart5 in
			// the last three slots.
			string text = "";

			if (includeFirst)
			{
				text = GetHardwarePart1();
			}

			if (includeSecond)
			{
				if (text.Length > 0)
				{
					text += Licensing2.AssemblyIntegrity.DecodeString(990);
				}
				text += GetMacAddress2();
			}

			if (includeThird)
			{
				if (text.Length > 0)
				{
					text += Licensing2.AssemblyIntegrity.DecodeString(990);
				}
				text += GetHardwarePart6();
			}

			if (includeFourth)
			{
				if (text.Length > 0)
				{
					text += Licensing2.AssemblyIntegrity.DecodeString(990);
				}
				text += GetHardwarePart5();
			}

			return text;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static string BuildFlaggedStringD(bool includeFirst, bool includeSecond, bool includeThird, bool includeFourth)
		{
			// Same joining rules, with GetHardwarePart7, GetHardwarePart6 and GetHardwarePart8 in
			// the last three slots.
			string text = "";

			if (includeFirst)
			{
				text = GetHardwarePart1();
			}

			if (includeSecond)
			{
				if (text.Length > 0)
				{
					text += Licensing2.AssemblyIntegrity.DecodeString(990);
				}
				text += GetHardwarePart7();
			}

			if (includeThird)
			{
				if (text.Length > 0)
				{
					text += Licensing2.AssemblyIntegrity.DecodeString(990);
				}
				text += GetHardwarePart6();
			}

			if (includeFourth)
			{
				if (text.Length > 0)
				{
					text += Licensing2.AssemblyIntegrity.DecodeString(990);
				}
				text += GetHardwarePart8();
			}

			return text;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static string BuildHashDerivedString(bool includeFirst, bool includeSecond, bool includeThird, bool includeFourth)
		{
			string format = Licensing2.AssemblyIntegrity.DecodeString(996);
			string separator = Licensing2.AssemblyIntegrity.DecodeString(990);
			string text = "";

			InitializeHardwareQuery(true);

			if (includeFirst)
			{
				byte[] firstDigest = ComputeDigest(Encoding.UTF8.GetBytes(GetHardwarePart1()));
				// Each digest used must be at least 16 bytes long, since indices up to 15 are
				// read; each byte is formatted with the decoded format string.
				text += firstDigest[3].ToString(format);
				text = text + firstDigest[11].ToString(format) + separator;
			}
			else
			{
				// With the first flag off, text starts from a decoded constant rather than empty,
				// so later rehash branches never hash an empty string.
				text = Licensing2.AssemblyIntegrity.DecodeString(1004);
			}

			if (includeSecond)
			{
				// This slot hashes with HashBytes instead of ComputeDigest; swapping either call
				// changes the output.
				byte[] secondDigest = Licensing2.AssemblyIntegrity.HashBytes(Encoding.UTF8.GetBytes(GetHardwarePart7()));
				text += secondDigest[3].ToString(format);
				text = text + secondDigest[11].ToString(format) + separator;
			}
			else
			{
				// When a flag is off, the text built so far is rehashed, and byte indices differ
				// per slot (15/7, 2/14, 1/9), so each flag combination yields a different string.
				byte[] secondDigest = ComputeDigest(Encoding.UTF8.GetBytes(text));
				text += secondDigest[15].ToString(format);
				text = text + secondDigest[7].ToString(format) + separator;
			}

			if (includeThird)
			{
				// The third and fourth slots encode with Encoding.Unicode (UTF-16), not UTF-8;
				// changing the encoding changes every later digest.
				byte[] thirdDigest = ComputeDigest(Encoding.Unicode.GetBytes(GetCombinedIdentifier()));
				text += thirdDigest[3].ToString(format);
				text = text + thirdDigest[11].ToString(format) + separator;
			}
			else
			{
				byte[] thirdDigest = ComputeDigest(Encoding.UTF8.GetBytes(text));
				text += thirdDigest[2].ToString(format);
				text = text + thirdDigest[14].ToString(format) + separator;
			}

			if (includeFourth)
			{
				byte[] fourthDigest = Licensing2.AssemblyIntegrity.HashBytes(Encoding.Unicode.GetBytes(GetHardwarePart9()));
				text += fourthDigest[3].ToString(format);
				text = text + fourthDigest[11].ToString(format) + separator;
			}
			else
			{
				byte[] fourthDigest = ComputeDigest(Encoding.Unicode.GetBytes(text));
				text += fourthDigest[1].ToString(format);
				text = text + fourthDigest[9].ToString(format) + separator;
			}

			// The result is four groups of two formatted bytes, each followed by the separator,
			// then two final bytes with no trailing separator.
			byte[] finalDigest = ComputeDigest(Encoding.UTF8.GetBytes(text));
			text += finalDigest[1].ToString(format);
			text += finalDigest[9].ToString(format);

			return text;
		}
	}
}
