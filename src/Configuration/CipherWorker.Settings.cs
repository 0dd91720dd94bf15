/*
 * Groups helper types nested in CipherWorker. HashProvider and SettingsTable provide thin
 * wrappers, typed as object, over base64, key XML, file, stream and Hashtable calls. Each wrapper
 * casts its arguments, so a wrong type fails with InvalidCastException. StringHelpers builds a
 * 256-entry lookup table once from a polynomial, then computes a four-byte table-driven CRC over
 * bytes or encoded text; the table must be built before any hash, or ComputeHash throws.
 * ConfigSource holds INI-style content as a list of raw leading lines plus a list of sections:
 * ParseLine fills both from an IniLine reader, and WriteTo and Save emit them back in that order.
 */
using System;
using System.Collections;
using System.CodeDom.Compiler;
using System.Runtime.Remoting;
using System.Runtime.CompilerServices;
using System.Security.Cryptography.X509Certificates;
using System.Text.RegularExpressions;
using Microsoft.CSharp;
using System.Collections.Generic;
using System.ServiceModel;
using System.Windows.Forms;
using System.Linq;
using System.Text;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Xml.Serialization;
using Bootstrap;
using Bootstrap.Resources;
using Licensing2;
using System.Security.Cryptography;
namespace Configuration
{
    internal sealed partial class CipherWorker
    {

        #region Class HashProvider

        internal sealed partial class HashProvider
        {

            #region Methods

            /// <summary>
            /// Throws FormatException when the text is not valid base64; the decoded byte array is
            /// returned as object.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static object DecodeBase64(object text)
            {
                return Convert.FromBase64String((string)text);
            }
            /// <summary>
            /// Loads key parameters from an XML string into the given algorithm instance, replacing
            /// the key it held.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static void ImportKeyXml(object algorithm,object xml)
            {
                ((AsymmetricAlgorithm)algorithm).FromXmlString((string)xml);
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static int StringLength(object text)
            {
                return ((string)text).Length;
            }
            /// <summary>
            /// With includePrivateParameters false only the public part of the key is exported;
            /// true also emits the private parameters, which the key must then contain.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static object ExportKeyXml(object algorithm,bool includePrivateParameters)
            {
                return ((AsymmetricAlgorithm)algorithm).ToXmlString(includePrivateParameters);
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static void DisposeObject(object target)
            {
                ((IDisposable)target).Dispose();
            }
            /// <summary>
            /// Compares strings by value, so two null references are equal and a null never equals
            /// a non-null string.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static bool StringEquals(object left,object right)
            {
                return (string)left == (string)right;
            }
            /// <summary>
            /// Parses decimal text into a byte: values above 255 raise OverflowException,
            /// non-numeric text raises FormatException, and a null string yields 0.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static byte ParseByte(object text)
            {
                return Convert.ToByte((string)text);
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static object EncodeBase64(object data)
            {
                return Convert.ToBase64String((byte[])data);
            }
            /// <summary>
            /// Returns the string that AssemblyIntegrity.DecodeString gives for the id, not a boxed
            /// integer.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static object BoxInt(int id)
            {
                return AssemblyIntegrity.DecodeString(id);
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static object ConcatThree(object first,object second,object third)
            {
                return (string)first + (string)second + (string)third;
            }
            /// <summary>
            /// Returns the FileStream opened with the given mode, access and sharing; the caller
            /// owns it and must dispose it, for example through DisposeObject.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static object OpenFile(object path,FileMode mode,FileAccess access,FileShare share)
            {
                return File.Open((string)path,mode,access,share);
            }
            /// <summary>
            /// Returns the number of bytes actually read, which can be less than count; 0 means the
            /// end of the stream.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static int ReadStream(object stream,object buffer,int offset,int count)
            {
                return ((Stream)stream).Read((byte[])buffer,offset,count);
            }
            /// <summary>
            /// Passes the data and signature arrays to the provider's VerifyData and returns its
            /// answer unchanged.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static bool VerifySignature(object provider,object data,object signature)
            {
                return ((CipherWorker.RsaKeyProvider)provider).VerifyData((byte[])data,(byte[])signature);
            }
            /// <summary>
            /// Runs the same handler registration that StringHelpers and SettingsTable run from
            /// their static constructors.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static void EnsureInitialized()
            {
                ResourceLoader.EnsureHandlerRegistered();
            }

            #endregion

        }

        #endregion

        #region Class StringHelpers

        /// <summary>
        /// Keeps one process-wide CRC table in static state that every hash reads, so the first
        /// InitializeTable call that builds the table fixes the polynomial for all later hashes.
        /// </summary>
        internal sealed class StringHelpers
        {

            #region Static Constructors

            /// <summary>
            /// Allocates the table and stores a default polynomial but leaves initialized false, so
            /// the table stays all zeros and ComputeHash refuses to run until InitializeTable or
            /// InitializeDefault is called.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            static StringHelpers()
            {
                InvokeExternal();
                EnsureSetup();
                crcTable = new uint[256];
                polynomialValue = 3988292384u;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            private StringHelpers()
            {
                EnsureSetup();
            }
            #endregion

            #region Fields

            /// <summary>
            /// Indexed by a byte value from 0 to 255; entry i holds the result of eight shift steps
            /// applied to i.
            /// </summary>
            private static uint[] crcTable;
            private static uint polynomialValue;
            /// <summary>
            /// Set once the table is filled and never reset, so any later InitializeTable call
            /// returns without effect.
            /// </summary>
            private static bool initialized;

            #endregion

            #region Static Properties

            [MethodImpl(MethodImplOptions.NoInlining)]
            static public bool IsInitialized() { return initialized; }
            [CLSCompliant(false)]
            public static uint Polynomial { [MethodImpl(MethodImplOptions.NoInlining)] get { return polynomialValue; } }

            #endregion

            #region Methods

            /// <summary>
            /// Builds each entry by shifting the index right eight times, xoring in the polynomial
            /// whenever the bit shifted out was 1; index 0 never has a set bit, so entry 0 stays 0.
            /// If the table is already built the call returns early and ignores its argument, so
            /// Polynomial keeps the first value used.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            [CLSCompliant(false)]
            public static void InitializeTable(uint polynomial)
            {
                if (initialized)
                {
                    return;
                }

                polynomialValue = polynomial;
                for (uint index = 0u; index < 256u; index++)
                {
                    uint value = index;
                    for (uint bit = 8u; bit > 0u; bit--)
                    {
                        if ((value & 1u) == 0u)
                        {
                            value >>= 1;
                        }
                        else
                        {
                            value = value >> 1 ^ polynomialValue;
                        }
                    }
                    crcTable[index] = value;
                }

                initialized = true;
            }
            /// <summary>
            /// Reinterprets the int's bits as a uint through a byte-array round trip, so -1 becomes
            /// 4294967295, then passes that to AddUInt32, which acts only while the table is still
            /// unbuilt.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            public static void AddInt32(int value)
            {
                byte[] bytes = (byte[])IntToBytes(value);
                uint converted = BytesToUInt32(bytes,0);
                AddUInt32(converted);
            }
            /// <summary>
            /// Keeps only the low 32 bits, so for 0x100000005 the value passed on is 5.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            public static void AddInt64(long value)
            {
                uint low = (uint)(value & 4294967295L);
                AddUInt32(low);
            }
            /// <summary>
            /// Builds the table with the same polynomial value that the static constructor stores.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            public static void InitializeDefault()
            {
                InitializeTable(3988292384u);
            }
            /// <summary>
            /// The running value starts at all ones. Each byte replaces it with the value shifted
            /// right eight bits, xored with the table entry picked by the low byte of (byte xor
            /// value), and a final xor with all ones gives the result. For an empty array the loop
            /// never runs, so the result is 0 and four zero bytes come back. BitConverter supplies
            /// the bytes, so their order follows the platform's byte order.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            public static byte[] ComputeHash(byte[] data)
            {
                if (!initialized)
                {
                    throw new InvalidOperationException((string)LookupString(2476));
                }

                uint length = (uint)data.Length;
                uint crc = uint.MaxValue;
                for (uint index = 0u; index < length; index++)
                {
                    // Because & binds tighter than ^, the index is data[index] ^ (crc & 255); both
                    // operands are below 256, so the index always stays inside the table.
                    crc = crc >> 8 ^ crcTable[data[index] ^ crc & 255u];
                }

                uint result = crc ^ uint.MaxValue;
                return (byte[])UInt32ToBytes(result);
            }
            /// <summary>
            /// Encoding.ASCII turns characters outside ASCII into '?' before hashing, so such texts
            /// can hash alike.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            public static byte[] ComputeAsciiHash(string text)
            {
                return ComputeTextHash(text, Encoding.ASCII);
            }

            /// <summary>
            /// EncodeText routes to ComputeTextHash, so the bytes formatted here are the four hash
            /// bytes of the ASCII-encoded value, not the text itself. Each byte is formatted with
            /// the format string from LookupString(996) and appended in order.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            public static string ComputeHexHash(string value)
            {
                string text = "";
                byte[] buffer = (byte[])EncodeText(value, GetAsciiEncoding());
                for (int index = 0; index < buffer.Length; index++)
                {
                    text += buffer[index].ToString((string)LookupString(996));
                }
                return text;
            }

            /// <summary>
            /// A null text or encoding throws before hashing, and ComputeHash throws
            /// InvalidOperationException when the table is not built yet.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            public static byte[] ComputeTextHash(string text, Encoding encoding)
            {
                byte[] bytes = encoding.GetBytes(text);
                return (byte[])HashBytes(bytes);
            }

            #endregion

            #region Extern Methods

            /// <summary>
            /// Forwards to Launcher.DoNothing and is called from both the static and the instance
            /// constructor.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static void EnsureSetup()
            {
                Launcher.DoNothing();
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static void InvokeExternal()
            {
                ResourceLoader.EnsureHandlerRegistered();
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static object IntToBytes(int value)
            {
                return BitConverter.GetBytes(value);
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static uint BytesToUInt32(object bytes,int startIndex)
            {
                return BitConverter.ToUInt32((byte[])bytes,startIndex);
            }

            /// <summary>
            /// Treats the value as a polynomial for InitializeTable, so it changes nothing once the
            /// table is built.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static void AddUInt32(uint value)
            {
                InitializeTable(value);
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static object LookupString(int id)
            {
                return AssemblyIntegrity.DecodeString(id);
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static object UInt32ToBytes(uint value)
            {
                return BitConverter.GetBytes(value);
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static object GetAsciiEncoding()
            {
                return Encoding.ASCII;
            }
            /// <summary>
            /// Returns the CRC hash of the text under the given encoding rather than its encoded
            /// bytes.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static object EncodeText(object text,object encoding)
            {
                return ComputeTextHash((string)text,(Encoding)encoding);
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static object HashBytes(object data)
            {
                return ComputeHash((byte[])data);
            }

            #endregion

        }

        #endregion

        #region Class SettingsTable

        /// <summary>
        /// Read-only string view over a Hashtable; lookups go through GetValue, so a missing key
        /// gives null instead of an exception.
        /// </summary>
        internal sealed class SettingsTable
        {

            #region Static Constructors

            [MethodImpl(MethodImplOptions.NoInlining)]
            static SettingsTable()
            {
                ResourceLoader.EnsureHandlerRegistered();
            }
            #endregion

            #region Properties

            /// <summary>
            /// Casts the stored object to string, so a value of another type throws
            /// InvalidCastException.
            /// </summary>
            public string this[string key] { [MethodImpl(MethodImplOptions.NoInlining)] get { return (string)GetValue(entries,key); } }

            #endregion

            #region Fields

            private Hashtable entries;

            #endregion

            #region Extern Methods

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static object BoxInt(int id)
            {
                return AssemblyIntegrity.DecodeString(id);
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static bool ContainsKey(object table,object key)
            {
                return ((Hashtable)table).Contains(key);
            }
            /// <summary>
            /// Replaces every match of the regex in the input with the replacement text.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static object RegexReplace(object regex,object input,object replacement)
            {
                return ((Regex)regex).Replace((string)input,(string)replacement);
            }
            /// <summary>
            /// Hashtable.Add throws ArgumentException when the key is already present and
            /// ArgumentNullException for a null key.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static void AddEntry(object table,object key,object value)
            {
                ((Hashtable)table).Add(key,value);
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static object GetValue(object table,object key)
            {
                return ((Hashtable)table)[key];
            }

            #endregion

        }

        #endregion

        #region Class ConfigSource

        internal sealed partial class ConfigSource
        {

            #region Constructors

            /// <summary>
            /// Delegates to the two-argument constructor with the default ReadOptions value.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            public ConfigSource(TextReader reader) : this(reader,default(ReadOptions))
            {
                Launcher.DoNothing();
            }
            #endregion

            #region Properties

            [MethodImpl(MethodImplOptions.NoInlining)]
            public IReportSink Sections() { return sections; }

            #endregion

            #region Fields

            /// <summary>
            /// Sections in the order their last header appeared; ParseLine appends to it and
            /// WriteTo walks it by index.
            /// </summary>
            private IReportSink sections;
            /// <summary>
            /// Comment and key lines seen before the first section header, stored as raw text and
            /// written back first.
            /// </summary>
            private ArrayList pendingLines;

            #endregion

            #region Methods

            /// <summary>
            /// Emits the leading raw lines, then each section's header with its name and comment,
            /// followed by its entries. Comment entries go out as their raw line text and keys
            /// through WriteSetting with value and comment; entries of any other kind are not
            /// written. The writer is flushed at the end, and the caller keeps ownership of output.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            public void WriteTo(TextWriter output)
            {
                SectionWriter writer = new SectionWriter(output);
                SettingEntry entry = null;
                ConfigWriter section = null;
                IEnumerator enumerator = (IEnumerator)GetLineEnumerator(pendingLines);

                // Disposes the enumerator in finally when it is disposable, as a foreach loop
                // would.
                try
                {
                    while (MoveNext(enumerator))
                    {
                        string line = (string)enumerator.Current;
                        WriteRawLine(writer,line);
                    }
                }
                finally
                {
                    IDisposable disposable = enumerator as IDisposable;
                    if (disposable != null)
                    {
                        disposable.Dispose();
                    }
                }

                for (int sectionIndex = 0; sectionIndex < sections.Count; sectionIndex++)
                {
                    section = sections.GetSection(sectionIndex);
                    WriteSectionHeader(writer,GetSectionName(section),GetSectionComment(section));

                    for (int entryIndex = 0; entryIndex < GetEntryCount(section); entryIndex++)
                    {
                        entry = section.GetEntry(entryIndex);
                        switch (GetEntryKind(entry))
                        {
                            case EntryKind.Comment:
                            WriteRawLine(writer,entry.GetLineText());
                            break;

                            case EntryKind.Key:
                            writer.WriteSetting(entry.Name,(string)GetEntryValue(entry),(string)GetEntryComment(entry));
                            break;
                        }
                    }
                }

                FlushWriter(writer);
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            public void Save(string path)
            {
                // The StreamWriter creates or overwrites the file, and CloseWriter runs in finally
                // so the file is released even when WriteTo throws.
                StreamWriter writer = new StreamWriter(path);
                try
                {
                    WriteTo(writer);
                }
                finally
                {
                    CloseWriter(writer);
                }
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            private void ParseLine(IniLine line)
            {
                // Comments must come back from the reader so they can be kept and written out
                // again by WriteTo.
                line.SetSkipComments(false);
                // Stays false until the first header and decides whether comments and keys go to
                // pendingLines or to the current section.
                bool inSection = false;
                ConfigWriter section = null;

                try
                {
                    while (ReadNext(line))
                    {
                        EntryKind kind = GetLineKind(line);
                        switch (kind)
                        {
                            case EntryKind.Comment:
                            if (inSection)
                            {
                                section.AddComment(line.GetComment());
                            }
                            else
                            {
                                pendingLines.Add(GetRawText(line));
                            }
                            break;

                            case EntryKind.Key:
                            // A key before the first header has no section, so it is kept as a raw
                            // leading line like a comment.
                            if (inSection)
                            {
                                AddSetting(section,GetLineName(line),line.GetValue(),line.GetComment());
                            }
                            else
                            {
                                pendingLines.Add(GetRawText(line));
                            }
                            break;

                            case EntryKind.Section:
                            inSection = true;
                            // A repeated header drops the earlier section with all its entries and
                            // appends a new one at the end, so for [a] x=1 then [a] y=2 only
                            // section a holding y=2 remains.
                            if (FindSection(sections,GetLineName(line)) != null)
                            {
                                RemoveSection(sections,GetLineName(line));
                            }
                            section = new ConfigWriter((string)GetLineName(line),line.GetComment());
                            AddSection(sections,section);
                            break;
                        }
                    }
                }
                finally
                {
                    // Closes the reader even when parsing throws, leaving whatever was read so far
                    // in pendingLines and sections.
                    CloseReader(line);
                }
            }

            #endregion

        }

        #endregion
    }
}
