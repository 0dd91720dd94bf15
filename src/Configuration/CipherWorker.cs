/*
 * Encrypts and decrypts bytes, streams and files with a symmetric algorithm in CBC mode, using key
 * and IV strings the constructor loads into four fields. A boolean flag picks either the "encrypt"
 * key/IV pair or the "decrypt" pair, and the chosen strings become byte arrays with one byte per
 * character. The file methods read the whole file into a buffer and copy it into a MemoryStream.
 * EncryptMemoryStream or DecryptMemoryStream then pushes those bytes through a write-mode
 * CryptoStream into a second MemoryStream and returns its contents. SaveProtectedFile and
 * DecryptFileToString form a pair: both pass true, so text saved by one is read back by the other
 * with the same keys.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;

namespace Configuration
{
	internal sealed partial class CipherWorker
	{
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		internal void ValidateKey()
		{
			// Fetches a string by index and, only when it is 12 characters long, replaces it with
			// the result of a second call; only the local variable changes.
			string key = (string)QprnDpCrNETfsMuLH6c(436);
			if (key.Length == 12)
			{
				key = (string)hi4jgLC8oc5mFYCOFxK(key, QprnDpCrNETfsMuLH6c(488));
			}
		}
		static string CachedText1;
		static bool CachedFlag1;

		static string CachedText2;
		static bool CachedFlag2;

		static string CachedText3;
		static bool CachedFlag3;

		static string CachedText4;
		static bool CachedFlag4;

		static string CachedText5;
		static bool CachedFlag5;

		static string CachedText6;
		static bool CachedFlag6;

		static string CachedText7;
		static bool CachedFlag7;

		static string CachedText8;
		static bool CachedFlag8;

		static string CachedText9;
		static bool CachedFlag9;

		static string CachedText10;
		static bool CachedFlag10;

		static string CachedText11;
		static bool CachedFlag11;

		static string CachedText12;
		static bool CachedFlag12;

		static string CachedText13;
		static bool CachedFlag13;

		static string CachedText14;
		static bool CachedFlag14;

		/// <summary>
		/// Each key and IV string becomes bytes one character at a time, so string length equals
		/// byte length. For AES that means 16, 24 or 32 characters for a key and 16 for an IV.
		/// </summary>
		private string encryptKey = "";
		private string decryptKey = "";
		private string encryptIv = "";
		private string decryptIv = "";

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public CipherWorker()
		{
			// Field initializers have already set the four strings to empty, so anything
			// RunLauncher reaches still sees empty keys; they are filled only afterwards.
			RunLauncher();
			encryptKey = (string)ResolveString(494);
			encryptIv = (string)ResolveString(562);
			decryptKey = (string)ResolveString(598);
			decryptIv = (string)ResolveString(666);
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public byte[] EncryptFile(string path, bool useDecryptKeys)
		{
			// FileShare.Read lets other readers keep the file open. The buffer is sized from the
			// stream length and filled by a single ReadStream call.
			System.IO.FileStream fileStream = new System.IO.FileStream(path, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.Read);
			byte[] buffer = new byte[GetStreamLength(fileStream)];
			ReadStream(fileStream, buffer, 0, buffer.Length);
			System.IO.MemoryStream memoryStream = new System.IO.MemoryStream();
			memoryStream.Write(buffer, 0, buffer.Length);
			CloseStream(fileStream);
			// The flag is passed through unchanged, so ReadEncryptedFile must later receive the
			// same value to reverse the result.
			return EncryptMemoryStream(memoryStream, useDecryptKeys);
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public void SaveProtectedFile(string content, string targetPath)
		{
			// Always uses the decrypt pair (true), matching the pair DecryptFileToString uses when
			// reading the file back.
			byte[] contentBytes = (byte[])EncodeText(GetUnicodeEncoding(), content);
			System.IO.MemoryStream memoryStream = new System.IO.MemoryStream();
			WriteStream(memoryStream, contentBytes, 0, contentBytes.Length);
			byte[] encrypted = EncryptMemoryStream(memoryStream, true);
			// CreateDirectory does nothing if the folder already exists. FileMode.Create then
			// truncates any existing file before the ciphertext is written.
			System.IO.Directory.CreateDirectory((string)GetDirectory(targetPath));
			System.IO.FileStream fileStream = new System.IO.FileStream(targetPath, System.IO.FileMode.Create, System.IO.FileAccess.ReadWrite);
			WriteStream(fileStream, encrypted, 0, encrypted.Length);
			fileStream.Close();
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public string DecryptFileToString(string path)
		{
			System.IO.FileStream fileStream = new System.IO.FileStream(path, System.IO.FileMode.Open, System.IO.FileAccess.Read);
			byte[] buffer = new byte[fileStream.Length];
			ReadStream(fileStream, buffer, 0, buffer.Length);
			CloseStream(fileStream);
			System.IO.MemoryStream memoryStream = new System.IO.MemoryStream();
			WriteStream(memoryStream, buffer, 0, buffer.Length);
			// Unlike the encrypt helpers, DecryptMemoryStream rethrows, so a wrong key or damaged
			// file surfaces here as an exception rather than as a short result.
			byte[] decrypted = DecryptMemoryStream(memoryStream, true);
			return ((Encoding)GetUnicodeEncoding()).GetString(decrypted, 0, decrypted.Length);
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public byte[] DecryptFileWithKey(string path, byte[] key)
		{
			System.IO.FileStream fileStream = new System.IO.FileStream(path, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.Read);
			byte[] buffer = new byte[GetStreamLength(fileStream)];
			ReadStream(fileStream, buffer, 0, buffer.Length);
			CloseStream(fileStream);
			// Passes the raw file bytes and the caller's key to the two-argument EncryptBytes
			// overload, not to the three-argument one below.
			return EncryptBytes(buffer, key);
		}
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public byte[] EncryptMemoryStream(System.IO.MemoryStream source, bool useDecryptKeys)
		{
			int step = 0;
			try
			{
				// The encrypt pair is the default, and the flag swaps in the decrypt pair for both
				// key and IV together.
				string keyText = encryptKey;
				string ivText = encryptIv;
				if (useDecryptKeys)
				{
					keyText = decryptKey;
					ivText = decryptIv;
				}
				byte[] keyBytes = new byte[keyText.Length];
				for (int i = 0; i < keyText.Length; i++)
				{
					// Convert.ToByte on a char keeps its code, so 'A' becomes 65; a character
					// above 255 throws OverflowException and lands in the catch.
					keyBytes[i] = Convert.ToByte(CharAt(keyText, i));
				}
				byte[] ivBytes = new byte[GetTextLength(ivText)];
				for (int i = 0; i < GetTextLength(ivText); i++)
				{
					ivBytes[i] = CharToByte(CharAt(ivText, i));
				}
				// Gets its algorithm from Licensing2.AssemblyIntegrity.CreateAesProvider, while
				// EncryptBytes, EncryptData and DecryptMemoryStream use CreateAes.
				SymmetricAlgorithm symmetricAlgorithm = Licensing2.AssemblyIntegrity.CreateAesProvider();
				// In CBC mode each block is chained to the previous ciphertext block, so
				// decrypting needs exactly the same IV as well as the key.
				SetCipherMode(symmetricAlgorithm, CipherMode.CBC);
				ICryptoTransform transform = (ICryptoTransform)CreateEncryptor(symmetricAlgorithm, keyBytes, ivBytes);
				System.IO.MemoryStream memoryStream = new System.IO.MemoryStream();
				System.Security.Cryptography.CryptoStream cryptoStream = new System.Security.Cryptography.CryptoStream(memoryStream, transform, CryptoStreamMode.Write);
				byte[] buffer = (byte[])StreamToArray(source);
				cryptoStream.Write(buffer, 0, buffer.Length);
				// FlushFinalBlock pads and emits the last block, so it must run before
				// memoryStream is read. With default PKCS7 padding and 16-byte blocks, 20 input
				// bytes become 32 output bytes and 32 become 48.
				FlushFinalBlock(cryptoStream);
				byte[] result = (byte[])StreamToArray(memoryStream);
				CloseStream(memoryStream);
				CloseStream(cryptoStream);
				return result;
			}
			catch (Exception ex)
			{
				try
				{
					// The inner try swallows any failure while showing the message, so the method
					// still falls through to its failure return.
					MessageBox.Show((string)ConcatFour(ResolveString(702), step.ToString(), ResolveString(320), ex.ToString()));
				}
				catch
				{
				}
			}
			// Real CBC output is always a whole number of blocks, so a one-byte array is how
			// callers can tell that encryption failed.
			return new byte[1];
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public byte[] EncryptBytes(byte[] data, byte[] iv, byte[] key)
		{
			int step = 0;
			try
			{
				SymmetricAlgorithm symmetricAlgorithm = (SymmetricAlgorithm)CreateAes();
				SetCipherMode(symmetricAlgorithm, CipherMode.CBC);
				ICryptoTransform transform = (ICryptoTransform)CreateEncryptor(symmetricAlgorithm, key, iv);
				System.IO.MemoryStream memoryStream = new System.IO.MemoryStream();
				System.Security.Cryptography.CryptoStream cryptoStream = new System.Security.Cryptography.CryptoStream(memoryStream, transform, CryptoStreamMode.Write);
				cryptoStream.Write(data, 0, data.Length);
				FlushFinalBlock(cryptoStream);
				byte[] result = (byte[])StreamToArray(memoryStream);
				CloseStream(memoryStream);
				CloseStream(cryptoStream);
				return result;
			}
			catch (Exception ex)
			{
				try
				{
					ShowMessage((string)ResolveString(702) + step.ToString() + (string)ResolveString(320) + ex.ToString());
				}
				catch
				{
				}
			}
			return new byte[1];
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public byte[] EncryptData(byte[] data, bool useDecryptKeys)
		{
			int step = 0;
			try
			{
				// Same steps as EncryptMemoryStream, but it encrypts the caller's array directly
				// instead of copying it out of a stream first.
				string keyText = encryptKey;
				string ivText = encryptIv;
				if (useDecryptKeys)
				{
					keyText = decryptKey;
					ivText = decryptIv;
				}
				byte[] keyBytes = new byte[GetTextLength(keyText)];
				for (int i = 0; i < keyText.Length; i++)
				{
					keyBytes[i] = CharToByte(CharAt(keyText, i));
				}
				byte[] ivBytes = new byte[GetTextLength(ivText)];
				for (int i = 0; i < ivText.Length; i++)
				{
					ivBytes[i] = Convert.ToByte(CharAt(ivText, i));
				}
				SymmetricAlgorithm symmetricAlgorithm = (SymmetricAlgorithm)CreateAes();
				symmetricAlgorithm.Mode = CipherMode.CBC;
				ICryptoTransform transform = (ICryptoTransform)CreateEncryptor(symmetricAlgorithm, keyBytes, ivBytes);
				System.IO.MemoryStream memoryStream = new System.IO.MemoryStream();
				System.Security.Cryptography.CryptoStream cryptoStream = new System.Security.Cryptography.CryptoStream(memoryStream, transform, CryptoStreamMode.Write);
				WriteStream(cryptoStream, data, 0, data.Length);
				FlushFinalBlock(cryptoStream);
				byte[] result = (byte[])StreamToArray(memoryStream);
				memoryStream.Close();
				CloseStream(cryptoStream);
				return result;
			}
			catch (Exception ex)
			{
				try
				{
					MessageBox.Show((string)ResolveString(702) + step.ToString() + (string)ResolveString(320) + ex.ToString());
				}
				catch
				{
				}
			}
			return new byte[1];
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public byte[] EncryptStream(System.IO.MemoryStream source, byte[] key, bool useDecryptKeys)
		{
			int step = 0;
			try
			{
				// Only the IV comes from the fields; the key is the caller's array, so its length
				// must suit the algorithm.
				string ivText = encryptIv;
				if (useDecryptKeys)
				{
					ivText = decryptIv;
				}
				byte[] ivBytes = new byte[GetTextLength(ivText)];
				for (int i = 0; i < ivText.Length; i++)
				{
					ivBytes[i] = CharToByte(CharAt(ivText, i));
				}
				SymmetricAlgorithm symmetricAlgorithm = Licensing2.AssemblyIntegrity.CreateAesProvider();
				SetCipherMode(symmetricAlgorithm, CipherMode.CBC);
				ICryptoTransform transform = (ICryptoTransform)CreateEncryptor(symmetricAlgorithm, key, ivBytes);
				System.IO.MemoryStream memoryStream = new System.IO.MemoryStream();
				System.Security.Cryptography.CryptoStream cryptoStream = new System.Security.Cryptography.CryptoStream(memoryStream, transform, CryptoStreamMode.Write);
				byte[] buffer = (byte[])StreamToArray(source);
				WriteStream(cryptoStream, buffer, 0, buffer.Length);
				cryptoStream.FlushFinalBlock();
				byte[] result = (byte[])StreamToArray(memoryStream);
				CloseStream(memoryStream);
				cryptoStream.Close();
				return result;
			}
			catch (Exception ex)
			{
				try
				{
					ShowMessage((string)ResolveString(702) + step.ToString() + (string)ResolveString(320) + ex.ToString());
				}
				catch
				{
				}
			}
			return new byte[1];
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public byte[] ReadEncryptedFile(string path, bool useDecryptKeys)
		{
			// Mirror of EncryptFile: the flag must match the value used when the file was
			// encrypted.
			System.IO.FileStream fileStream = new System.IO.FileStream(path, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.Read);
			byte[] buffer = new byte[GetStreamLength(fileStream)];
			fileStream.Read(buffer, 0, buffer.Length);
			System.IO.MemoryStream memoryStream = new System.IO.MemoryStream();
			WriteStream(memoryStream, buffer, 0, buffer.Length);
			CloseStream(fileStream);
			return DecryptMemoryStream(memoryStream, useDecryptKeys);
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public byte[] DecryptMemoryStream(System.IO.MemoryStream source, bool useDecryptKeys)
		{
			try
			{
				string keyText = encryptKey;
				string ivText = encryptIv;
				if (useDecryptKeys)
				{
					keyText = decryptKey;
					ivText = decryptIv;
				}
				byte[] keyBytes = new byte[GetTextLength(keyText)];
				for (int i = 0; i < keyText.Length; i++)
				{
					keyBytes[i] = CharToByte(CharAt(keyText, i));
				}
				byte[] ivBytes = new byte[ivText.Length];
				for (int i = 0; i < GetTextLength(ivText); i++)
				{
					ivBytes[i] = CharToByte(CharAt(ivText, i));
				}
				SymmetricAlgorithm symmetricAlgorithm = (SymmetricAlgorithm)CreateAes();
				symmetricAlgorithm.Mode = CipherMode.CBC;
				// A write-mode CryptoStream with a decryptor turns ciphertext written into it into
				// plaintext in memoryStream. FlushFinalBlock strips the padding and throws if the
				// padding does not check out.
				ICryptoTransform transform = (ICryptoTransform)CreateDecryptor(symmetricAlgorithm, keyBytes, ivBytes);
				System.IO.MemoryStream memoryStream = new System.IO.MemoryStream();
				CryptoStream cryptoStream = new CryptoStream(memoryStream, transform, CryptoStreamMode.Write);
				// MemoryStream.ToArray copies the entire contents whatever the Position, so
				// callers need not rewind after writing.
				byte[] buffer = source.ToArray();
				cryptoStream.Write(buffer, 0, buffer.Length);
				cryptoStream.FlushFinalBlock();
				byte[] result = (byte[])StreamToArray(memoryStream);
				CloseStream(memoryStream);
				CloseStream(cryptoStream);
				return result;
			}
			catch
			{
				// A bare throw passes the original exception, stack trace included, on to the
				// caller.
				throw;
			}
		}
	}
}
