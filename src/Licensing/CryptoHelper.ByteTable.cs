/*
 * Reads a storage device serial number through a Windows device property query, and keeps a
 * 32-byte key together with an XML key text. The key can be generated at random, loaded from a
 * file or string, and written back out. DiskControl.ReadSerialNumber walks numbered device paths,
 * copies each query result into a 1024-byte unmanaged buffer, and returns the first non-empty
 * serial or a resource-string fallback. ByteTable holds keyBytes, keyXml, a lazily created
 * KeyContainer and an isLoaded flag: LoadFromFile and ParseKeyString fill them, and SaveToFile,
 * ToString and ToSerializedString emit base64 key bytes, resource string 2460 and XML. Most
 * members swallow exceptions, so failures leave fields at earlier or default values.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
#pragma warning disable 1591
namespace Licensing
{
    internal sealed partial class CryptoHelper
    {
        internal partial class DiskControl
        {
            /// <summary>
            /// Tries up to 16 devices and returns the first serial with at least one character. An
            /// exception anywhere in the loop skips the remaining indexes and lands on the fallback
            /// return at the end.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static string ReadSerialNumber()
            {
                string devicePath = null;
                IntPtr handle = IntPtr.Zero;
                try
                {
                    // The path is resource string 2376 with the decimal index appended, so index 3
                    // gives that prefix followed by "3".
                    for (int index = 0; index < 16; ++index)
                    {
                        devicePath = (string)ConcatStrings(GetResourceString(2376), index.ToString());
                        // On platforms other than Win32NT, the fixed path from resource 2414 is
                        // opened instead of devicePath, so every iteration there targets the same
                        // name.
                        if (GetPlatform(GetOsVersion()) != PlatformID.Win32NT)
                        {
                            handle = CreateFile(
                              (string)GetResourceString(2414),
                              0,
                              0,
                              IntPtr.Zero,
                              1,
                              0,
                              IntPtr.Zero);
                        }
                        else
                        {
                            handle = CreateFile(
                              devicePath,
                              0,
                              3,
                              IntPtr.Zero,
                              3,
                              0,
                              IntPtr.Zero);
                        }
                        // A handle value of -1 marks a failed open; the query is skipped and the
                        // loop moves to the next index.
                        if (HandleToInt(handle) != -1)
                        {
                            DeviceQueryBuffer query = default(DeviceQueryBuffer);
                            query.Mode = QueryMode.DeviceProperty;
                            query.Flags = QueryFlags.StandardQuery;
                            // The same size is used for the allocation and as the input length
                            // passed to DeviceIoControl, so the two always agree.
                            uint querySize = (uint)GetStructSize(typeof(DeviceQueryBuffer));
                            IntPtr queryBuffer = Marshal.AllocHGlobal((int)querySize);
                            WriteStructure(query, queryBuffer, true);
                            // The 1024 bytes allocated here match the output length of 1024U given
                            // to DeviceIoControl below.
                            IntPtr outBuffer = AllocateMemory(1024);
                            uint bytesReturned = 0;
                            if (DeviceIoControl(handle, 2954240U, queryBuffer, querySize, outBuffer, 1024U, ref bytesReturned, IntPtr.Zero))
                            {
                                // The fixed header is read from the start of the output buffer,
                                // while the serial text lives elsewhere in the same buffer at
                                // SerialNumberOffset.
                                DeviceDescriptor descriptor = (DeviceDescriptor)ReadStructure(outBuffer, typeof(DeviceDescriptor));
                                // The offset is relative to the buffer start. For example, a base
                                // of 0x1000 and an offset of 0x40 read the ANSI text at 0x1040 up
                                // to its terminating zero byte.
                                long baseAddress = outBuffer.ToInt64();
                                string serial = string.Empty;
                                // An offset of zero means the device reported no serial, so serial
                                // stays empty and the search continues.
                                if (descriptor.SerialNumberOffset != 0)
                                    serial = (string)PointerToAnsiString(LongToPointer(baseAddress + descriptor.SerialNumberOffset));
                                if (serial != null && serial.Length > 0)
                                {
                                    // This early return leaves the loop, so both buffers and the
                                    // handle must be released here rather than by the shared
                                    // cleanup below.
                                    FreeMemory(outBuffer);
                                    Marshal.FreeHGlobal(queryBuffer);
                                    CloseHandle(handle);
                                    return serial;
                                }
                            }
                            // Reached when the query fails or the serial is empty; both buffers
                            // are freed before the handle is closed and the next index is tried.
                            FreeMemory(outBuffer);
                            FreeMemory(queryBuffer);
                        }
                        CloseHandle(handle);
                    }
                }
                catch
                {
                }
                // Returned when no device produced a serial or when any step threw.
                return (string)GetResourceString(2442);
            }

            /// <summary>
            /// Looks text up by numeric id in CryptoHost.Lookup; callers cast the object result to
            /// string.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static object GetResourceString(int id)
            {
                return CryptoHost.Lookup.GetString(id);
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static object ConcatStrings(object first, object second)
            {
                return string.Concat((string)first, (string)second);
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static object GetOsVersion()
            {
                return Environment.OSVersion;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static PlatformID GetPlatform(object osVersion)
            {
                return ((OperatingSystem)osVersion).Platform;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static int HandleToInt(IntPtr handle)
            {
                return (int)handle;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static int GetStructSize(Type type)
            {
                return Marshal.SizeOf(type);
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static void WriteStructure(object structure, IntPtr pointer, bool deleteOld)
            {
                Marshal.StructureToPtr(structure, pointer, deleteOld);
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static IntPtr AllocateMemory(int size)
            {
                return Marshal.AllocHGlobal(size);
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static object ReadStructure(IntPtr pointer, Type type)
            {
                return Marshal.PtrToStructure(pointer, type);
            }

            /// <summary>
            /// Turns the base-plus-offset sum computed in ReadSerialNumber back into a pointer for
            /// the string read.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static IntPtr LongToPointer(long value)
            {
                return (IntPtr)value;
            }

            /// <summary>
            /// Reads single-byte characters from the pointer up to the first zero byte.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static object PointerToAnsiString(IntPtr pointer)
            {
                return Marshal.PtrToStringAnsi(pointer);
            }

            /// <summary>
            /// Releases memory obtained from AllocHGlobal, matching the direct Marshal.FreeHGlobal
            /// call used on the success path.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static void FreeMemory(IntPtr pointer)
            {
                Marshal.FreeHGlobal(pointer);
            }
        }

        internal sealed partial class ByteTable
        {
            /// <summary>
            /// Reached through GetKeyContainer, which creates it on first use if it is still null.
            /// </summary>
            private KeyContainer keyContainer;
            /// <summary>
            /// Normally 32 bytes; it is an empty array if construction fails, and the base64 text
            /// forms can give any length.
            /// </summary>
            private byte[] keyBytes;
            /// <summary>
            /// Empty until text is loaded; it is written out after the separator by SaveToFile and
            /// ToString.
            /// </summary>
            private string keyXml;
            /// <summary>
            /// Set true by the 32-byte raw file form and the 96-character string form, and false by
            /// the text, random and error paths.
            /// </summary>
            private bool isLoaded;

            /// <summary>
            /// Fields get empty values first so that a failure inside the try still leaves non-null
            /// keyBytes and keyXml; then 32 random bytes form the key.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            public ByteTable()
            {
                this.keyBytes = new byte[0];
                this.keyXml = "";
                try
                {
                    RNGCryptoServiceProvider cryptoServiceProvider = new RNGCryptoServiceProvider();
                    this.keyBytes = new byte[32];
                    cryptoServiceProvider.GetBytes(this.keyBytes);
                    this.keyContainer = new KeyContainer();
                    this.isLoaded = false;
                }
                catch
                {
                }
            }

            /// <summary>
            /// Accepts two formats: a file of exactly 32 bytes is taken as the raw key, and
            /// anything else is read as a text line of base64 key bytes, '|', then XML.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            internal void LoadFromFile(string path)
            {
                try
                {
                    Stream input = (Stream)new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read);
                    BinaryReader binaryReader = new BinaryReader(input);
                    bool flag = false;
                    // A 32-byte file takes the raw path, while a 33-byte file, or a 44-character
                    // base64 line, falls through to the text path.
                    if (binaryReader.BaseStream.Length == 32L)
                    {
                        this.keyBytes = new byte[binaryReader.BaseStream.Length];
                        this.keyBytes = binaryReader.ReadBytes((int)binaryReader.BaseStream.Length);
                        flag = true;
                        this.isLoaded = true;
                    }
                    // The binary reader and stream are closed before the same path is reopened as
                    // text.
                    binaryReader.Close();
                    input.Close();
                    if (flag)
                        return;
                    this.isLoaded = false;
                    using (StreamReader streamReader = new StreamReader(path))
                    {
                        string text = (string)ReadTextLine(streamReader);
                        // Only the first two fields are used. A line without '|' throws at
                        // strArray[1] after keyBytes has already been replaced, so keyXml keeps
                        // its old value.
                        string[] strArray = text.Split('|');
                        this.keyBytes = (byte[])DecodeBase64(strArray[0]);
                        this.keyContainer = new KeyContainer();
                        this.keyXml = strArray[1];
                        ImportXmlKey(this.GetKeyContainer(), this.keyXml);
                        // When the stored XML length differs from the container's export with
                        // false, keyXml is replaced by the export with true.
                        if (this.keyXml.Length != this.GetKeyContainer().ToXmlString(false).Length)
                            this.keyXml = (string)ExportXmlKey(this.GetKeyContainer(), true);
                    }
                }
                catch
                {
                }
            }

            /// <summary>
            /// Picks a format by the trimmed length: 0 gives a fresh random key, 32 maps each
            /// character to a byte, 96 reads 32 three-character groups, and any other length is
            /// parsed as base64, '|', XML.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            internal void ParseKeyString(string keyText)
            {
                try
                {
                    // A null keyText throws here and is caught by the outer handler, leaving every
                    // field unchanged.
                    keyText = keyText.Trim();
                    try
                    {
                        if (GetTextLength(keyText) != 0)
                        {
                            if (GetTextLength(keyText) != 32)
                            {
                                if (GetTextLength(keyText) != 96)
                                {
                                    this.isLoaded = false;
                                    string str = keyText;
                                    char[] chArray = new char[1] { '|' };
                                    string[] strArray = str.Split(chArray);
                                    this.keyBytes = Convert.FromBase64String(strArray[0]);
                                    this.keyXml = strArray[1];
                                    this.keyContainer = new KeyContainer();
                                    ImportXmlKey(this.GetKeyContainer(), this.keyXml);
                                    // Mirrors LoadFromFile with the roles swapped: the length is
                                    // compared with the export using false, and on a mismatch
                                    // keyXml is replaced by ToXmlString(true).
                                    if (GetTextLength(this.keyXml) != ((string)ExportXmlKey(this.GetKeyContainer(), false)).Length)
                                        this.keyXml = this.GetKeyContainer().ToXmlString(true);
                                }
                                else
                                {
                                    this.keyBytes = new byte[32];
                                    for (int index = 0; index < 32; ++index)
                                        this.keyBytes[index] = ParseByte(SubstringOf(keyText, index * 3, 3));
                                    this.isLoaded = true;
                                }
                            }
                            else
                            {
                                this.keyBytes = new byte[32];
                                for (int index = 0; index < 32; ++index)
                                    this.keyBytes[index] = (byte)((char[])TextToCharArray(keyText))[index];
                            }
                        }
                        else
                        {
                            RNGCryptoServiceProvider cryptoServiceProvider = new RNGCryptoServiceProvider();
                            this.keyBytes = new byte[32];
                            cryptoServiceProvider.GetBytes(this.keyBytes);
                            this.keyContainer = new KeyContainer();
                            this.isLoaded = false;
                        }
                    }
                    catch
                    {
                        // A parse failure regenerates random key bytes and a new container, then
                        // re-imports the current keyXml. If that import throws, the outer catch
                        // leaves this partial reset in place.
                        RNGCryptoServiceProvider cryptoServiceProvider = new RNGCryptoServiceProvider();
                        this.keyBytes = new byte[32];
                        cryptoServiceProvider.GetBytes(this.keyBytes);
                        this.keyContainer = new KeyContainer();
                        ImportXmlKey(this.GetKeyContainer(), this.keyXml);
                        this.isLoaded = false;
                    }
                }
                catch
                {
                }
            }

            /// <summary>
            /// Writes base64 key bytes, resource string 2460 and keyXml with no trailing newline.
            /// The loaders split this text on '|', and 32 key bytes become 44 base64 characters, so
            /// reloading takes the text path.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            internal void SaveToFile(string path)
            {
                try
                {
                    using (StreamWriter streamWriter = new StreamWriter(path))
                        streamWriter.Write(Convert.ToBase64String(this.keyBytes) + CryptoHost.Lookup.GetString(2460) + this.keyXml);
                }
                catch
                {
                }
            }

            /// <summary>
            /// Produces the same text as SaveToFile from the stored keyXml.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            public override string ToString()
            {
                return (string)ConcatThree(EncodeBase64(this.keyBytes), GetLocalizedString(2460), (object)this.keyXml);
            }

            /// <summary>
            /// Uses a fresh export with false from the container instead of the stored keyXml, and
            /// falls back to the base64 key bytes alone if the export throws.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            public string ToSerializedString()
            {
                try
                {
                    return (string)ConcatThree(Convert.ToBase64String(this.keyBytes), GetLocalizedString(2460), ExportXmlKey(this.GetKeyContainer(), false));
                }
                catch
                {
                    return (string)EncodeBase64(this.keyBytes);
                }
            }

            /// <summary>
            /// Reads the whole file with a single Read call and returns an empty array if opening
            /// or reading throws.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            private static byte[] ReadFileBytes(string path)
            {
                try
                {
                    byte[] buffer = (byte[])null;
                    using (FileStream fileStream = (FileStream)OpenFile(path, FileMode.Open, FileAccess.Read, FileShare.Read))
                    {
                        buffer = new byte[fileStream.Length];
                        fileStream.Read(buffer, 0, buffer.Length);
                    }
                    return buffer;
                }
                catch
                {
                    return new byte[0];
                }
            }
            /// <summary>
            /// A null container throws into the constructor's own catch, so the instance ends with
            /// empty keyBytes and keyXml and a null container that GetKeyContainer creates later.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            public ByteTable(KeyContainer container)
            {
                this.keyBytes = new byte[0];
                this.keyXml = "";
                try
                {
                    if (container != null)
                    {
                        this.SetKeyContainer(container);
                        this.isLoaded = false;
                    }
                    else
                        throw new ArgumentNullException((string)GetLocalizedString(2466));
                }
                catch
                {
                }
            }

            /// <summary>
            /// Creates the container on first use, so callers get an instance even after a failed
            /// constructor.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            public KeyContainer GetKeyContainer()
            {
                try
                {
                    if (this.keyContainer == null)
                        this.keyContainer = new KeyContainer();
                }
                catch
                {
                }
                return this.keyContainer;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            public void SetKeyContainer(KeyContainer value)
            {
                this.keyContainer = value;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            public byte[] GetKeyBytes()
            {
                return this.keyBytes;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            public void SetKeyBytes(byte[] value)
            {
                this.keyBytes = value;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            public bool GetIsLoaded()
            {
                return this.isLoaded;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            public void SetIsLoaded(bool value)
            {
                this.isLoaded = value;
            }
            /// <summary>
            /// Forwards to the object-typed overload and reports any exception as a failed
            /// verification.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static bool VerifySignature(KeyContainer container, byte[] data, byte[] signature)
            {
                try
                {
                    return VerifySignature((object)container, (object)data, (object)signature);
                }
                catch
                {
                    return false;
                }
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static void FillRandomBytes(object generator, object buffer)
            {
                ((RandomNumberGenerator)generator).GetBytes((byte[])buffer);
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static object GetBaseStream(object reader)
            {
                return ((BinaryReader)reader).BaseStream;
            }

            /// <summary>
            /// Returns the length of the stream passed to it, such as the base stream of a
            /// BinaryReader obtained through GetBaseStream.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static long GetStreamLength(object stream)
            {
                return ((Stream)stream).Length;
            }
        }
    }
}
#pragma warning restore 1591
