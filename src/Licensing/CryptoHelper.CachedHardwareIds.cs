/*
 * Builds machine identifier strings from WMI queries through System.Management and caches them in
 * static fields of CryptoHelper. Each cached getter checks its ready flag, computes the value
 * once, sets the flag and returns the stored string. GetCompositeId and GetJoinedId combine other
 * pieces, including the cached GetSearchId value, using the separator text from ToBoxedInt(990).
 * The WMI scanning methods walk every instance of a class and return the first non-empty value of
 * one property. They skip instances that throw, and return "" when nothing matches or the query
 * itself fails.
 */
using System.Management;
using System.Runtime.CompilerServices;

namespace Licensing
{
    internal sealed partial class CryptoHelper
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static string GetFirstInstanceId()
        {
            // The flag is set after the try block, so a thrown exception leaves cachedInstanceId
            // unassigned but still marks it ready, and later calls will not retry the lookup.
            if (!cachedTextNineReady)
            {
                try
                {
                    // WMI is queried only when the adapter probe returns an empty string; a
                    // non-empty probe result is cached as is.
                    string address = AdapterProbe.GetMacAddress();
                    if (address.Length == 0)
                    {
                        address = string.Empty;
                        ManagementClass managementClass = new ManagementClass((string)ToBoxedInt(1492));
                        ManagementObjectCollection instances = managementClass.GetInstances();
                        // Each instance gets the same test, and the first instance that yields a
                        // value ends the scan through the check at the top of the loop.
                        foreach (ManagementObject item in instances)
                        {
                            if (address != string.Empty)
                                break;
                            try
                            {
                                // An instance qualifies only when the first property is present
                                // and true and the second is present and non-empty. Its value is
                                // then uppercased and has the ToBoxedInt(1608) text removed. Any
                                // failure inside this block, such as the first property not being
                                // a bool, lands in the empty catch and the scan moves on to the
                                // next instance.
                                if (item[(string)ToBoxedInt(1562)] != null)
                                {
                                    if ((bool)item[(string)ToBoxedInt(1562)]
                                        && item[(string)ToBoxedInt(1584)] != null
                                        && item[(string)ToBoxedInt(1584)].ToString().Length > 0)
                                    {
                                        address = (string)ToUpperText(item[(string)ToBoxedInt(1584)].ToString());
                                        address = (string)ReplaceText(address, ToBoxedInt(1608), "");
                                    }
                                }
                            }
                            catch { }
                        }
                    }
                    cachedInstanceId = address;
                }
                catch { }
                cachedTextNineReady = true;
            }
            if (cachedInstanceId == string.Empty)
                cachedInstanceId = "";
            return cachedInstanceId;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static string GetCompositeId()
        {
            if (!cachedTextTenReady)
            {
                try
                {
                    // The result is tail part, then separator, then search id. GetSearchId is
                    // itself cached, so this does not run a second WMI scan when GetJoinedId has
                    // already run one.
                    cachedCompositeId = ((string)ReadTailPart() + (string)ToBoxedInt(990)) + GetSearchId();
                }
                catch { }
                cachedTextTenReady = true;
            }
            if (cachedCompositeId == string.Empty)
                cachedCompositeId = "";
            return cachedCompositeId;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static string GetJoinedId()
        {
            if (!cachedTextElevenReady)
            {
                try
                {
                    // The result is fallback id, separator, search id, separator, head part,
                    // concatenated by ConcatArray in that order.
                    string[] parts = {
                        GetFallbackId(), (string)ToBoxedInt(990), GetSearchId(), (string)ToBoxedInt(990), (string)ReadHeadPart() };
                    // An exception from GetFallbackId is swallowed here, but the flag is still
                    // set, so cachedJoinedId keeps whatever it held before.
                    cachedJoinedId = (string)ConcatArray(parts);
                }
                catch { }
                cachedTextElevenReady = true;
            }
            if (cachedJoinedId == string.Empty)
                cachedJoinedId = "";
            return cachedJoinedId;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static string GetFallbackId()
        {
            if (!cachedTextTwelveReady)
            {
                // There is no try here, so an exception from ReadRootPart leaves the flag false
                // and the next call tries again.
                cachedFallbackId = (string)ReadRootPart();
                cachedTextTwelveReady = true;
            }
            return cachedFallbackId;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static string GetFirstNonNullProperty()
        {
            string result = string.Empty;
            try
            {
                ManagementClass managementClass = new ManagementClass((string)ToBoxedInt(860));
                ManagementObjectCollection instances = managementClass.GetInstances();
                foreach (ManagementObject item in instances)
                {
                    try
                    {
                        // Instances whose property is missing or null are skipped. The first
                        // non-empty string breaks out of the loop. An empty string is reset so the
                        // scan continues with the next instance.
                        if (item.Properties[(string)ToBoxedInt(1614)] != null)
                        {
                            if (item.Properties[(string)ToBoxedInt(1614)].Value == null)
                                continue;
                            if (result != string.Empty)
                                continue;
                            result = item.Properties[(string)ToBoxedInt(1614)].Value.ToString();
                            if (result.Length != 0)
                                break;
                            result = string.Empty;
                        }
                    }

                    catch { }
                }

                // Both the no-match path and the outer catch give the caller an empty string
                // rather than null.
                if (result == string.Empty) { result = ""; }
                return result;
            }
            catch { return ""; }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static string GetSearchId()
        {
            if (!cachedTextThirteenReady)
            {
                // GetFirstPropertyValue catches all exceptions and returns "" on failure, so this
                // assignment always completes and an empty result is cached permanently.
                cachedSearchId = GetFirstPropertyValue();
                cachedTextThirteenReady = true;
            }
            return cachedSearchId;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static string GetFirstPropertyValue()
        {
            string result = string.Empty;
            try
            {
                ManagementClass managementClass = new ManagementClass((string)ToBoxedInt(860));
                ManagementObjectCollection instances = managementClass.GetInstances();
                foreach (ManagementObject item in instances)
                {
                    try
                    {
                        // This scan follows the same first non-empty rule as
                        // GetFirstNonNullProperty, reading the ToBoxedInt(776) property of the
                        // ToBoxedInt(860) class instead.
                        if (result == string.Empty)
                        {
                            if (item.Properties[(string)ToBoxedInt(776)] == null)
                                continue;
                            if (item.Properties[(string)ToBoxedInt(776)].Value == null)
                                continue;
                            result = item.Properties[(string)ToBoxedInt(776)].Value.ToString();
                            if (result.Length != 0)
                            {
                                break;
                            }
                            result = string.Empty;
                        }
                    }

                    catch { }
                }

                if (result == string.Empty) { result = ""; }
                return result;
            }
            catch { return ""; }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static string GetSerialId()
        {
            if (!cachedTextFourteenReady)
            {
                // Like GetFallbackId, this has no exception handling, so a throw from ReadLeafPart
                // propagates to the caller and leaves the value uncached.
                cachedSerialId = (string)ReadLeafPart();
                cachedTextFourteenReady = true;
            }
            return cachedSerialId;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static string FindInstancePropertyValue()
        {
            // This scan reads the ToBoxedInt(1308) property from the same WMI class. Null or empty
            // values move on to the next instance, and the method returns "" if no instance has a
            // usable value.
            string result = string.Empty;
            try
            {
                ManagementClass managementClass = new ManagementClass((string)ToBoxedInt(860));
                ManagementObjectCollection instances = managementClass.GetInstances();
                foreach (ManagementObject item in instances)
                {
                    try
                    {
                        if (result == string.Empty)
                        {
                            if (item.Properties[(string)ToBoxedInt(1308)] == null)
                                continue;
                            if (item.Properties[(string)ToBoxedInt(1308)].Value == null)
                                continue;
                            result = item.Properties[(string)ToBoxedInt(1308)].Value.ToString();
                            if (result.Length != 0)
                            {
                                break;
                            }
                            result = string.Empty;
                        }
                    }

                    catch { }
                }

                if (result == string.Empty) { result = ""; }
                return result;
            }
            catch { return ""; }
        }
    }
}
