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

		private string encryptKey = "";
		private string decryptKey = "";
		private string encryptIv = "";
		private string decryptIv = "";

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public CipherWorker()
		{
			k1eFBsCR2QCuB9rk52h();
			encryptKey = (string)QprnDpCrNETfsMuLH6c(494);
			encryptIv = (string)QprnDpCrNETfsMuLH6c(562);
			decryptKey = (string)QprnDpCrNETfsMuLH6c(598);
			decryptIv = (string)QprnDpCrNETfsMuLH6c(666);
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public byte[] LoadDecryptedFile(string path, bool useDecryptKeys)
		{
			System.IO.FileStream fileStream = new System.IO.FileStream(path, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.Read);
			byte[] buffer = new byte[AZ0WrPJfd1OOWyCITvF(fileStream)];
			JrjBeDJgLq1SvbN5GqS(fileStream, buffer, 0, buffer.Length);
			System.IO.MemoryStream memoryStream = new System.IO.MemoryStream();
			memoryStream.Write(buffer, 0, buffer.Length);
			vVYnVkJsAUGqlLe9Yba(fileStream);
			return EncryptMemoryStream(memoryStream, useDecryptKeys);
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public void ExtractResourceToFile(string content, string targetPath)
		{
			byte[] contentBytes = (byte[])gM4GEkJctGQlXWULLAC(NXovt5JXZRcHxGRlQRt(), content);
			System.IO.MemoryStream memoryStream = new System.IO.MemoryStream();
			L6967TJCJek5wrLBw3A(memoryStream, contentBytes, 0, contentBytes.Length);
			byte[] encrypted = EncryptMemoryStream(memoryStream, true);
			System.IO.Directory.CreateDirectory((string)u32ZbJJJ0WbUM2QBNxK(targetPath));
			System.IO.FileStream fileStream = new System.IO.FileStream(targetPath, System.IO.FileMode.Create, System.IO.FileAccess.ReadWrite);
			L6967TJCJek5wrLBw3A(fileStream, encrypted, 0, encrypted.Length);
			fileStream.Close();
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public string DecryptFileToString(string path)
		{
			System.IO.FileStream fileStream = new System.IO.FileStream(path, System.IO.FileMode.Open, System.IO.FileAccess.Read);
			byte[] buffer = new byte[fileStream.Length];
			JrjBeDJgLq1SvbN5GqS(fileStream, buffer, 0, buffer.Length);
			vVYnVkJsAUGqlLe9Yba(fileStream);
			System.IO.MemoryStream memoryStream = new System.IO.MemoryStream();
			L6967TJCJek5wrLBw3A(memoryStream, buffer, 0, buffer.Length);
			byte[] decrypted = DecryptMemoryStream(memoryStream, true);
			return ((Encoding)NXovt5JXZRcHxGRlQRt()).GetString(decrypted, 0, decrypted.Length);
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public byte[] DecryptFileWithKey(string path, byte[] key)
		{
			System.IO.FileStream fileStream = new System.IO.FileStream(path, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.Read);
			byte[] buffer = new byte[AZ0WrPJfd1OOWyCITvF(fileStream)];
			JrjBeDJgLq1SvbN5GqS(fileStream, buffer, 0, buffer.Length);
			vVYnVkJsAUGqlLe9Yba(fileStream);
			return EncryptBytes(buffer, key);
		}
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public byte[] EncryptMemoryStream(System.IO.MemoryStream source, bool useDecryptKeys)
		{
			int step = 0;
			try
			{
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
					keyBytes[i] = Convert.ToByte(yDHdC0JdIgQIpvF2U7g(keyText, i));
				}
				byte[] ivBytes = new byte[bGItISJNJUbbUQEqPYm(ivText)];
				for (int i = 0; i < bGItISJNJUbbUQEqPYm(ivText); i++)
				{
					ivBytes[i] = g9aO2TJt9Fm910JxNa5(yDHdC0JdIgQIpvF2U7g(ivText, i));
				}
				SymmetricAlgorithm symmetricAlgorithm = Licensing2.AssemblyIntegrity.CreateAesProvider();
				LTuUKlJPmTNJcY4WBWn(symmetricAlgorithm, CipherMode.CBC);
				ICryptoTransform transform = (ICryptoTransform)MKF8FEJV1qnQTPtW9Im(symmetricAlgorithm, keyBytes, ivBytes);
				System.IO.MemoryStream memoryStream = new System.IO.MemoryStream();
				System.Security.Cryptography.CryptoStream cryptoStream = new System.Security.Cryptography.CryptoStream(memoryStream, transform, CryptoStreamMode.Write);
				byte[] buffer = (byte[])TEIcxjJHAM03YQAdJDy(source);
				cryptoStream.Write(buffer, 0, buffer.Length);
				drthnRJD5rE4ZRZDnjk(cryptoStream);
				byte[] result = (byte[])TEIcxjJHAM03YQAdJDy(memoryStream);
				vVYnVkJsAUGqlLe9Yba(memoryStream);
				vVYnVkJsAUGqlLe9Yba(cryptoStream);
				return result;
			}
			catch (Exception ex)
			{
				try
				{
					MessageBox.Show((string)V4l4tnJ1DNZM2J60QFv(QprnDpCrNETfsMuLH6c(702), step.ToString(), QprnDpCrNETfsMuLH6c(320), ex.ToString()));
				}
				catch
				{
				}
			}
			return new byte[1];
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public byte[] EncryptBytes(byte[] data, byte[] iv, byte[] key)
		{
			int step = 0;
			try
			{
				byte[] ivBytes = iv;
				byte[] keyBytes = key;
				SymmetricAlgorithm symmetricAlgorithm = (SymmetricAlgorithm)NGcwqYJGHdd0fsatrej();
				LTuUKlJPmTNJcY4WBWn(symmetricAlgorithm, CipherMode.CBC);
				ICryptoTransform transform = (ICryptoTransform)MKF8FEJV1qnQTPtW9Im(symmetricAlgorithm, keyBytes, ivBytes);
				System.IO.MemoryStream memoryStream = new System.IO.MemoryStream();
				System.Security.Cryptography.CryptoStream cryptoStream = new System.Security.Cryptography.CryptoStream(memoryStream, transform, CryptoStreamMode.Write);
				byte[] array = data;
				cryptoStream.Write(array, 0, array.Length);
				drthnRJD5rE4ZRZDnjk(cryptoStream);
				byte[] result = (byte[])TEIcxjJHAM03YQAdJDy(memoryStream);
				vVYnVkJsAUGqlLe9Yba(memoryStream);
				vVYnVkJsAUGqlLe9Yba(cryptoStream);
				return result;
			}
			catch (Exception ex)
			{
				try
				{
					TAQGtQJ6HxC6Hls10u9((string)QprnDpCrNETfsMuLH6c(702) + step.ToString() + (string)QprnDpCrNETfsMuLH6c(320) + ex.ToString());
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
				string keyText = encryptKey;
				string ivText = encryptIv;
				if (useDecryptKeys)
				{
					keyText = decryptKey;
					ivText = decryptIv;
				}
				byte[] keyBytes = new byte[bGItISJNJUbbUQEqPYm(keyText)];
				for (int i = 0; i < keyText.Length; i++)
				{
					keyBytes[i] = g9aO2TJt9Fm910JxNa5(yDHdC0JdIgQIpvF2U7g(keyText, i));
				}
				byte[] ivBytes = new byte[bGItISJNJUbbUQEqPYm(ivText)];
				for (int i = 0; i < ivText.Length; i++)
				{
					ivBytes[i] = Convert.ToByte(yDHdC0JdIgQIpvF2U7g(ivText, i));
				}
				SymmetricAlgorithm symmetricAlgorithm = (SymmetricAlgorithm)NGcwqYJGHdd0fsatrej();
				symmetricAlgorithm.Mode = CipherMode.CBC;
				ICryptoTransform transform = (ICryptoTransform)MKF8FEJV1qnQTPtW9Im(symmetricAlgorithm, keyBytes, ivBytes);
				System.IO.MemoryStream memoryStream = new System.IO.MemoryStream();
				System.Security.Cryptography.CryptoStream cryptoStream = new System.Security.Cryptography.CryptoStream(memoryStream, transform, CryptoStreamMode.Write);
				byte[] buffer = data;
				L6967TJCJek5wrLBw3A(cryptoStream, buffer, 0, buffer.Length);
				drthnRJD5rE4ZRZDnjk(cryptoStream);
				byte[] result = (byte[])TEIcxjJHAM03YQAdJDy(memoryStream);
				memoryStream.Close();
				vVYnVkJsAUGqlLe9Yba(cryptoStream);
				return result;
			}
			catch (Exception ex)
			{
				try
				{
					MessageBox.Show((string)QprnDpCrNETfsMuLH6c(702) + step.ToString() + (string)QprnDpCrNETfsMuLH6c(320) + ex.ToString());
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
				string ivText = encryptIv;
				if (useDecryptKeys)
				{
					ivText = decryptIv;
				}
				byte[] keyBytes = key;
				byte[] ivBytes = new byte[bGItISJNJUbbUQEqPYm(ivText)];
				for (int i = 0; i < ivText.Length; i++)
				{
					ivBytes[i] = g9aO2TJt9Fm910JxNa5(yDHdC0JdIgQIpvF2U7g(ivText, i));
				}
				SymmetricAlgorithm symmetricAlgorithm = Licensing2.AssemblyIntegrity.CreateAesProvider();
				LTuUKlJPmTNJcY4WBWn(symmetricAlgorithm, CipherMode.CBC);
				ICryptoTransform transform = (ICryptoTransform)MKF8FEJV1qnQTPtW9Im(symmetricAlgorithm, keyBytes, ivBytes);
				System.IO.MemoryStream memoryStream = new System.IO.MemoryStream();
				System.Security.Cryptography.CryptoStream cryptoStream = new System.Security.Cryptography.CryptoStream(memoryStream, transform, CryptoStreamMode.Write);
				byte[] buffer = (byte[])TEIcxjJHAM03YQAdJDy(source);
				L6967TJCJek5wrLBw3A(cryptoStream, buffer, 0, buffer.Length);
				cryptoStream.FlushFinalBlock();
				byte[] result = (byte[])TEIcxjJHAM03YQAdJDy(memoryStream);
				vVYnVkJsAUGqlLe9Yba(memoryStream);
				cryptoStream.Close();
				return result;
			}
			catch (Exception ex)
			{
				try
				{
					TAQGtQJ6HxC6Hls10u9((string)QprnDpCrNETfsMuLH6c(702) + step.ToString() + (string)QprnDpCrNETfsMuLH6c(320) + ex.ToString());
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
			System.IO.FileStream fileStream = new System.IO.FileStream(path, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.Read);
			byte[] buffer = new byte[AZ0WrPJfd1OOWyCITvF(fileStream)];
			fileStream.Read(buffer, 0, buffer.Length);
			System.IO.MemoryStream memoryStream = new System.IO.MemoryStream();
			L6967TJCJek5wrLBw3A(memoryStream, buffer, 0, buffer.Length);
			vVYnVkJsAUGqlLe9Yba(fileStream);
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
				byte[] keyBytes = new byte[bGItISJNJUbbUQEqPYm(keyText)];
				for (int i = 0; i < keyText.Length; i++)
				{
					keyBytes[i] = g9aO2TJt9Fm910JxNa5(yDHdC0JdIgQIpvF2U7g(keyText, i));
				}
				byte[] array = new byte[ivText.Length];
				for (int i = 0; i < bGItISJNJUbbUQEqPYm(ivText); i++)
				{
					array[i] = g9aO2TJt9Fm910JxNa5(yDHdC0JdIgQIpvF2U7g(ivText, i));
				}
				SymmetricAlgorithm symmetricAlgorithm = (SymmetricAlgorithm)NGcwqYJGHdd0fsatrej();
				symmetricAlgorithm.Mode = CipherMode.CBC;
				ICryptoTransform transform = (ICryptoTransform)dkZoGjJ7gGl3blKv2D7(symmetricAlgorithm, keyBytes, array);
				System.IO.MemoryStream memoryStream = new System.IO.MemoryStream();
				CryptoStream cryptoStream = new CryptoStream(memoryStream, transform, CryptoStreamMode.Write);
				byte[] buffer = source.ToArray();
				cryptoStream.Write(buffer, 0, buffer.Length);
				cryptoStream.FlushFinalBlock();
				byte[] result = (byte[])TEIcxjJHAM03YQAdJDy(memoryStream);
				vVYnVkJsAUGqlLe9Yba(memoryStream);
				vVYnVkJsAUGqlLe9Yba(cryptoStream);
				return result;
			}
			catch
			{
				throw;
			}
		}
	}
}
