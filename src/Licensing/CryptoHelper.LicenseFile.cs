/*
 * Loads license data that is stored encrypted, either from a file or from a byte array. The bytes
 * go through CryptoHelper.DecryptStream, are copied into a new MemoryStream rewound to zero, and
 * are wrapped in a CipherStream from which the fields are read. In enabled mode, UnpackAndVerify
 * checks a signature over an embedded payload against the owner's key pair, and on success calls
 * itself with enabled false to load that payload. A failed check, or any exception caught by the
 * wrapper methods, releases the current key and replaces KeyPair with a new ByteTable. When the
 * source is a file, each non-empty string field among six is passed through ResolveBasePath
 * together with the file path.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;

namespace Licensing;

internal sealed partial class CryptoHelper
{
	internal sealed partial class LicenseData
	{
		/// <summary>
		/// Reads the whole file, decrypts it and reads the fields, then rewrites six fields against
		/// the file's path.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public void LoadEncryptedFile(string path)
		{
			FileStream fileStream = new FileStream(path, FileMode.Open, FileAccess.Read);
			fileStream.Position = 0L;
			byte[] array = new byte[fileStream.Length];
			fileStream.Read(array, 0, array.Length);
			fileStream.Close();

			MemoryStream memoryStream = new MemoryStream();
			memoryStream.Write(array, 0, array.Length);
			CryptoHelper cryptoHelper = new CryptoHelper();
			byte[] decrypted = cryptoHelper.DecryptStream(memoryStream, true);

			MemoryStream memoryStream2 = new MemoryStream(decrypted.Length);
			memoryStream2.Position = 0L;
			memoryStream2.Write(decrypted, 0, decrypted.Length);
			// The write leaves the position at the end, so it is rewound to make the CipherStream
			// read the decrypted bytes from the start.
			memoryStream2.Position = 0L;
			CipherStream cipherStream = new CipherStream(memoryStream2);
			memoryStream2.Close();

			ReadLicenseFields(cipherStream);

			// Fields that are empty stay unchanged, and each of the six must be non-null because
			// .Length is read.
			if (ContentText.Length > 0)
			{
				ContentText = ResolveBasePath(path, ContentText);
			}
			if (Prefix2.Length > 0)
			{
				Prefix2 = ResolveBasePath(path, Prefix2);
			}
			if (Author.Length > 0)
			{
				Author = ResolveBasePath(path, Author);
			}
			if (Description.Length > 0)
			{
				Description = ResolveBasePath(path, Description);
			}
			if (CertificateText.Length > 0)
			{
				CertificateText = ResolveBasePath(path, CertificateText);
			}
			if (Content.Length > 0)
			{
				Content = ResolveBasePath(path, Content);
			}
		}

		/// <summary>
		/// Does the same decrypt and read as LoadEncryptedFile, but with no ResolveBasePath step
		/// because there is no file path.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public void DecryptBytes(byte[] data)
		{
			MemoryStream memoryStream = new MemoryStream();
			memoryStream.Write(data, 0, data.Length);
			CryptoHelper cryptoHelper = new CryptoHelper();
			byte[] decrypted = cryptoHelper.DecryptStream(memoryStream, true);

			MemoryStream memoryStream2 = new MemoryStream(decrypted.Length);
			memoryStream2.Position = 0L;
			memoryStream2.Write(decrypted, 0, decrypted.Length);
			memoryStream2.Position = 0L;
			CipherStream cipherStream = new CipherStream(memoryStream2);
			memoryStream2.Close();

			ReadLicenseFields(cipherStream);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void UnpackAndVerify(byte[] data, bool enabled, LicenseData owner)
		{
			// The disabled branch decrypts and calls LoadLicense with no signature check. The
			// recursive call after a successful verification lands here.
			if (!enabled)
			{
				MemoryStream input = new MemoryStream();
				input.Write(data, 0, data.Length);
				CryptoHelper helper = new CryptoHelper();
				byte[] decrypted = helper.DecryptStream(input, true);

				MemoryStream buffer = new MemoryStream(decrypted.Length);
				buffer.Position = 0L;
				buffer.Write(decrypted, 0, decrypted.Length);
				buffer.Position = 0L;
				CipherStream licenseStream = new CipherStream(buffer);
				buffer.Close();

				LoadLicense(licenseStream);
				IsEnabled = enabled;
				return;
			}

			MemoryStream memoryStream = new MemoryStream();
			memoryStream.Write(data, 0, data.Length);
			CryptoHelper cryptoHelper = new CryptoHelper();
			byte[] array = cryptoHelper.DecryptStream(memoryStream, true);

			MemoryStream memoryStream2 = new MemoryStream(array.Length);
			memoryStream2.Position = 0L;
			memoryStream2.Write(array, 0, array.Length);
			memoryStream2.Position = 0L;
			CipherStream cipherStream = new CipherStream(memoryStream2);
			memoryStream2.Close();

			// Takes a node from the decrypted stream's properties and extracts the signed payload
			// bytes and a Base64 signature from it.
			ConfigNode configNode = (ConfigNode)exuXguozvv80DZYH3gG(cipherStream.Properties(), CryptoHost.Lookup.yLaqVAZqY(12142));
			byte[] signedData = (byte[])JsddnJOo1slNtteysw3(C1hhpOopL2eQSwksFgP(configNode, CryptoHost.Lookup.yLaqVAZqY(12190)));
			// A malformed Base64 value throws FormatException, which propagates to callers such as
			// ReadAndUnpackFile and UnpackSafely.
			byte[] signature = Convert.FromBase64String(configNode.mYmtQKLgrb((string)CryptoHost.Lookup.yLaqVAZqY(12220)));

			// Verification uses owner.KeyPair, so the owner and its key pair must be non-null.
			if (ByteTable.VerifySignature(owner.KeyPair.GetKeyContainer(), signedData, signature))
			{
				UnpackAndVerify(signedData, false, owner);
			}
			else
			{
				// The old key is cleared before the reference is replaced, so its algorithm object
				// is released.
				if (KeyPair != null && KeyPair.GetKeyContainer() != null)
				{
					ReleaseKey(KeyPair.GetKeyContainer());
				}
				KeyPair = new ByteTable();
			}
			// Runs after both outcomes, so IsEnabled reflects the argument even when verification
			// fails.
			IsEnabled = enabled;
		}

		/// <summary>
		/// The returned stream is left open at position zero, and the caller owns it.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public CipherStream CreateCipherStream(byte[] data)
		{
			MemoryStream inputStream = new MemoryStream();
			inputStream.Write(data, 0, data.Length);
			CryptoHelper cryptoHelper = new CryptoHelper();
			byte[] buffer = cryptoHelper.DecryptStream(inputStream, true);

			MemoryStream memoryStream = new MemoryStream(buffer.Length);
			memoryStream.Position = 0L;
			memoryStream.Write(buffer, 0, buffer.Length);
			memoryStream.Position = 0L;
			return new CipherStream(memoryStream);
		}

		/// <summary>
		/// Any exception, such as a missing file, a decryption error or a parse error, resets the
		/// key pair instead of propagating.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public void ReadAndUnpackFile(string path, bool enabled, LicenseData owner)
		{
			try
			{
				FileStream inputStream = new FileStream(path, FileMode.Open, FileAccess.Read);
				inputStream.Position = 0L;
				byte[] buffer = new byte[inputStream.Length];
				inputStream.Read(buffer, 0, buffer.Length);
				inputStream.Close();
				UnpackAndVerify(buffer, enabled, owner);
			}
			catch
			{
				if (KeyPair != null && KeyPair.GetKeyContainer() != null)
				{
					ReleaseKey(KeyPair.GetKeyContainer());
				}
				KeyPair = new ByteTable();
			}
		}

		/// <summary>
		/// Applies the same key reset as ReadAndUnpackFile to bytes already in memory.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public void UnpackSafely(byte[] data, bool enabled, LicenseData owner)
		{
			try
			{
				UnpackAndVerify(data, enabled, owner);
			}
			catch
			{
				if (KeyPair != null && KeyPair.GetKeyContainer() != null)
				{
					ReleaseKey(KeyPair.GetKeyContainer());
				}
				KeyPair = new ByteTable();
			}
		}

		/// <summary>
		/// Only reads and decrypts the file; no fields are read and no paths are resolved.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public CipherStream ReadCipherFile(string path)
		{
			FileStream fileStream = new FileStream(path, FileMode.Open, FileAccess.Read);
			fileStream.Position = 0L;
			byte[] buffer = new byte[fileStream.Length];
			fileStream.Read(buffer, 0, buffer.Length);
			fileStream.Close();
			return CreateCipherStream(buffer);
		}

		/// <summary>
		/// Builds the CipherStream from the path directly, with no DecryptStream step, then
		/// resolves the same six fields.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public void ResolvePaths(string path)
		{
			ReadLicenseFields(new CipherStream(path));

			if (ContentText.Length > 0)
			{
				ContentText = ResolveBasePath(path, ContentText);
			}
			if (Prefix2.Length > 0)
			{
				Prefix2 = ResolveBasePath(path, Prefix2);
			}
			if (Author.Length > 0)
			{
				Author = ResolveBasePath(path, Author);
			}
			if (Description.Length > 0)
			{
				Description = ResolveBasePath(path, Description);
			}
			if (CertificateText.Length > 0)
			{
				CertificateText = ResolveBasePath(path, CertificateText);
			}
			if (Content.Length > 0)
			{
				Content = ResolveBasePath(path, Content);
			}
		}

		/// <summary>
		/// Throws InvalidCastException if the key is not an AsymmetricAlgorithm; otherwise Clear
		/// releases the algorithm's resources.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static void ReleaseKey(object key)
		{
			((AsymmetricAlgorithm)key).Clear();
		}
	}
}
