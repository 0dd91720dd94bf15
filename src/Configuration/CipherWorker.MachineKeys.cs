/*
 * Builds key strings from hashed identifiers, and reads one device identifier from a WMI class
 * query. ReadDiskDeviceId and ReadAdapterDeviceId each query instances of the same management
 * class. Each keeps the first instance whose identifier property passes a set of rejection checks,
 * trims that value to the text after its last backslash, and caches the result in static fields
 * behind a flag. ComposePrimaryKey and ComposeFallbackKey each call PrepareSources first. They
 * then build a key from four segments, each ending in a separator, followed by a two-byte tail;
 * each segment comes from a hashed identifier or from a hash of the key built so far.
 */
using System.Management;
using System.Runtime.CompilerServices;
using System.Text;
using Licensing2;

namespace Configuration
{
    internal sealed partial class CipherWorker
    {
        #region Methods

        /// <summary>
        /// Returns the cached identifier once CachedFlag1 is set. Otherwise it scans instances for
        /// the first acceptable identifier and stores it in CachedText1. The result is "" when no
        /// instance qualifies or the query throws.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static string ReadDiskDeviceId()
        {
            if (CachedFlag1)
            {
                return CachedText1;
            }
            // The flag is set before the query runs, so a failed or empty lookup is also cached.
            // Later calls then return that "" without querying again.
            CachedFlag1 = true;
            try
            {
                string deviceId = string.Empty;
                ManagementClass managementClass = new ManagementClass(AssemblyIntegrity.DecodeString(1018));
                ManagementObjectCollection instances = managementClass.GetInstances();
                ManagementObjectCollection.ManagementObjectEnumerator enumerator = instances.GetEnumerator();
                try
                {
                    while (enumerator.MoveNext())
                    {
                        ManagementObject obj = (ManagementObject)enumerator.Current;
                        try
                        {
                            // deviceId is reset to empty whenever an instance is rejected. The
                            // loop breaks as soon as one is accepted, so this test holds for each
                            // instance that is examined.
                            if (deviceId == string.Empty)
                            {
                                // An instance that lacks the identifier property, or whose value
                                // is null, is skipped before any other check.
                                if (obj.Properties[AssemblyIntegrity.DecodeString(1052)] == null || obj.Properties[AssemblyIntegrity.DecodeString(1052)].Value == null)
                                {
                                    continue;
                                }
                                deviceId = obj.Properties[AssemblyIntegrity.DecodeString(1052)].Value.ToString();
                                // An identifier that contains the marker substring is rejected.
                                if (deviceId.Length > 0 && deviceId.IndexOf(AssemblyIntegrity.DecodeString(1078)) >= 0)
                                {
                                    deviceId = "";
                                }
                                // A second property is upper-cased before the substring test, so
                                // that match ignores case. It is tested only when the property and
                                // its value are present.
                                if (obj.Properties[AssemblyIntegrity.DecodeString(1096)] != null && obj.Properties[AssemblyIntegrity.DecodeString(1096)].Value != null
                                    && obj.Properties[AssemblyIntegrity.DecodeString(1096)].Value.ToString().ToUpper().IndexOf(AssemblyIntegrity.DecodeString(1118)) >= 0)
                                {
                                    deviceId = "";
                                }
                                // If a third property equals either of the two fixed values, the
                                // instance is rejected as well.
                                if (obj.Properties[AssemblyIntegrity.DecodeString(1140)] != null && obj.Properties[AssemblyIntegrity.DecodeString(1140)].Value != null)
                                {
                                    if (obj.Properties[AssemblyIntegrity.DecodeString(1140)].Value.ToString() == AssemblyIntegrity.DecodeString(1170))
                                    {
                                        deviceId = "";
                                    }
                                    if (obj.Properties[AssemblyIntegrity.DecodeString(1140)].Value.ToString() == AssemblyIntegrity.DecodeString(1180))
                                    {
                                        deviceId = "";
                                    }
                                }
                                // The first instance that survives every check ends the scan.
                                // Otherwise deviceId goes back to empty and the next instance is
                                // tried.
                                if (deviceId.Length != 0)
                                {
                                    break;
                                }
                                deviceId = string.Empty;
                            }
                        }
                        catch
                        {
                        }
                    }
                }
                finally
                {
                    if (enumerator != null)
                    {
                        // The enumerator is disposed even when the loop breaks early or throws.
                        enumerator.Dispose();
                    }
                }
                CachedText1 = deviceId;
                if (CachedText1.Length > 0)
                {
                    // Only the text after the last backslash is kept. For example, "A\B\C" splits
                    // into three parts and becomes "C", while a value with no backslash is kept
                    // whole.
                    string[] parts = CachedText1.Split('\\');
                    CachedText1 = parts[parts.Length - 1];
                }
            }
            catch
            {
                // Any failure in creating the class, enumerating or splitting leaves the cache as
                // "".
                CachedText1 = "";
            }
            return CachedText1;
        }

        /// <summary>
        /// Each of the four flags picks the input for one segment. A set flag hashes an identifier;
        /// a clear flag hashes the key accumulated so far, so later segments depend on earlier
        /// ones. Each segment appends two hash bytes formatted with the shared format string, then
        /// a separator. A final hash of the whole key adds two more bytes without a separator.
        /// Every hash must be at least 16 bytes long, because index 15 is read.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static string ComposePrimaryKey(bool useFirstSource, bool useSecondSource, bool useThirdSource, bool useFourthSource)
        {
            string key = "";
            // PrepareSources runs before any identifier getter or hash is used.
            PrepareSources(true);
            if (useFirstSource)
            {
                byte[] firstHash = (byte[])ComputeHash(((Encoding)GetKeyEncoding()).GetBytes((string)GetIdentifierPart1()));
                key += firstHash[3].ToString(AssemblyIntegrity.DecodeString(996));
                key = key + firstHash[11].ToString(AssemblyIntegrity.DecodeString(996)) + AssemblyIntegrity.DecodeString(990);
            }
            else
            {
                // When the first flag is clear, the key starts from a fixed string instead of hash
                // bytes. The later fallback hashes are then taken over that string.
                key = AssemblyIntegrity.DecodeString(1004);
            }
            if (useSecondSource)
            {
                // The second segment encodes its identifier as UTF-16 (Encoding.Unicode), not with
                // GetKeyEncoding. ComposeFallbackKey uses GetKeyEncoding here, so the two methods
                // differ at this step.
                byte[] secondHash = (byte[])ComputeHash(Encoding.Unicode.GetBytes((string)GetIdentifierPart2()));
                key += secondHash[3].ToString(AssemblyIntegrity.DecodeString(996));
                key = key + secondHash[11].ToString(AssemblyIntegrity.DecodeString(996)) + AssemblyIntegrity.DecodeString(990);
            }
            else
            {
                // The fallback hash covers the key built so far, and bytes 15 and 7 are taken. The
                // third and fourth fallbacks use other byte pairs (2 and 14, then 1 and 9), so the
                // segments differ even when they hash similar input.
                byte[] keyHash = (byte[])ComputeHash(Encoding.Unicode.GetBytes(key));
                key += keyHash[15].ToString(AssemblyIntegrity.DecodeString(996));
                key = key + keyHash[7].ToString(AssemblyIntegrity.DecodeString(996)) + AssemblyIntegrity.DecodeString(990);
            }
            if (useThirdSource)
            {
                // GetCombinedIdentifier is used here, where ComposeFallbackKey uses
                // GetIdentifierPart3.
                byte[] thirdHash = (byte[])ComputeHash(((Encoding)GetKeyEncoding()).GetBytes(GetCombinedIdentifier()));
                key += thirdHash[3].ToString(AssemblyIntegrity.DecodeString(996));
                key = key + thirdHash[11].ToString(AssemblyIntegrity.DecodeString(996)) + AssemblyIntegrity.DecodeString(990);
            }
            else
            {
                byte[] keyHash = (byte[])ComputeHash(Encoding.Unicode.GetBytes(key));
                key += keyHash[2].ToString(AssemblyIntegrity.DecodeString(996));
                key = key + keyHash[14].ToString(AssemblyIntegrity.DecodeString(996)) + AssemblyIntegrity.DecodeString(990);
            }
            if (useFourthSource)
            {
                // The fourth segment hashes with AssemblyIntegrity.HashBytes rather than
                // ComputeHash. It reads GetIdentifierPart4 encoded as UTF-16.
                byte[] fourthHash = AssemblyIntegrity.HashBytes(Encoding.Unicode.GetBytes((string)GetIdentifierPart4()));
                key += fourthHash[3].ToString(AssemblyIntegrity.DecodeString(996));
                key = key + fourthHash[11].ToString(AssemblyIntegrity.DecodeString(996)) + AssemblyIntegrity.DecodeString(990);
            }
            else
            {
                byte[] keyHash = (byte[])ComputeHash(Encoding.Unicode.GetBytes(key));
                key += keyHash[1].ToString(AssemblyIntegrity.DecodeString(996));
                key = key + keyHash[9].ToString(AssemblyIntegrity.DecodeString(996)) + AssemblyIntegrity.DecodeString(990);
            }
            // The tail covers every segment, including separators, so changing any earlier step
            // changes these last two bytes.
            byte[] finalHash = (byte[])ComputeHash(((Encoding)GetKeyEncoding()).GetBytes(key));
            key += finalHash[1].ToString(AssemblyIntegrity.DecodeString(996));
            key += finalHash[9].ToString(AssemblyIntegrity.DecodeString(996));
            return key;
        }

        /// <summary>
        /// Follows the same layout as ComposePrimaryKey, but the inputs and hash functions differ.
        /// GetKeyEncoding is used for the second segment, GetIdentifierPart3 and GetIdentifierPart5
        /// replace the combined identifier and Part4, and AssemblyIntegrity.HashBytes serves the
        /// fourth fallback and the tail. The same flags therefore yield a different key than
        /// ComposePrimaryKey.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static string ComposeFallbackKey(bool useFirstSource, bool useSecondSource, bool useThirdSource, bool useFourthSource)
        {
            string key = "";
            PrepareSources(true);
            if (useFirstSource)
            {
                byte[] firstHash = (byte[])ComputeHash(((Encoding)GetKeyEncoding()).GetBytes((string)GetIdentifierPart1()));
                key += firstHash[3].ToString(AssemblyIntegrity.DecodeString(996));
                key = key + firstHash[11].ToString(AssemblyIntegrity.DecodeString(996)) + AssemblyIntegrity.DecodeString(990);
            }
            else
            {
                key = AssemblyIntegrity.DecodeString(1004);
            }
            if (useSecondSource)
            {
                byte[] secondHash = (byte[])ComputeHash(((Encoding)GetKeyEncoding()).GetBytes((string)GetIdentifierPart2()));
                key += secondHash[3].ToString(AssemblyIntegrity.DecodeString(996));
                key = key + secondHash[11].ToString(AssemblyIntegrity.DecodeString(996)) + AssemblyIntegrity.DecodeString(990);
            }
            else
            {
                byte[] keyHash = (byte[])ComputeHash(Encoding.Unicode.GetBytes(key));
                key += keyHash[15].ToString(AssemblyIntegrity.DecodeString(996));
                key = key + keyHash[7].ToString(AssemblyIntegrity.DecodeString(996)) + AssemblyIntegrity.DecodeString(990);
            }
            if (useThirdSource)
            {
                byte[] thirdHash = (byte[])ComputeHash(((Encoding)GetKeyEncoding()).GetBytes((string)GetIdentifierPart3()));
                key += thirdHash[3].ToString(AssemblyIntegrity.DecodeString(996));
                key = key + thirdHash[11].ToString(AssemblyIntegrity.DecodeString(996)) + AssemblyIntegrity.DecodeString(990);
            }
            else
            {
                byte[] keyHash = (byte[])ComputeHash(Encoding.Unicode.GetBytes(key));
                key += keyHash[2].ToString(AssemblyIntegrity.DecodeString(996));
                key = key + keyHash[14].ToString(AssemblyIntegrity.DecodeString(996)) + AssemblyIntegrity.DecodeString(990);
            }
            if (useFourthSource)
            {
                byte[] fourthHash = (byte[])ComputeHash(((Encoding)GetKeyEncoding()).GetBytes((string)GetIdentifierPart5()));
                key += fourthHash[3].ToString(AssemblyIntegrity.DecodeString(996));
                key = key + fourthHash[11].ToString(AssemblyIntegrity.DecodeString(996)) + AssemblyIntegrity.DecodeString(990);
            }
            else
            {
                // Unlike in ComposePrimaryKey, this fallback hashes the key with
                // AssemblyIntegrity.HashBytes over GetKeyEncoding bytes.
                byte[] keyHash = AssemblyIntegrity.HashBytes(((Encoding)GetKeyEncoding()).GetBytes(key));
                key += keyHash[1].ToString(AssemblyIntegrity.DecodeString(996));
                key = key + keyHash[9].ToString(AssemblyIntegrity.DecodeString(996)) + AssemblyIntegrity.DecodeString(990);
            }
            // The tail also uses HashBytes here, where ComposePrimaryKey uses ComputeHash.
            byte[] finalHash = AssemblyIntegrity.HashBytes(((Encoding)GetKeyEncoding()).GetBytes(key));
            key += finalHash[1].ToString(AssemblyIntegrity.DecodeString(996));
            key += finalHash[9].ToString(AssemblyIntegrity.DecodeString(996));
            return key;
        }

        /// <summary>
        /// Works like ReadDiskDeviceId over the same management class, but with its own flag and
        /// cache (CachedFlag2, CachedText2). It omits the upper-cased second-property check, so it
        /// can accept an instance that ReadDiskDeviceId rejects.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static string ReadAdapterDeviceId()
        {
            if (CachedFlag2)
            {
                return CachedText2;
            }
            // Setting the flag first caches failures too, so the query runs at most once.
            CachedFlag2 = true;
            try
            {
                string deviceId = string.Empty;
                ManagementClass managementClass = new ManagementClass(AssemblyIntegrity.DecodeString(1018));
                ManagementObjectCollection instances = managementClass.GetInstances();
                ManagementObjectCollection.ManagementObjectEnumerator enumerator = instances.GetEnumerator();
                try
                {
                    while (enumerator.MoveNext())
                    {
                        ManagementObject obj = (ManagementObject)enumerator.Current;
                        try
                        {
                            if (deviceId == string.Empty)
                            {
                                if (obj.Properties[AssemblyIntegrity.DecodeString(1052)] == null || obj.Properties[AssemblyIntegrity.DecodeString(1052)].Value == null)
                                {
                                    continue;
                                }
                                deviceId = obj.Properties[AssemblyIntegrity.DecodeString(1052)].Value.ToString();
                                // Only the substring test on the identifier and the equality test
                                // on the third property can reject an instance here.
                                if (deviceId.Length > 0 && deviceId.IndexOf(AssemblyIntegrity.DecodeString(1078)) >= 0)
                                {
                                    deviceId = "";
                                }
                                if (obj.Properties[AssemblyIntegrity.DecodeString(1140)] != null && obj.Properties[AssemblyIntegrity.DecodeString(1140)].Value != null)
                                {
                                    if (obj.Properties[AssemblyIntegrity.DecodeString(1140)].Value.ToString() == AssemblyIntegrity.DecodeString(1170))
                                    {
                                        deviceId = "";
                                    }
                                    if (obj.Properties[AssemblyIntegrity.DecodeString(1140)].Value.ToString() == AssemblyIntegrity.DecodeString(1180))
                                    {
                                        deviceId = "";
                                    }
                                }
                                if (deviceId.Length != 0)
                                {
                                    break;
                                }
                                deviceId = string.Empty;
                            }
                        }
                        catch
                        {
                        }
                    }
                }
                finally
                {
                    if (enumerator != null)
                    {
                        enumerator.Dispose();
                    }
                }
                CachedText2 = deviceId;
                if (CachedText2.Length > 0)
                {
                    // The cached value keeps only the last backslash-separated part. For example,
                    // "X\Y" becomes "Y".
                    string[] parts = CachedText2.Split('\\');
                    CachedText2 = parts[parts.Length - 1];
                }
            }
            catch
            {
                CachedText2 = "";
            }
            return CachedText2;
        }

        #endregion
    }
}
