/*
 * An RSA implementation that keeps its key in BigNumber fields and performs raw modular
 * exponentiation. The public operation uses Exponent and the private operation uses D, both modulo
 * Modulus. A key arrives through FromXmlString or ImportParameters, while the constructor fixes
 * KeySizeInBytes, which every input block must match. VerifySignatureData hashes the data;
 * VerifyHashPadding then runs the signature through the public operation and checks the resulting
 * block's layout, an 18-byte prefix and a 16-byte hash. P, Q, DP, DQ and InverseQ are stored and
 * exported but are not used in either exponentiation.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Xml;

namespace Licensing {
  internal sealed partial class CryptoHelper {
    internal partial class KeyContainer : RSA {
      /// <summary>
      /// Static and shared by all instances; VerifyHashPadding compares its first 18 bytes against
      /// the block after the zero separator.
      /// </summary>
      private static byte[] DigestPrefixBytes;
      /// <summary>
      /// The block length in bytes that EncryptPkcs1Block, DecryptPkcs1Block and VerifyHashPadding
      /// require, and that their results are padded to.
      /// </summary>
      private int KeySizeInBytes;
      private BigNumber Modulus;
      private BigNumber Exponent;
      private BigNumber P;
      private BigNumber Q;
      private BigNumber DP;
      private BigNumber DQ;
      private BigNumber InverseQ;
      private BigNumber D;

      [MethodImpl(MethodImplOptions.NoInlining)] public KeyContainer() {
        InitializeInstance(this);
        // 128 bytes corresponds to a 1024-bit modulus.
        KeySizeInBytes = 128;
      }

      [MethodImpl(MethodImplOptions.NoInlining)] public KeyContainer(int keySize) {
        InitializeInstance(this);
        // Integer division, so 2048 gives 256 and 1020 gives 127.
        KeySizeInBytes = keySize / 8;
      }

      [MethodImpl(MethodImplOptions.NoInlining)] public override void FromXmlString(string xmlString) {
        StringReader stringReader = new StringReader(xmlString);
        XmlTextReader reader = new XmlTextReader(stringReader);
        // Prohibiting DTDs makes the reader throw on a document type declaration instead of
        // processing it.
        reader.DtdProcessing = DtdProcessing.Prohibit;
        // Resetting every field first means any element absent from the XML leaves its field null
        // rather than keeping a value from an earlier key.
        Modulus = Exponent = P = Q = DP = DQ = InverseQ = D = null;
        while (true) {
          XmlNodeType nodeType = reader.MoveToContent();
          switch (nodeType) {
            case XmlNodeType.Element:
              string name = (string) GetElementName(reader);
              // The element name is tried against eight names in turn, and the first match is read
              // into its field; an element matching none of them is skipped.
              if (!TryReadElement(reader, name, (string) LookupString(1790), ref Modulus)
                  && !TryReadElement(reader, name, (string) LookupString(1808), ref Exponent)
                  && !TryReadElement(reader, name, StringTable.StringTable.GetString(1828), ref P)
                  && !TryReadElement(reader, name, (string) LookupString(1834), ref Q)
                  && !TryReadElement(reader, name, (string) LookupString(1840), ref DP)
                  && !TryReadElement(reader, name, StringTable.StringTable.GetString(1848), ref DQ)
                  && !TryReadElement(reader, name, StringTable.StringTable.GetString(1856), ref InverseQ)
                  && !TryReadElement(reader, name, StringTable.StringTable.GetString(1876), ref D)) {
                SkipElement(reader);
              }
              break;
            // MoveToContent returns None at the end of input, which ends the parse.
            case XmlNodeType.None:
              return;
            case XmlNodeType.EndElement:
              ReadNext(reader);
              break;
            default:
              // Any other content node, such as text outside a recognised element, rejects the
              // input.
              throw new ArgumentException();
          }
        }
      }

      [MethodImpl(MethodImplOptions.NoInlining)] public override void ImportParameters(RSAParameters parameters) {
        Modulus = new BigNumber(parameters.Modulus);
        Exponent = new BigNumber(parameters.Exponent);
        // Private components are optional; a public-only import leaves D null, so
        // DecryptPkcs1Block then throws.
        P = !AreSame(parameters.P, null) ? new BigNumber(parameters.P) : null;
        Q = !AreSame(parameters.Q, null) ? new BigNumber(parameters.Q) : null;
        DP = !ReferenceEquals(parameters.DP, null) ? new BigNumber(parameters.DP) : null;
        DQ = !AreSame(parameters.DQ, null) ? new BigNumber(parameters.DQ) : null;
        InverseQ = !AreSame(parameters.InverseQ, null) ? new BigNumber(parameters.InverseQ) : null;
        D = !AreSame(parameters.D, null) ? new BigNumber(parameters.D) : null;
      }

      [MethodImpl(MethodImplOptions.NoInlining)] public override RSAParameters ExportParameters(bool includePrivateParameters) {
        RSAParameters parameters = default(RSAParameters);
        parameters.Modulus = (byte[]) GetBigNumberBytes(Modulus);
        parameters.Exponent = Exponent.GetBytes();
        if (includePrivateParameters) {
          parameters.P = (byte[]) GetBigNumberBytes(P);
          parameters.Q = Q.GetBytes();
          parameters.DP = (byte[]) GetBigNumberBytes(DP);
          parameters.DQ = (byte[]) GetBigNumberBytes(DQ);
          parameters.InverseQ = (byte[]) GetBigNumberBytes(InverseQ);
          parameters.D = (byte[]) GetBigNumberBytes(D);
        }
        return parameters;
      }

      [MethodImpl(MethodImplOptions.NoInlining)] public byte[] EncryptPkcs1Block(byte[] block) {
        if (block.Length != KeySizeInBytes) {
          throw new ArgumentException((string) LookupString(1882));
        }
        if (AreSame(Modulus, null)) {
          throw new ArgumentException((string) LookupString(1954));
        }
        BigNumber value = new BigNumber(block);
        if (ExceedsModulus(value, Modulus)) {
          throw new ArgumentException((string) LookupString(1980));
        }
        // Public operation: value to the power Exponent, modulo Modulus.
        value = (BigNumber) ModPow(value, Exponent, Modulus);
        byte[] bytes = (byte[]) GetBigNumberBytes(value);
        // Restores the fixed block length, so leading zero bytes of the result count toward the
        // KeySizeInBytes length.
        return PadToLength(bytes, KeySizeInBytes);
      }

      [MethodImpl(MethodImplOptions.NoInlining)] public byte[] DecryptPkcs1Block(byte[] block) {
        if (block.Length != KeySizeInBytes) {
          throw new ArgumentException(StringTable.StringTable.GetString(1882));
        }
        if (AreSame(D, null)) {
          throw new ArgumentException((string) LookupString(2026));
        }
        BigNumber value = new BigNumber(block);
        if (ExceedsModulus(value, Modulus)) {
          throw new ArgumentException((string) LookupString(1980));
        }
        // Private operation using D and Modulus alone, not the CRT components.
        value = (BigNumber) ModPow(value, D, Modulus);
        byte[] bytes = (byte[]) GetBigNumberBytes(value);
        return PadToLength(bytes, KeySizeInBytes);
      }

      [MethodImpl(MethodImplOptions.NoInlining)] public bool VerifyHashPadding(byte[] hash, byte[] signature) {
        int signatureLength = signature.Length;
        if (signatureLength != KeySizeInBytes) {
          return false;
        }
        byte[] block = EncryptPkcs1Block(signature);
        if (block[0] != 0) {
          return false;
        }
        if (block[1] != 1) {
          return false;
        }
        int blockLength = block.Length;
        int index = 2;
        // For a 128-byte block the layout must be 00 01, then 0xFF bytes from index 2 up to a zero
        // separator at index 93, then 34 bytes.
        while (index < blockLength - 1) {
          byte current = block[index];
          if (current == 0) {
            index++;
            // The 34 bytes after the separator are the 18-byte prefix followed by the 16-byte
            // hash.
            if (blockLength - index != 34) {
              return false;
            }
            if (block[index + 13] != 5) {
              return false;
            }
            // Byte 13 of the prefix region must be 5 and is then zeroed, so it matches only if
            // DigestPrefixBytes holds 0 at that position.
            block[index + 13] = 0;
            if (!RangesEqual(block, index, DigestPrefixBytes, 0, 18)) {
              return false;
            }
            return RangesEqual(block, index + 18, hash, 0, 16);
          }
          // Every byte between index 2 and the separator must be 0xFF; if no zero byte is found
          // before the last byte, the loop ends and the method returns false.
          if (current != 255) {
            return false;
          }
          index++;
        }
        return false;
      }

      [MethodImpl(MethodImplOptions.NoInlining)] public bool VerifySignatureData(byte[] data, byte[] signature) {
        byte[] hash = (byte[]) ComputeDigest(data);
        return VerifyHashPadding(hash, signature);
      }

      /// <summary>
      /// The RSA overrides map straight onto the raw block operations, with no padding added or
      /// removed.
      /// </summary>
      [MethodImpl(MethodImplOptions.NoInlining)] public override byte[] EncryptValue(byte[] rgb) {
        return EncryptPkcs1Block(rgb);
      }

      [MethodImpl(MethodImplOptions.NoInlining)] public override byte[] DecryptValue(byte[] rgb) {
        return DecryptPkcs1Block(rgb);
      }
    }
  }
}
