/*
 * Encrypts and decrypts files, strings and byte buffers with a symmetric cipher in CBC mode that a
 * factory call returns, using one of two built-in key/IV pairs. The constructor loads both pairs
 * once. Each method turns its input into a MemoryStream or byte array, runs it through a
 * CryptoStream that writes into a fresh MemoryStream, and returns that stream's bytes.
 * SaveProtectedFile and LoadProtectedText form a round trip: UTF-16 text is encrypted with the
 * alternate pair on save and decrypted with the same pair on load. Failures inside the cipher
 * methods do not throw but return a one-byte array.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;

namespace Licensing
{
	internal sealed partial class CryptoHelper
	{
		/// <summary>
		/// Holds a key or IV as text, one byte per character. The empty initial values are replaced
		/// in the constructor before any method can use them.
		/// </summary>
		private string defaultKey = "";
		private string alternateKey = "";
		private string defaultIv = "";
		private string alternateIv = "";
		private static string cachedLeafName;
		private static bool cachedTextOneReady;
		private static string cachedAlternateLeafName;
		private static bool alternateLeafNameResolved;
		private static string cachedTextThree;
		private static bool cachedTextThreeReady;
		private static string cachedTextFour;
		private static bool cachedTextFourReady;
		private static string cachedTextFive;
		private static bool cachedTextFiveReady;
		private static string cachedTextSix;
		private static bool cachedTextSixReady;
		private static string baseBoardCache;
		private static bool baseBoardLoaded;
		private static string cachedTextEight;
		private static bool cachedTextEightReady;
		private static string cachedInstanceId;
		private static bool cachedTextNineReady;
		private static string cachedCompositeId;
		private static bool cachedTextTenReady;
		private static string cachedJoinedId;
		private static bool cachedTextElevenReady;
		private static string cachedFallbackId;
		private static bool cachedTextTwelveReady;
		private static string cachedSearchId;
		private static bool cachedTextThirteenReady;
		private static string cachedSerialId;
		private static bool cachedTextFourteenReady;

		[MethodImpl(MethodImplOptions.NoInlining)]
		public CryptoHelper()
		{
			// Runs before the four strings are fetched, so every instance sees the same setup
			// order.
			Bootstrap.RuntimeInitializer.TtynsVyzKOVLE();
			// Each lookup fetches a string by number and casts it. The flag passed to the methods
			// below picks this default pair (false) or the alternate pair (true).
			defaultKey = (string)ToBoxedInt(494);
			defaultIv = (string)ToBoxedInt(562);
			alternateKey = (string)ToBoxedInt(598);
			alternateIv = (string)ToBoxedInt(666);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public byte[] EncryptFile(string fileName_, bool useOldVersionPasswd)
		{
			// A missing or locked file throws here, outside any catch, so the caller sees the
			// exception rather than the one-byte failure value.
			FileStream stream = new FileStream(fileName_, FileMode.Open, FileAccess.Read, FileShare.Read);
			byte[] array = new byte[GetStreamLength(stream)];
			ReadStream(stream, array, 0, array.Length);
			MemoryStream memoryStream = new MemoryStream();
			WriteStream(memoryStream, array, 0, array.Length);
			CloseStream(stream);
			return EncryptBytes(memoryStream, useOldVersionPasswd);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void SaveProtectedFile(string text, string destFile_)
		{
			// The text must be decoded with the same UTF-16 form that LoadProtectedText uses.
			// Otherwise the round trip would return different characters.
			byte[] bytes = (byte[])EncodeString(GetUnicodeEncoding(), text);
			MemoryStream memoryStream = new MemoryStream();
			WriteStream(memoryStream, bytes, 0, bytes.Length);
			// Always uses the alternate pair, so only a load with true (as LoadProtectedText does)
			// can read this file back.
			byte[] field = EncryptBytes(memoryStream, true);
			// The directory is created first, because FileStream cannot create missing folders.
			// FileMode.Create overwrites an existing file.
			EnsureDirectory(Path.GetDirectoryName(destFile_));
			FileStream file = new FileStream(destFile_, FileMode.Create, FileAccess.ReadWrite);
			WriteStream(file, field, 0, field.Length);
			CloseStream(file);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public string LoadProtectedText(string file_)
		{
			FileStream stream = new FileStream(file_, FileMode.Open, FileAccess.Read);
			byte[] byteData = new byte[GetStreamLength(stream)];
			ReadStream(stream, byteData, 0, byteData.Length);
			CloseStream(stream);
			MemoryStream memoryStream = new MemoryStream();
			WriteStream(memoryStream, byteData, 0, byteData.Length);
			// If decryption fails, the result is a single zero byte, and that byte is still passed
			// to the decoder rather than reported as an error.
			byte[] data = DecryptStream(memoryStream, true);
			return (string)DecodeBytes(Encoding.Unicode, data, 0, data.Length);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public byte[] ComputeFileDigest(string file_, byte[] byteData)
		{
			FileStream stream = new FileStream(file_, FileMode.Open, FileAccess.Read, FileShare.Read);
			byte[] array = new byte[GetStreamLength(stream)];
			stream.Read(array, 0, array.Length);
			CloseStream(stream);
			// The whole file is passed with the caller's bytes to a two-array EncryptBytes
			// overload.
			return EncryptBytes(array, byteData);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public byte[] EncryptBytes(MemoryStream memory_In, bool useOldVersionPasswd)
		{
			// Nothing changes this value, so the error message always shows 0 at this spot.
			int value = 0;
			try
			{
				string text = defaultKey;
				string text2 = defaultIv;
				if (useOldVersionPasswd)
				{
					text = alternateKey;
					text2 = alternateIv;
				}
				// Each character becomes one byte, so a 16-character string gives a 16-byte key.
				// If the length does not fit the cipher, GetEncryptor throws and the catch below
				// returns the failure value.
				byte[] array = new byte[text.Length];
				for (int num = 0; num < GetLength(text); num++)
				{
					array[num] = CharToByte(text[num]);
				}
				byte[] array2 = new byte[GetLength(text2)];
				for (int i = 0; i < text2.Length; i++)
				{
					array2[i] = CharToByte(GetCharAt(text2, i));
				}
				SymmetricAlgorithm symmetricAlgorithm = StringTable.StringTable.BRbYwRYIO();
				SetCipherMode(symmetricAlgorithm, CipherMode.CBC);
				ICryptoTransform transform = (ICryptoTransform)GetEncryptor(symmetricAlgorithm, array, array2);
				MemoryStream memoryStream = new MemoryStream();
				CryptoStream cryptoStream = new CryptoStream(memoryStream, transform, CryptoStreamMode.Write);
				byte[] array3 = memory_In.ToArray();
				cryptoStream.Write(array3, 0, array3.Length);
				// The final block must be flushed before memoryStream is read. Otherwise the last
				// padded block would be missing from the result. With a 16-byte block and PKCS7
				// padding, 20 input bytes come out as 32.
				FlushCryptoStream(cryptoStream);
				// The bytes are captured before either stream is closed, so the close order below
				// does not affect the result.
				byte[] array4 = (byte[])ToByteArray(memoryStream);
				CloseStream(memoryStream);
				CloseStream(cryptoStream);
				return array4;
			}
			catch (Exception ex)
			{
				try
				{
					ShowMessage(string.Concat((string)ToBoxedInt(702), value.ToString(), StringTable.StringTable.yLaqVAZqY(320), ex.ToString()));
				}
				catch
				{
				}
				// The failure result is one zero byte. Callers can tell it apart from real
				// ciphertext by its length, because a padded block cipher output is never one byte
				// long.
				return new byte[1];
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public byte[] DecryptWithKey(byte[] data_In, byte[] iv, byte[] key)
		{
			int num = 0;
			try
			{
				byte[] value2 = iv;
				byte[] value3 = key;
				// Unlike the text-keyed methods, the IV and key arrays come straight from the
				// caller and are used as given.
				SymmetricAlgorithm symmetricAlgorithm = (SymmetricAlgorithm)FetchValue();
				SetCipherMode(symmetricAlgorithm, CipherMode.CBC);
				ICryptoTransform transform = (ICryptoTransform)GetEncryptor(symmetricAlgorithm, value3, value2);
				MemoryStream memoryStream = new MemoryStream();
				CryptoStream cryptoStream = new CryptoStream(memoryStream, transform, CryptoStreamMode.Write);
				byte[] value4 = data_In;
				WriteStream(cryptoStream, value4, 0, value4.Length);
				FlushCryptoStream(cryptoStream);
				byte[] array = (byte[])ToByteArray(memoryStream);
				CloseStream(memoryStream);
				CloseStream(cryptoStream);
				return array;
			}
			catch (Exception ex)
			{
				try
				{
					ShowMessage(ConcatFour(StringTable.StringTable.yLaqVAZqY(702), num.ToString(), ToBoxedInt(320), ex.ToString()));
				}
				catch
				{
				}
				return new byte[1];
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public byte[] EncryptPayload(byte[] data_In, bool useOldVersionPasswd)
		{
			// Same steps as EncryptBytes, but the plaintext arrives as an array rather than a
			// MemoryStream.
			int num = 0;
			try
			{
				string text = defaultKey;
				string text2 = defaultIv;
				if (useOldVersionPasswd)
				{
					text = alternateKey;
					text2 = alternateIv;
				}
				byte[] array = new byte[GetLength(text)];
				for (int i = 0; i < GetLength(text); i++)
				{
					array[i] = CharToByte(text[i]);
				}
				byte[] array2 = new byte[GetLength(text2)];
				for (int j = 0; j < GetLength(text2); j++)
				{
					array2[j] = CharToByte(GetCharAt(text2, j));
				}
				SymmetricAlgorithm symmetricAlgorithm = (SymmetricAlgorithm)FetchValue();
				SetCipherMode(symmetricAlgorithm, CipherMode.CBC);
				ICryptoTransform transform = (ICryptoTransform)GetEncryptor(symmetricAlgorithm, array, array2);
				MemoryStream memoryStream = new MemoryStream();
				CryptoStream cryptoStream = new CryptoStream(memoryStream, transform, CryptoStreamMode.Write);
				byte[] value2 = data_In;
				cryptoStream.Write(value2, 0, value2.Length);
				cryptoStream.FlushFinalBlock();
				byte[] array3 = (byte[])ToByteArray(memoryStream);
				CloseStream(memoryStream);
				CloseStream(cryptoStream);
				return array3;
			}
			catch (Exception ex)
			{
				try
				{
					MessageBox.Show(string.Concat(StringTable.StringTable.yLaqVAZqY(702), num.ToString(), StringTable.StringTable.yLaqVAZqY(320), ex.ToString()));
				}
				catch
				{
				}
				return new byte[1];
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public byte[] EncryptStream(MemoryStream memos, byte[] data_In, bool useOldVersionPasswd)
		{
			int num = 0;
			byte[] value;
			try
			{
				// Only the IV depends on the flag. The key is the caller's data_In, and the
				// plaintext is the whole content of memos.
				string value2 = defaultIv;
				if (useOldVersionPasswd)
				{
					value2 = alternateIv;
				}
				byte[] content = data_In;
				byte[] array = new byte[GetLength(value2)];
				for (int i = 0; i < GetLength(value2); i++)
				{
					array[i] = CharToByte(GetCharAt(value2, i));
				}
				SymmetricAlgorithm obj = StringTable.StringTable.BRbYwRYIO();
				obj.Mode = CipherMode.CBC;
				ICryptoTransform transform = obj.CreateEncryptor(content, array);
				MemoryStream stream = new MemoryStream();
				CryptoStream cryptoStream = new CryptoStream(stream, transform, CryptoStreamMode.Write);
				// ToArray takes every byte of memos whatever its Position is, so the caller need
				// not rewind it.
				byte[] array2 = memos.ToArray();
				WriteStream(cryptoStream, array2, 0, array2.Length);
				FlushCryptoStream(cryptoStream);
				byte[] array3 = (byte[])ToByteArray(stream);
				CloseStream(stream);
				CloseStream(cryptoStream);
				value = array3;
			}
			catch (Exception ex)
			{
				try
				{
					ShowMessage(ConcatFour(StringTable.StringTable.yLaqVAZqY(702), num.ToString(), StringTable.StringTable.yLaqVAZqY(320), ex.ToString()));
				}
				catch
				{
				}
				value = new byte[1];
			}
			return value;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public byte[] DecryptFile(string file_, bool useOldVersionPasswd)
		{
			FileStream s = new FileStream(file_, FileMode.Open, FileAccess.Read, FileShare.Read);
			// The whole file is read with a single Read call into an array sized to the file
			// length.
			byte[] array = new byte[s.Length];
			s.Read(array, 0, array.Length);
			MemoryStream memoryStream = new MemoryStream();
			WriteStream(memoryStream, array, 0, array.Length);
			CloseStream(s);
			return DecryptStream(memoryStream, useOldVersionPasswd);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public byte[] DecryptStream(MemoryStream mEncrypted, bool useOldVersionPasswd)
		{
			byte[] array;
			try
			{
				string text = defaultKey;
				string text2 = defaultIv;
				if (useOldVersionPasswd)
				{
					text = alternateKey;
					text2 = alternateIv;
				}
				byte[] array2 = new byte[GetLength(text)];
				for (int i = 0; i < GetLength(text); i++)
				{
					array2[i] = CharToByte(GetCharAt(text, i));
				}
				byte[] array3 = new byte[text2.Length];
				for (int j = 0; j < text2.Length; j++)
				{
					array3[j] = CharToByte(GetCharAt(text2, j));
				}
				SymmetricAlgorithm symmetricAlgorithm = (SymmetricAlgorithm)FetchValue();
				symmetricAlgorithm.Mode = CipherMode.CBC;
				// The decrypt transform must use the same key/IV pair that was used to encrypt. A
				// wrong pair usually fails the padding check at FlushFinalBlock and lands in the
				// catch.
				ICryptoTransform transform = (ICryptoTransform)GetDecryptor(symmetricAlgorithm, array2, array3);
				MemoryStream memoryStream = new MemoryStream();
				CryptoStream cryptoStream = new CryptoStream(memoryStream, transform, CryptoStreamMode.Write);
				byte[] array4 = (byte[])ToByteArray(mEncrypted);
				WriteStream(cryptoStream, array4, 0, array4.Length);
				// Removes the padding from the last block. Without this call the last block's
				// plaintext would be missing from memoryStream.
				cryptoStream.FlushFinalBlock();
				array = (byte[])ToByteArray(memoryStream);
				CloseStream(memoryStream);
				CloseStream(cryptoStream);
			}
			catch
			{
				// Any failure, including a padding error, gives the same one-byte value that the
				// encrypt methods return.
				array = new byte[1];
			}
			return array;
		}
	}
}
