/*
 * Gathers a few machine details from WMI and converts dates, byte arrays and text to and from
 * encoded string forms using the class's stream helpers. CollectSystemInfo runs three separate WMI
 * queries and adds one named node per query to a CipherStream. The conversion methods share two
 * steps. Characters become bytes by their character code, and the bytes are written to a
 * MemoryStream that is rewound to position 0. That stream is then handed, with a new CryptoHelper,
 * to a compress or cipher helper. EncodeDate and DecodeDate both treat a date as four bytes: the
 * two halves of the year, then the month, then the day.
 */
using System;
using System.IO;
using System.Management;
using System.Runtime.CompilerServices;

namespace Licensing
{
    internal sealed partial class CryptoHelper
    {
        /// <summary>
        /// Builds a CipherStream holding up to three nodes, one for each WMI class queried. Each
        /// node carries values read from the first instance of its class. The result is returned
        /// even when every query fails, in which case it has no nodes.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static CryptoHelper.CipherStream CollectSystemInfo()
        {
            CryptoHelper.CipherStream info = new CryptoHelper.CipherStream();
            ManagementClass managementClass = null;
            ManagementObjectCollection objectCollection = null;
            // Each query has its own try block with an empty catch. A missing class, an access
            // error or a missing property drops only that query's node, and the next query still
            // runs.
            try
            {
                managementClass = new ManagementClass((string)ToBoxedInt(740));
                objectCollection = managementClass.GetInstances();
                using (ManagementObjectCollection.ManagementObjectEnumerator enumerator = objectCollection.GetEnumerator())
                {
                    // Only the first instance is read; if the class has no instances, no node is
                    // added for it.
                    if (enumerator.MoveNext())
                    {
                        ManagementObject current = (ManagementObject)enumerator.Current;
                        CryptoHelper.ConfigNode node = new CryptoHelper.ConfigNode((string)ToBoxedInt(764));
                        object value = current.Properties[(string)ToBoxedInt(776)].Value;
                        // A property whose value is null is stored as an empty string, so the node
                        // keeps the same set of keys whatever the machine reports.
                        InvokeMethod3(node, ToBoxedInt(776), value != null ? value.ToString() : "", "");
                        value = current.Properties[(string)ToBoxedInt(804)].Value;
                        InvokeMethod3(node, ToBoxedInt(804), value != null ? value.ToString() : "", "");
                        value = current.Properties[(string)ToBoxedInt(822)].Value;
                        InvokeMethod3(node, ToBoxedInt(822), value != null ? value.ToString() : "", "");
                        // The node is registered only after all its properties are set. If any
                        // property lookup throws, the partly filled node is discarded.
                        RegisterItem(info.Properties(), node);
                    }
                }
            }
            catch
            {
            }
            try
            {
                managementClass = new ManagementClass((string)ToBoxedInt(860));
                objectCollection = managementClass.GetInstances();
                using (ManagementObjectCollection.ManagementObjectEnumerator enumerator = objectCollection.GetEnumerator())
                {
                    if (enumerator.MoveNext())
                    {
                        ManagementObject current = (ManagementObject)enumerator.Current;
                        CryptoHelper.ConfigNode node = new CryptoHelper.ConfigNode((string)ToBoxedInt(894));
                        object value = current.Properties[(string)ToBoxedInt(776)].Value;
                        InvokeMethod3(node, ToBoxedInt(776), value != null ? value.ToString() : "", "");
                        RegisterItem(info.Properties(), node);
                    }
                }
            }
            catch
            {
            }
            try
            {
                managementClass = new ManagementClass((string)ToBoxedInt(908));
                objectCollection = managementClass.GetInstances();
                using (ManagementObjectCollection.ManagementObjectEnumerator enumerator = objectCollection.GetEnumerator())
                {
                    if (enumerator.MoveNext())
                    {
                        ManagementObject current = (ManagementObject)enumerator.Current;
                        CryptoHelper.ConfigNode node = new CryptoHelper.ConfigNode((string)ToBoxedInt(942));
                        object value = current.Properties[(string)ToBoxedInt(776)].Value;
                        InvokeMethod3(node, ToBoxedInt(776), value != null ? value.ToString() : "", "");
                        value = current.Properties[(string)ToBoxedInt(28)].Value;
                        InvokeMethod3(node, ToBoxedInt(28), value != null ? value.ToString() : "", "");
                        value = current.Properties[(string)ToBoxedInt(964)].Value;
                        InvokeMethod3(node, ToBoxedInt(964), value != null ? value.ToString() : "", "");
                        RegisterItem(info.Properties(), node);
                    }
                }
            }
            catch
            {
            }
            return info;
        }
        /// <summary>
        /// Gets the byte array from CollectSystemInventory and concatenates each byte, in order,
        /// using the same format string as ToHexString. An empty array yields an empty string.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public string ComputeHashHex()
        {
            byte[] bytes = CollectSystemInventory();
            string str = "";
            for (int index = 0; index < bytes.Length; ++index)
                str += bytes[index].ToString((string)ToBoxedInt(1632));
            return str;
        }
        /// <summary>
        /// Splits the formatted year into its first two and next two characters, so the year text
        /// must be at least four characters long or Substring throws. Month (1–12) and day (1–31)
        /// always fit in a byte. The four bytes are then passed to EncryptBytesToString.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string EncodeDate(DateTime firstDate)
        {
            byte[] buffer = new byte[4];
            buffer[0] = Convert.ToByte(firstDate.Year.ToString((string)ToBoxedInt(1640)).Substring(0, 2));
            buffer[1] = Convert.ToByte(firstDate.Year.ToString((string)ToBoxedInt(1640)).Substring(2, 2));
            buffer[2] = Convert.ToByte(firstDate.Month);
            buffer[3] = Convert.ToByte(firstDate.Day);
            return EncryptBytesToString(buffer);
        }
        /// <summary>
        /// Reads the input in groups of three characters and parses each group as a decimal byte.
        /// Trailing characters beyond a multiple of three are ignored, and a group above 255
        /// throws. The bytes go through ReadCompressed. The first two result bytes are formatted
        /// and joined to rebuild the year, and bytes 2 and 3 become the month and day. The DateTime
        /// constructor throws if any of these values is out of range.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static DateTime DecodeDate(string hex)
        {
            byte[] src = new byte[hex.Length / 3];
            for (int index = 0; index < hex.Length / 3; ++index)
                src[index] = Convert.ToByte(hex.Substring(index * 3, 3));
            using (MemoryStream memoryStream = new MemoryStream())
            {
                memoryStream.Write(src, 0, src.Length);
                memoryStream.Position = 0L;
                src = (byte[])ReadCompressed(new CryptoHelper(), memoryStream, true);
            }
            return new DateTime(Convert.ToInt32(src[0].ToString((string)ToBoxedInt(1648)) + src[1].ToString((string)ToBoxedInt(1648))), (int)src[2], (int)src[3]);
        }
        /// <summary>
        /// Concatenates each byte with one format string; the result's length depends only on that
        /// format and the array length.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string ToHexString(byte[] bytes)
        {
            string str = "";
            for (int index = 0; index < bytes.Length; ++index)
                str += bytes[index].ToString((string)ToBoxedInt(1632));
            return str;
        }
        /// <summary>
        /// Rewinding to position 0 is needed because Write leaves the position at the end, and the
        /// helper would otherwise read nothing.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string EncryptBytesToString(byte[] bytes)
        {
            using (MemoryStream memoryStream = new MemoryStream())
            {
                memoryStream.Write(bytes, 0, bytes.Length);
                memoryStream.Position = 0L;
                return (string)DecryptBytes(WriteCompressed(new CryptoHelper(), memoryStream, true));
            }
        }
        /// <summary>
        /// Each character becomes one byte with the same value, so any character above 255 makes
        /// Convert.ToByte throw OverflowException. The bytes are deciphered with the key, turned
        /// into text by ToBase64Text, and passed to GetNamedPart.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string DecryptHexToString(string plainText, byte[] key)
        {
            byte[] bytes = new byte[plainText.Length];
            for (int index = 0; index < plainText.Length; ++index)
                bytes[index] = Convert.ToByte((int) plainText[index]);
            using (MemoryStream memoryStream = new MemoryStream())
            {
                memoryStream.Write(bytes, 0, bytes.Length);
                memoryStream.Position = 0L;
                return (string)GetNamedPart(ToBase64Text(DecryptStream(new CryptoHelper(), memoryStream, key, true)));
            }
        }
        /// <summary>
        /// Uses the same character-to-byte mapping and key-based DecryptStream call as
        /// DecryptHexToString, but returns the resulting bytes as standard Base64.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string EncryptHexToBase64(string hexString, byte[] key)
        {
            byte[] bytes = new byte[hexString.Length];
            for (int index = 0; index < hexString.Length; ++index)
                bytes[index] = Convert.ToByte((int) hexString[index]);
            using (MemoryStream memoryStream = new MemoryStream())
            {
                memoryStream.Write(bytes, 0, bytes.Length);
                memoryStream.Position = 0L;
                return Convert.ToBase64String((byte[])DecryptStream(new CryptoHelper(), memoryStream, key, true));
            }
        }
        /// <summary>
        /// Turns the Base64-style input into bytes and runs them through EncryptStream with the
        /// key. Each output byte then becomes the character with the same code, which is the
        /// reverse of the character-to-byte mapping used above.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string DecryptBase64ToString(string hexString, byte[] key)
        {
            byte[] strings = (byte[])FromBase64Text(hexString);
            byte[] bytes;
            using (MemoryStream memoryStream = new MemoryStream())
            {
                memoryStream.Write(strings, 0, strings.Length);
                memoryStream.Position = 0L;
                bytes = (byte[])EncryptStream(new CryptoHelper(), memoryStream, key, true);
            }
            string str = "";
            for (int index = 0; index < bytes.Length; ++index)
                str += ((char) bytes[index]).ToString();
            return str;
        }
        /// <summary>
        /// Maps each character to a byte by its code, which throws above 255, then encodes the
        /// bytes through EncryptBytesToString.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string HexToEncryptedText(string hexString)
        {
            byte[] bytes = new byte[hexString.Length];
            for (int index = 0; index < hexString.Length; ++index)
                bytes[index] = Convert.ToByte((int) hexString[index]);
            return CryptoHelper.EncryptBytesToString(bytes);
        }
    }
}
