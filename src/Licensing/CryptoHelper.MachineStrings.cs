/*
 * Builds strings from values returned by ReadFirstPart, ReadSixthPart, ReadSeventhPart and
 * GetDiskDriveSerial, or from GetProcessorId and ReadTenthPart, by turning each value into a byte
 * array and appending selected bytes of it. It also reads one property value from the instances of
 * a WMI class. ComposeStringFromBytes and ComposeStringFromBytesAlt walk four slots in a fixed
 * order. An enabled slot uses its own value, a disabled slot uses the string built so far, and a
 * closing step works on the whole string. ReadWmiLeafName and ReadWmiLeafNameAlt take the first
 * property value that passes a set of filters, keep only its last backslash-separated segment, and
 * cache the outcome in static fields for the life of the process.
 */
using System;
using System.Management;
using System.Runtime.CompilerServices;
using System.Text;

namespace Licensing
{
    internal sealed partial class CryptoHelper
    {
        /// <summary>
        /// Result of ReadWmiLeafName. It stays null until that method's first call, then holds the
        /// found segment, or "" if the lookup failed.
        /// </summary>
        private static string cachedLeafName;
        /// <summary>
        /// Set to true at the start of ReadWmiLeafName's first call, before the query runs. Every
        /// later call then returns cachedLeafName at once without querying again, even when the
        /// first attempt failed.
        /// </summary>
        private static bool cachedTextOneReady;
        /// <summary>
        /// Same role as cachedLeafName, filled by ReadWmiLeafNameAlt.
        /// </summary>
        private static string cachedAlternateLeafName;
        /// <summary>
        /// Guard for ReadWmiLeafNameAlt, working like cachedTextOneReady.
        /// </summary>
        private static bool alternateLeafNameResolved;

        /// <summary>
        /// Each of the four slots appends two bytes, each formatted with the format from
        /// ToBoxedInt(996), then the piece from ToBoxedInt(990). An enabled slot takes bytes 3 and
        /// 11 of its own value's array. A disabled slot takes other indices from the array of the
        /// string built so far, so its output depends on every earlier slot, and changing the order
        /// or the indices changes the whole result.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static string ComposeStringFromBytes(bool includeFirstPart, bool includeSixthPart, bool includeSeventhPart, bool includeDiskSerial)
        {
            string result = "";
            // Called once per build, before any slot runs, whatever the flags are.
            SetMachineKeyStore(true);
            // The first slot starts the string. When enabled, it appends bytes 3 and 11 of the
            // array for ReadFirstPart's value. When disabled, it replaces the empty result with
            // yLaqVAZqY(1004), and that value seeds any later disabled slots.
            if (includeFirstPart)
            {
                byte[] firstHash = StringTable.StringTable.oY5QuiWQs((byte[])EncodeString(GetUnicodeEncoding(), ReadFirstPart()));
                result = (string)ConcatStrings(result, firstHash[3].ToString((string)ToBoxedInt(996)));
                result = string.Concat(result, firstHash[11].ToString((string)ToBoxedInt(996)), (string)ToBoxedInt(990));
            }
            else
            {
                result = StringTable.StringTable.yLaqVAZqY(1004);
            }

            // When disabled, this slot reads bytes 15 and 7, so the array DecodeUnits returns for
            // the running string must hold at least 16 bytes. Otherwise an
            // IndexOutOfRangeException ends the build.
            if (includeSixthPart)
            {
                byte[] sixthHash = (byte[])DecodeUnits(EncodeString(GetUnicodeEncoding(), ReadSixthPart()));
                result += sixthHash[3].ToString((string)ToBoxedInt(996));
                result = string.Concat(result, sixthHash[11].ToString(StringTable.StringTable.yLaqVAZqY(996)), (string)ToBoxedInt(990));
            }
            else
            {
                byte[] currentHash = (byte[])DecodeUnits(EncodeString(GetUnicodeEncoding(), result));
                result = (string)ConcatStrings(result, currentHash[15].ToString((string)ToBoxedInt(996)));
                result = string.Concat(result, currentHash[7].ToString((string)ToBoxedInt(996)), (string)ToBoxedInt(990));
            }

            if (includeSeventhPart)
            {
                byte[] seventhHash = (byte[])DecodeUnits(EncodeString(GetUnicodeEncoding(), ReadSeventhPart()));
                result = (string)ConcatStrings(result, seventhHash[3].ToString(StringTable.StringTable.yLaqVAZqY(996)));
                result = (string)ConcatThree(result, seventhHash[11].ToString((string)ToBoxedInt(996)), ToBoxedInt(990));
            }
            else
            {
                // Trace with all four flags false: the string starts as yLaqVAZqY(1004). It gains
                // bytes 15 and 7 of its own array, then bytes 2 and 14 of the new string's array,
                // then bytes 1 and 9. Each pair is followed by the ToBoxedInt(990) piece, and then
                // the closing step runs. This branch passes the running string to oY5QuiWQs, not
                // DecodeUnits.
                byte[] currentHash = StringTable.StringTable.oY5QuiWQs(((Encoding)GetUnicodeEncoding()).GetBytes(result));
                result = (string)ConcatStrings(result, currentHash[2].ToString((string)ToBoxedInt(996)));
                result = (string)ConcatThree(result, currentHash[14].ToString((string)ToBoxedInt(996)), ToBoxedInt(990));
            }

            // GetDiskDriveSerial supplies the fourth slot. When the slot is disabled, bytes 1 and
            // 9 come from the running string's array instead.
            if (includeDiskSerial)
            {
                byte[] diskHash = (byte[])DecodeUnits(EncodeString(GetUnicodeEncoding(), GetDiskDriveSerial()));
                result = (string)ConcatStrings(result, diskHash[3].ToString((string)ToBoxedInt(996)));
                result = (string)ConcatThree(result, diskHash[11].ToString((string)ToBoxedInt(996)), ToBoxedInt(990));
            }
            else
            {
                byte[] currentHash = StringTable.StringTable.oY5QuiWQs(Encoding.Unicode.GetBytes(result));
                result = (string)ConcatStrings(result, currentHash[1].ToString(StringTable.StringTable.yLaqVAZqY(996)));
                result = (string)ConcatThree(result, currentHash[9].ToString((string)ToBoxedInt(996)), ToBoxedInt(990));
            }

            // In the closing step, the array for the complete string adds bytes 1 and 9 with no
            // trailing ToBoxedInt(990) piece, so the result always ends in formatted bytes.
            byte[] finalHash = (byte[])DecodeUnits(EncodeString(GetUnicodeEncoding(), result));
            result = (string)ConcatStrings(result, finalHash[1].ToString(StringTable.StringTable.yLaqVAZqY(996)));
            result += finalHash[9].ToString((string)ToBoxedInt(996));
            return result;
        }

        /// <summary>
        /// Uses the same slot scheme as ComposeStringFromBytes, with GetProcessorId in the first
        /// slot and ReadTenthPart in the fourth. The disabled branches read the same index pairs.
        /// However, the third and fourth disabled branches pass the running string to DecodeUnits
        /// rather than oY5QuiWQs, so the outputs of the two methods can differ even with the same
        /// flags.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static string ComposeStringFromBytesAlt(bool includeProcessorId, bool includeSixthPart, bool includeSeventhPart, bool includeTenthPart)
        {
            string result = "";
            SetMachineKeyStore(true);
            if (includeProcessorId)
            {
                byte[] processorHash = (byte[])DecodeUnits(((Encoding)GetUnicodeEncoding()).GetBytes(GetProcessorId()));
                result = (string)ConcatStrings(result, processorHash[3].ToString((string)ToBoxedInt(996)));
                result = (string)ConcatThree(result, processorHash[11].ToString(StringTable.StringTable.yLaqVAZqY(996)), StringTable.StringTable.yLaqVAZqY(990));
            }
            else
            {
                // As in ComposeStringFromBytes, a disabled first slot replaces the empty string
                // with yLaqVAZqY(1004).
                result = StringTable.StringTable.yLaqVAZqY(1004);
            }

            if (includeSixthPart)
            {
                byte[] sixthHash = (byte[])DecodeUnits(EncodeString(GetUnicodeEncoding(), ReadSixthPart()));
                result = (string)ConcatStrings(result, sixthHash[3].ToString((string)ToBoxedInt(996)));
                result = (string)ConcatThree(result, sixthHash[11].ToString((string)ToBoxedInt(996)), ToBoxedInt(990));
            }
            else
            {
                byte[] currentHash = (byte[])DecodeUnits(EncodeString(GetUnicodeEncoding(), result));
                result = (string)ConcatStrings(result, currentHash[15].ToString((string)ToBoxedInt(996)));
                result = string.Concat(result, currentHash[7].ToString((string)ToBoxedInt(996)), StringTable.StringTable.yLaqVAZqY(990));
            }

            if (includeSeventhPart)
            {
                byte[] seventhHash = (byte[])DecodeUnits(EncodeString(GetUnicodeEncoding(), ReadSeventhPart()));
                result = (string)ConcatStrings(result, seventhHash[3].ToString((string)ToBoxedInt(996)));
                result = string.Concat(result, seventhHash[11].ToString(StringTable.StringTable.yLaqVAZqY(996)), (string)ToBoxedInt(990));
            }
            else
            {
                byte[] currentHash = (byte[])DecodeUnits(Encoding.Unicode.GetBytes(result));
                result = (string)ConcatStrings(result, currentHash[2].ToString((string)ToBoxedInt(996)));
                result = string.Concat(result, currentHash[14].ToString(StringTable.StringTable.yLaqVAZqY(996)), (string)ToBoxedInt(990));
            }

            if (includeTenthPart)
            {
                // In this method, only this branch uses oY5QuiWQs; every other array comes from
                // DecodeUnits.
                byte[] tenthHash = StringTable.StringTable.oY5QuiWQs((byte[])EncodeString(GetUnicodeEncoding(), ReadTenthPart()));
                result = (string)ConcatStrings(result, tenthHash[3].ToString((string)ToBoxedInt(996)));
                result = (string)ConcatThree(result, tenthHash[11].ToString((string)ToBoxedInt(996)), ToBoxedInt(990));
            }
            else
            {
                byte[] currentHash = (byte[])DecodeUnits(EncodeString(Encoding.Unicode, result));
                result = (string)ConcatStrings(result, currentHash[1].ToString(StringTable.StringTable.yLaqVAZqY(996)));
                result = (string)ConcatThree(result, currentHash[9].ToString((string)ToBoxedInt(996)), StringTable.StringTable.yLaqVAZqY(990));
            }

            // The closing step appends bytes 1 and 9 of the whole string's array, again without a
            // trailing ToBoxedInt(990) piece.
            byte[] finalHash = (byte[])DecodeUnits(EncodeString(GetUnicodeEncoding(), result));
            result = (string)ConcatStrings(result, finalHash[1].ToString((string)ToBoxedInt(996)));
            result = (string)ConcatStrings(result, finalHash[9].ToString((string)ToBoxedInt(996)));
            return result;
        }

        /// <summary>
        /// Returns the first acceptable value of property yLaqVAZqY(1052) among the instances of
        /// the WMI class named by ToBoxedInt(1018), reduced to its last backslash-separated
        /// segment. For example, "A\B\C" becomes "C".
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static string ReadWmiLeafName()
        {
            if (cachedTextOneReady)
            {
                return cachedLeafName;
            }
            // Because the flag is set first, a failed attempt is never retried: the catch below
            // stores "", and that value is returned from then on.
            cachedTextOneReady = true;
            try
            {
                string text = string.Empty;
                ManagementClass managementClass = new ManagementClass((string)ToBoxedInt(1018));
                ManagementObjectCollection instances = (ManagementObjectCollection)QueryInstances(managementClass);
                ManagementObjectCollection.ManagementObjectEnumerator enumerator = (ManagementObjectCollection.ManagementObjectEnumerator)GetInstanceEnumerator(instances);
                try
                {
                    while (MoveNextEntry(enumerator))
                    {
                        ManagementObject item = (ManagementObject)GetCurrentEntry(enumerator);
                        // Any exception while reading this instance's properties is swallowed, and
                        // the loop moves on to the next instance.
                        try
                        {
                            // If a property check throws after text was set, the catch leaves text
                            // as it is. This guard then lets the remaining instances pass
                            // untouched, so that unfiltered value is the one returned.
                            if (IsEqual(text, string.Empty))
                            {
                                if (GetPropertyData(GetProperties(item), StringTable.StringTable.yLaqVAZqY(1052)) != null
                                    && GetPropertyValue(GetPropertyData(GetProperties(item), ToBoxedInt(1052))) != null)
                                {
                                    text = GetPropertyValue(GetPropertyData(GetProperties(item), ToBoxedInt(1052))).ToString();
                                    // A candidate is cleared when it contains the ToBoxedInt(1078)
                                    // text, when the upper-cased property 1096 contains the
                                    // ToBoxedInt(1118) text, or when property 1140 equals
                                    // ToBoxedInt(1170) or ToBoxedInt(1180). Each check runs only
                                    // if its property and value are present.
                                    if (text.Length > 0 && IndexOfText(text, ToBoxedInt(1078)) >= 0)
                                    {
                                        text = "";
                                    }
                                    if (((PropertyDataCollection)GetProperties(item))[(string)ToBoxedInt(1096)] != null
                                        && GetPropertyValue(GetPropertyData(GetProperties(item), ToBoxedInt(1096))) != null
                                        && ((string)ToUpperText(GetPropertyValue(GetPropertyData(item.Properties, ToBoxedInt(1096))).ToString())).IndexOf((string)ToBoxedInt(1118)) >= 0)
                                    {
                                        text = "";
                                    }
                                    if (((PropertyDataCollection)GetProperties(item))[(string)ToBoxedInt(1140)] != null
                                        && ((PropertyData)GetPropertyData(GetProperties(item), ToBoxedInt(1140))).Value != null)
                                    {
                                        if (IsEqual(GetPropertyValue(GetPropertyData(GetProperties(item), ToBoxedInt(1140))).ToString(), ToBoxedInt(1170)))
                                        {
                                            text = "";
                                        }
                                        if (GetPropertyValue(item.Properties[(string)ToBoxedInt(1140)]).ToString() == (string)ToBoxedInt(1180))
                                        {
                                            text = "";
                                        }
                                    }
                                    // A surviving candidate ends the loop. A rejected one is reset
                                    // to empty so the next instance is tried.
                                    if (GetLength(text) != 0)
                                    {
                                        break;
                                    }
                                    text = string.Empty;
                                }
                            }
                        }
                        catch
                        {
                        }
                    }
                }
                finally
                {
                    // The enumerator is disposed whether the loop ends normally, breaks early or
                    // throws, and this happens before the outer catch runs.
                    if (enumerator != null)
                    {
                        ((IDisposable)enumerator).Dispose();
                    }
                }
                if (IsEqual(text, string.Empty))
                {
                    text = "";
                }
                cachedLeafName = text;
                // A value with no backslash passes through unchanged, and one ending in a
                // backslash yields "".
                if (GetLength(cachedLeafName) > 0)
                {
                    string[] array = cachedLeafName.Split(new char[1] { '\\' });
                    cachedLeafName = array[array.Length - 1];
                }
            }
            catch
            {
                // Any failure while creating the class, querying it or enumerating its instances
                // leaves "" cached.
                cachedLeafName = "";
            }
            return cachedLeafName;
        }

        /// <summary>
        /// Runs the same search as ReadWmiLeafName with its own cache, but without the property
        /// 1096 test, so it can return a value that ReadWmiLeafName would reject.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static string ReadWmiLeafNameAlt()
        {
            if (alternateLeafNameResolved)
            {
                return cachedAlternateLeafName;
            }
            alternateLeafNameResolved = true;
            try
            {
                string text = string.Empty;
                ManagementClass managementClass = new ManagementClass((string)ToBoxedInt(1018));
                ManagementObjectCollection instances = (ManagementObjectCollection)QueryInstances(managementClass);
                ManagementObjectCollection.ManagementObjectEnumerator enumerator = instances.GetEnumerator();
                try
                {
                    while (MoveNextEntry(enumerator))
                    {
                        ManagementObject item = (ManagementObject)GetCurrentEntry(enumerator);
                        try
                        {
                            // As in ReadWmiLeafName, a throw after text is set skips the remaining
                            // instances and keeps that value.
                            if (text == string.Empty)
                            {
                                if (GetPropertyData(item.Properties, StringTable.StringTable.yLaqVAZqY(1052)) != null
                                    && GetPropertyValue(((PropertyDataCollection)GetProperties(item))[(string)ToBoxedInt(1052)]) != null)
                                {
                                    text = GetPropertyValue(GetPropertyData(GetProperties(item), ToBoxedInt(1052))).ToString();
                                    if (GetLength(text) > 0 && IndexOfText(text, ToBoxedInt(1078)) >= 0)
                                    {
                                        text = "";
                                    }
                                    // Here only the ToBoxedInt(1078) substring test and the two
                                    // property 1140 comparisons filter candidates.
                                    if (GetPropertyData(GetProperties(item), ToBoxedInt(1140)) != null
                                        && GetPropertyValue(GetPropertyData(GetProperties(item), ToBoxedInt(1140))) != null)
                                    {
                                        if (IsEqual(GetPropertyValue(item.Properties[(string)ToBoxedInt(1140)]).ToString(), ToBoxedInt(1170)))
                                        {
                                            text = "";
                                        }
                                        if (GetPropertyValue(GetPropertyData(GetProperties(item), StringTable.StringTable.yLaqVAZqY(1140))).ToString() == StringTable.StringTable.yLaqVAZqY(1180))
                                        {
                                            text = "";
                                        }
                                    }
                                    if (GetLength(text) != 0)
                                    {
                                        break;
                                    }
                                    text = string.Empty;
                                }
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
                        // DisposeObject releases the enumerator here, where ReadWmiLeafName casts
                        // it to IDisposable.
                        DisposeObject(enumerator);
                    }
                }
                if (IsEqual(text, string.Empty))
                {
                    text = "";
                }
                cachedAlternateLeafName = text;
                if (GetLength(cachedAlternateLeafName) > 0)
                {
                    // SplitText splits on backslash, and the last element becomes the cached
                    // value.
                    string[] array = (string[])SplitText(cachedAlternateLeafName, new char[1] { '\\' });
                    cachedAlternateLeafName = array[array.Length - 1];
                }
            }
            catch
            {
                // A failure leaves "" cached, and alternateLeafNameResolved stays true, so the
                // lookup is never retried.
                cachedAlternateLeafName = "";
            }
            return cachedAlternateLeafName;
        }
    }
}
