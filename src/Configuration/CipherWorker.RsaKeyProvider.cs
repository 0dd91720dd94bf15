/*
 * Provides two nested helper classes. HardwareInfo is a set of static forwarders, each of which
 * casts its object arguments to concrete types and makes one framework or helper call, so callers
 * can work with untyped values. RsaKeyProvider is an RSA subclass that keeps its key components as
 * LargeInteger fields and does raw modular exponentiation on fixed-size blocks. A key must be
 * loaded through FromXmlString or ImportParameters before EncryptBlocks or DecryptBlocks is used,
 * and the block length those methods demand is fixed by whichever constructor ran.
 */
using System;
using System.Collections;
using System.Drawing;
using System.IO;
using System.Management;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Text;
using System.Xml;
using Bootstrap;
using Bootstrap.Resources;
using Licensing2;

namespace Configuration
{
    internal sealed partial class CipherWorker
    {
        internal partial class HardwareInfo
        {
            /// <summary>
            /// Must run before ForwardStringDecode is relied on, since both go through
            /// StringHelpers.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static void InitializeHelpers()
            {
                StringHelpers.Initialize();
            }

            /// <summary>
            /// The argument must be a string or null; any other type makes the cast throw
            /// InvalidCastException.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static object ForwardStringDecode(object value)
            {
                return StringHelpers.Decode((string)value);
            }

            /// <summary>
            /// The four flags reach BuildFlaggedStringC unchanged and in the same order; the three
            /// forwarders below pass their flags on the same way.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static object ForwardFlagsOne(bool first, bool second, bool third, bool fourth)
            {
                return BuildFlaggedStringC(first, second, third, fourth);
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static object ForwardFlagsTwo(bool first, bool second, bool third, bool fourth)
            {
                return BuildHashDerivedString(first, second, third, fourth);
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static object ForwardFlagsThree(bool first, bool second, bool third, bool fourth)
            {
                return ComposePrimaryKey(first, second, third, fourth);
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static object ForwardFlagsFour(bool first, bool second, bool third, bool fourth)
            {
                return ComposeFallbackKey(first, second, third, fourth);
            }

            /// <summary>
            /// Convert.ToByte parses a decimal string, so "255" gives 255, while "256" throws
            /// OverflowException and non-numeric text throws FormatException.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static byte ConvertToByte(object value)
            {
                return Convert.ToByte((string)value);
            }

            /// <summary>
            /// Alpha is always 255. Any channel outside 0 to 255 makes Color.FromArgb throw
            /// ArgumentException.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static Color ColorFromArgb(int red, int green, int blue)
            {
                return Color.FromArgb(red, green, blue);
            }

            /// <summary>
            /// Draws the icon at its own size, with its top-left corner at x, y.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static void DrawIconAt(object graphics, object icon, int x, int y)
            {
                ((Graphics)graphics).DrawIcon((Icon)icon, x, y);
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static object ReplaceText(object text, object oldValue, object newValue)
            {
                return ((string)text).Replace((string)oldValue, (string)newValue);
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static object TrimText(object text)
            {
                return ((string)text).Trim();
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static int GetTextLength(object text)
            {
                return ((string)text).Length;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static void InvokeLocalHelper()
            {
                Execute();
            }

            /// <summary>
            /// String == compares values ordinally, so two nulls are equal and null never equals a
            /// non-null string.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static bool StringNotEquals(object left, object right)
            {
                return (string)left != (string)right;
            }

            /// <summary>
            /// ArrayList.Contains uses Equals, so a boxed value matches an equal value that is a
            /// separate object.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static bool ListContains(object list, object item)
            {
                return ((ArrayList)list).Contains(item);
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static object GetUnicodeEncoding()
            {
                return Encoding.Unicode;
            }

            /// <summary>
            /// Returns whatever GetProcessorId yields; no encoding object is created here.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static object GetEncodingHelper()
            {
                return GetProcessorId();
            }

            /// <summary>
            /// Pair this with GetUnicodeEncoding to get UTF-16 little-endian bytes, two per
            /// character for most text.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static object EncodeText(object encoding, object text)
            {
                return ((Encoding)encoding).GetBytes((string)text);
            }

            /// <summary>
            /// Passes the byte array to AssemblyIntegrity.HashBytes and returns its result as
            /// given.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static object ConvertBytesHelper(object data)
            {
                return AssemblyIntegrity.HashBytes((byte[])data);
            }

            /// <summary>
            /// ToUpper uses the current culture, so the same input can give different text under
            /// different locales.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static object ToUpperText(object text)
            {
                return ((string)text).ToUpper();
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static object GetCryptoHelper()
            {
                return CryptoHelpers.CreateProvider();
            }

            /// <summary>
            /// The management helpers are meant to run in this order: RunManagementQuery gives the
            /// collection, this gives its enumerator, MoveNextObject advances it, GetCurrentObject
            /// reads each item, GetManagementProperty reads a named value, and DisposeObject
            /// releases what was obtained.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static object GetManagementEnumerator(object collection)
            {
                return ((ManagementObjectCollection)collection).GetEnumerator();
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static object GetManagementProperty(object managementObject, object propertyName)
            {
                // Throws ManagementException if the object has no property with that name. A
                // property that exists but has no value comes back as null.
                return ((ManagementBaseObject)managementObject)[(string)propertyName];
            }

            /// <summary>
            /// ArrayList.Add returns the index where the item was stored, so the first add into an
            /// empty list returns 0.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static int AddToList(object list, object item)
            {
                return ((ArrayList)list).Add(item);
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static bool MoveNextObject(object enumerator)
            {
                return ((ManagementObjectCollection.ManagementObjectEnumerator)enumerator).MoveNext();
            }

            /// <summary>
            /// The three helpers below return the BIOS serial, the adapter device id and the disk
            /// serial, each from its own lookup.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static object GetInstanceHelper()
            {
                return GetBiosSerial();
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static object GetSecondaryHelper()
            {
                return ReadAdapterDeviceId();
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static object GetTertiaryHelper()
            {
                return GetDiskSerial();
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static object RunManagementQuery(object searcher)
            {
                return ((ManagementObjectSearcher)searcher).Get();
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static object GetCurrentObject(object enumerator)
            {
                return ((ManagementObjectCollection.ManagementObjectEnumerator)enumerator).Current;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static bool StringEquals(object left, object right)
            {
                return (string)left == (string)right;
            }

            /// <summary>
            /// Throws IndexOutOfRangeException when index is negative or not below the string's
            /// length.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static char GetCharAt(object text, int index)
            {
                return ((string)text)[index];
            }

            /// <summary>
            /// Convert.ToChar(int) accepts 0 to 65535; for example, 65 gives 'A', and a negative
            /// value throws OverflowException.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static char ToCharFromInt(int value)
            {
                return Convert.ToChar(value);
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static void DisposeObject(object value)
            {
                ((IDisposable)value).Dispose();
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static void RunExternalTask()
            {
                ResourceLoader.EnsureHandlerRegistered();
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static void RunBackgroundTask()
            {
                Launcher.DoNothing();
            }
        }

        internal partial class RsaKeyProvider : RSA
        {
            /// <summary>
            /// The parameterless form fixes blocks at 128 bytes, which is the size of a 1024-bit
            /// modulus.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            public RsaKeyProvider()
            {
                Launcher.DoNothing();
                InitializeInstance(this);
                blockSize = 128;
            }

            /// <summary>
            /// Integer division turns bits into bytes: 2048 gives 256, and a size that is not a
            /// multiple of 8, such as 1025, rounds down to 128.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            public RsaKeyProvider(int keySize)
            {
                RunStartupCheck();
                InitializeInstance(this);
                blockSize = keySize / 8;
            }

            /// <summary>
            /// Rebuilds the whole key from XML. The reader is set to prohibit DTDs and has no
            /// resolver, so a document carrying a DTD throws instead of having entities expanded.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            public override void FromXmlString(string e)
            {
                StringReader stringReader = new StringReader(e);
                XmlTextReader xmlTextReader = new XmlTextReader(stringReader);
                xmlTextReader.DtdProcessing = DtdProcessing.Prohibit;
                xmlTextReader.XmlResolver = null;
                string elementName = string.Empty;

                // Every component is cleared first, so parts of an earlier key cannot survive when
                // the new XML holds only the public values.
                privateExponent = null;
                crtCoefficient = null;
                exponentQ = null;
                exponentP = null;
                primeQ = null;
                primeP = null;
                publicExponent = null;
                modulus = null;

                while (true)
                {
                    // MoveReaderToContent returns the type of the next content node, and that type
                    // drives the whole parse.
                    XmlNodeType xmlNodeType = MoveReaderToContent(xmlTextReader);
                    switch (xmlNodeType)
                    {
                        case XmlNodeType.Element:
                            elementName = (string)GetReaderName(xmlTextReader);
                            // The || chain stops at the first element name that matches, so each
                            // element fills at most one field. A match skips AdvanceReader and
                            // moves straight to the next node.
                            if (TryReadParameter(xmlTextReader, elementName, (string)DecodeText(1790), ref modulus) ||
                                TryReadParameter(xmlTextReader, elementName, AssemblyIntegrity.DecodeString(1808), ref publicExponent) ||
                                TryReadParameter(xmlTextReader, elementName, (string)DecodeText(1828), ref primeP) ||
                                TryReadParameter(xmlTextReader, elementName, (string)DecodeText(1834), ref primeQ) ||
                                TryReadParameter(xmlTextReader, elementName, (string)DecodeText(1840), ref exponentP) ||
                                TryReadParameter(xmlTextReader, elementName, (string)DecodeText(1848), ref exponentQ) ||
                                TryReadParameter(xmlTextReader, elementName, (string)DecodeText(1856), ref crtCoefficient) ||
                                TryReadParameter(xmlTextReader, elementName, (string)DecodeText(1876), ref privateExponent))
                            {
                                continue;
                            }

                            // An element whose name matches none of the eight components is
                            // stepped over.
                            AdvanceReader(xmlTextReader);
                            break;
                        case XmlNodeType.EndElement:
                            ConsumeEndElement(xmlTextReader);
                            break;
                        // None means the reader has no more input, which is the only normal way
                        // out of the loop.
                        case XmlNodeType.None:
                            return;
                        // Any other content node, such as text outside a component element,
                        // rejects the whole document.
                        default:
                            throw new ArgumentException();
                    }
                }
            }

            /// <summary>
            /// Modulus and Exponent are always wrapped. Each of the six private parts is set to
            /// null when the parameters leave it out, which is how a public-only key is held.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            public override void ImportParameters(RSAParameters e)
            {
                modulus = new CipherWorker.LargeInteger(e.Modulus);
                publicExponent = new CipherWorker.LargeInteger(e.Exponent);
                primeP = e.P != null
                    ? new CipherWorker.LargeInteger(e.P)
                    : null;
                primeQ = e.Q != null
                    ? new CipherWorker.LargeInteger(e.Q)
                    : null;
                exponentP = e.DP != null
                    ? new CipherWorker.LargeInteger(e.DP)
                    : null;
                exponentQ = e.DQ != null
                    ? new CipherWorker.LargeInteger(e.DQ)
                    : null;
                crtCoefficient = e.InverseQ != null
                    ? new CipherWorker.LargeInteger(e.InverseQ)
                    : null;
                privateExponent = e.D != null
                    ? new CipherWorker.LargeInteger(e.D)
                    : null;
            }

            /// <summary>
            /// When e is false, only the modulus and the public exponent are filled in.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            public override RSAParameters ExportParameters(bool e)
            {
                RSAParameters result = default;

                result.Modulus = (byte[])ToByteArray(modulus);
                result.Exponent = (byte[])ToByteArray(publicExponent);

                if (e)
                {
                    // A public-only key has no private components to export.
                    if (object.ReferenceEquals(primeP, null))
                    {
                        throw new CryptographicException();
                    }
                    // Only primeP is checked before the private parts are read, so a key that has
                    // P must have all six private parts set.
                    result.P = primeP.GetBytes();
                    result.Q = (byte[])ToByteArray(primeQ);
                    result.DP = exponentP.GetBytes();
                    result.DQ = (byte[])ToByteArray(exponentQ);
                    result.InverseQ = crtCoefficient.GetBytes();
                    result.D = (byte[])ToByteArray(privateExponent);
                }

                return result;
            }

            /// <summary>
            /// Computes value^publicExponent mod modulus on exactly one block.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            public byte[] EncryptBlocks(byte[] e)
            {
                if (e.Length != blockSize)
                {
                    throw new ArgumentException((string)DecodeText(1882));
                }

                // Checks the modulus only. An encryption that runs with publicExponent still null
                // is left to ComputeModPow to handle.
                if (AreSame(modulus, null))
                {
                    throw new ArgumentException(AssemblyIntegrity.DecodeString(1954));
                }

                CipherWorker.LargeInteger o = new CipherWorker.LargeInteger(e);
                // The block is refused when IsAtLeast returns true for it against the modulus.
                // Modular exponentiation only yields residues below the modulus, so a larger input
                // could not come back unchanged.
                if (IsAtLeast(o, modulus))
                {
                    throw new ArgumentException((string)DecodeText(1980));
                }

                o = (CipherWorker.LargeInteger)ComputeModPow(o, publicExponent, modulus);
                byte[] result = (byte[])ToByteArray(o);
                // The length of the result is set by blockSize rather than by the byte length of
                // the integer.
                return PadToBlockSize(result, blockSize);
            }

            /// <summary>
            /// Computes value^privateExponent mod modulus directly, without the CRT parts, so it
            /// only needs privateExponent and modulus.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            public byte[] DecryptBlocks(byte[] e)
            {
                if (e.Length != blockSize)
                {
                    throw new ArgumentException((string)DecodeText(1882));
                }

                // A public-only key has no private exponent, either from ImportParameters with D
                // null or from XML that leaves it out, and is refused here.
                if (object.ReferenceEquals(privateExponent, null))
                {
                    throw new ArgumentException(AssemblyIntegrity.DecodeString(2026));
                }

                CipherWorker.LargeInteger o = new CipherWorker.LargeInteger(e);
                if (IsAtLeast(o, modulus))
                {
                    throw new ArgumentException((string)DecodeText(1980));
                }

                o = o.ModPow(privateExponent, modulus);
                byte[] result = (byte[])ToByteArray(o);
                return PadToBlockSize(result, blockSize);
            }

            private static byte[] defaultKeyBytes;

            /// <summary>
            /// Set in bytes by the constructor. EncryptBlocks and DecryptBlocks require inputs of
            /// exactly this length and size their output by it.
            /// </summary>
            private int blockSize;

            /// <summary>
            /// Shared by both block methods, and used as the bound that input values are checked
            /// against.
            /// </summary>
            private CipherWorker.LargeInteger modulus;

            private CipherWorker.LargeInteger publicExponent;

            /// <summary>
            /// ExportParameters takes a null value here to mean that the key has no private part.
            /// </summary>
            private CipherWorker.LargeInteger primeP;

            private CipherWorker.LargeInteger primeQ;

            /// <summary>
            /// This field, exponentQ and crtCoefficient are only stored and exported; neither block
            /// method reads them.
            /// </summary>
            private CipherWorker.LargeInteger exponentP;

            private CipherWorker.LargeInteger exponentQ;

            private CipherWorker.LargeInteger crtCoefficient;

            /// <summary>
            /// DecryptBlocks needs this; when it is null, the provider can only encrypt.
            /// </summary>
            private CipherWorker.LargeInteger privateExponent;
        }
    }
}
