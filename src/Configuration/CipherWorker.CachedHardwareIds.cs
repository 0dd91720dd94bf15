/*
 * Produces identifying strings by querying WMI instances through System.Management and by calling
 * helper methods, then holds several of them in static fields. Most getters share one caching
 * pattern: a static bool flag guards a static string, so the first call does the work and later
 * calls return the stored value. Where the work is wrapped in try/catch, the flag is set even
 * after an exception, so a failed lookup is never retried. GetCombinedIdentifier builds its value
 * partly from ReadSecondaryId. The three WMI readers that use key 860 each return the first usable
 * value of one property across all instances.
 */
using System.Management;
using System.Runtime.CompilerServices;

namespace Configuration
{
    internal sealed partial class CipherWorker
    {
        /// <summary>
        /// On the first call this starts from the result of q1GA3pdfEIYLqZx3G13. It queries WMI
        /// only when bGItISJNJUbbUQEqPYm returns 0 for that result. Any exception leaves
        /// CachedText9 unassigned for this call, but CachedFlag9 is still set.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static string GetMacAddress2()
        {
            if (!CipherWorker.CachedFlag9)
            {
                try
                {
                    string text = (string)CipherWorker.q1GA3pdfEIYLqZx3G13();
                    // A non-zero check result skips the WMI query, and the first value is cached
                    // unchanged.
                    bool flag1 = (CipherWorker.bGItISJNJUbbUQEqPYm(text) == 0);
                    if (flag1)
                    {
                        text = string.Empty;
                        ManagementClass managementClass = new ManagementClass((string)CipherWorker.QprnDpCrNETfsMuLH6c(1492));
                        // NMCDJgJuaDxWGNBVNJm is applied to the class object, and its result is
                        // used as the collection of instances to scan.
                        ManagementObjectCollection managementObjectCollection = (ManagementObjectCollection)CipherWorker.NMCDJgJuaDxWGNBVNJm(managementClass);
                        using (ManagementObjectCollection.ManagementObjectEnumerator enumerator = managementObjectCollection.GetEnumerator())
                        {
                            while (enumerator.MoveNext())
                            {
                                ManagementObject managementObject = (ManagementObject)enumerator.Current;
                                // Checked before each instance rather than after it. This stops
                                // the scan once HkqP43JBhfXKUUZNe9y(text, string.Empty) turns
                                // false after text was assigned below.
                                bool flag2 = !CipherWorker.HkqP43JBhfXKUUZNe9y(text, string.Empty);
                                if (flag2)
                                {
                                    break;
                                }
                                // This inner try means an exception while reading one instance
                                // only skips that instance, and the loop goes on to the next.
                                try
                                {
                                    // The property under key 1562 is checked for null before it is
                                    // cast to bool. Without this check, the cast would throw for
                                    // instances that lack a value.
                                    if (managementObject[(string)CipherWorker.QprnDpCrNETfsMuLH6c(1562)] != null)
                                    {
                                        // An instance qualifies only if three things hold: the key
                                        // 1562 flag is true, the key 1584 value is non-null, and
                                        // bGItISJNJUbbUQEqPYm of that value's text is greater than
                                        // 0.
                                        if ((bool)CipherWorker.RkUnVlJp0BxUyUH2FUs(managementObject, CipherWorker.QprnDpCrNETfsMuLH6c(1562))
                                            && CipherWorker.RkUnVlJp0BxUyUH2FUs(managementObject, CipherWorker.QprnDpCrNETfsMuLH6c(1584)) != null
                                            && CipherWorker.bGItISJNJUbbUQEqPYm(CipherWorker.RkUnVlJp0BxUyUH2FUs(managementObject, CipherWorker.QprnDpCrNETfsMuLH6c(1584)).ToString()) > 0)
                                        {
                                            text = (string)CipherWorker.wR7u2EdgKhFeCs8u7TC(CipherWorker.RkUnVlJp0BxUyUH2FUs(managementObject, CipherWorker.QprnDpCrNETfsMuLH6c(1584)).ToString());
                                            // The transformed value goes through
                                            // Xoy07WJr4py1KjLbOXl with the key 1608 string and an
                                            // empty string. The result is what gets cached.
                                            text = (string)CipherWorker.Xoy07WJr4py1KjLbOXl(text, CipherWorker.QprnDpCrNETfsMuLH6c(1608), "");
                                        }
                                    }
                                }
                                catch
                                {
                                }
                            }
                        }
                    }
                    // Reached only when nothing threw. If no instance qualified, text is still
                    // string.Empty from the reset above.
                    CipherWorker.CachedText9 = text;
                }
                catch
                {
                }
                CipherWorker.CachedFlag9 = true;
            }
            if (CipherWorker.CachedText9 == string.Empty)
            {
                CipherWorker.CachedText9 = "";
            }
            return CipherWorker.CachedText9;
        }

        /// <summary>
        /// Caches what wwkdF6Jlyv7hCWTmANV returns for three inputs: AMYv3vds6FToK2K0Nwf(), the key
        /// 990 string and VBWAwedXhAnYwP4DcdZ(). SDakFUALO9 is set whether or not the call threw,
        /// so it runs at most once.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static string ReadSystemValue()
        {
            if (!CipherWorker.SDakFUALO9)
            {
                try
                {
                    CipherWorker.saek6apsdO = (string)CipherWorker.wwkdF6Jlyv7hCWTmANV(CipherWorker.AMYv3vds6FToK2K0Nwf(), CipherWorker.QprnDpCrNETfsMuLH6c(990), CipherWorker.VBWAwedXhAnYwP4DcdZ());
                }
                catch
                {
                }
                CipherWorker.SDakFUALO9 = true;
            }
            if (CipherWorker.HkqP43JBhfXKUUZNe9y(CipherWorker.saek6apsdO, string.Empty))
            {
                CipherWorker.saek6apsdO = "";
            }
            return CipherWorker.saek6apsdO;
        }

        /// <summary>
        /// Puts five strings in a fixed order and passes the array to nfdV4tdCLhJYTEblqfa. The
        /// order is the AMYv3vds6FToK2K0Nwf() result, the key 990 string, ReadSecondaryId(), the
        /// key 990 string again, and the YgRcS3dcobLagDxL39K() result. The same key 990 string is
        /// used in ReadSystemValue.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static string GetCombinedIdentifier()
        {
            if (!CipherWorker.CachedFlag11)
            {
                try
                {
                    string[] array = new string[5];
                    array[0] = (string)CipherWorker.AMYv3vds6FToK2K0Nwf();
                    array[1] = (string)CipherWorker.QprnDpCrNETfsMuLH6c(990);
                    // ReadSecondaryId keeps its own cache, so this reuses its stored value if that
                    // method was already called.
                    array[2] = CipherWorker.ReadSecondaryId();
                    array[3] = (string)CipherWorker.QprnDpCrNETfsMuLH6c(990);
                    array[4] = (string)CipherWorker.YgRcS3dcobLagDxL39K();
                    CipherWorker.CachedText11 = (string)CipherWorker.nfdV4tdCLhJYTEblqfa(array);
                }
                catch
                {
                }
                // Set even when building the array threw, so a failure here is not retried on
                // later calls.
                CipherWorker.CachedFlag11 = true;
            }
            if (CipherWorker.HkqP43JBhfXKUUZNe9y(CipherWorker.CachedText11, string.Empty))
            {
                CipherWorker.CachedText11 = "";
            }
            return CipherWorker.CachedText11;
        }

        /// <summary>
        /// Unlike the WMI getters, this has no try/catch. If zAom0RdJaEVuRvmvfZ8 throws, the
        /// exception reaches the caller and CachedFlag12 stays false, so the next call tries again.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static string ReadAlternateId()
        {
            if (!CipherWorker.CachedFlag12)
            {
                CipherWorker.CachedText12 = (string)CipherWorker.zAom0RdJaEVuRvmvfZ8();
                CipherWorker.CachedFlag12 = true;
            }
            return CipherWorker.CachedText12;
        }

        /// <summary>
        /// Not cached: every call queries WMI again. It returns the first value of the key 1614
        /// property for which bGItISJNJUbbUQEqPYm is non-zero. A failure anywhere outside the
        /// per-instance try returns "".
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static string ReadFirstNonEmptyProperty()
        {
            string result;
            try
            {
                string text = string.Empty;
                ManagementClass managementClass = new ManagementClass((string)CipherWorker.QprnDpCrNETfsMuLH6c(860));
                ManagementObjectCollection managementObjectCollection = (ManagementObjectCollection)CipherWorker.NMCDJgJuaDxWGNBVNJm(managementClass);
                using (ManagementObjectCollection.ManagementObjectEnumerator enumerator = (ManagementObjectCollection.ManagementObjectEnumerator)CipherWorker.WhXVRtJyS3XBaVkHJDM(managementObjectCollection))
                {
                    // Instead of calling MoveNext directly, the loop is driven by
                    // fsxbF4J4RKHFoy4h2bG on the enumerator obtained from WhXVRtJyS3XBaVkHJDM.
                    while (CipherWorker.fsxbF4J4RKHFoy4h2bG(enumerator))
                    {
                        ManagementObject managementObject = (ManagementObject)enumerator.Current;
                        try
                        {
                            if (managementObject.Properties[Licensing2.AssemblyIntegrity.DecodeString(1614)] != null)
                            {
                                // Together with the break below, the HkqP43JBhfXKUUZNe9y guard
                                // makes the first qualifying instance win. Later instances cannot
                                // overwrite its value.
                                if (CipherWorker.jrGLVmJTEcFFgs6T8M9(((PropertyDataCollection)CipherWorker.BTthcNJhypbJ5pgI4GT(managementObject))[Licensing2.AssemblyIntegrity.DecodeString(1614)]) != null
                                    && CipherWorker.HkqP43JBhfXKUUZNe9y(text, string.Empty))
                                {
                                    text = CipherWorker.jrGLVmJTEcFFgs6T8M9(((PropertyDataCollection)CipherWorker.BTthcNJhypbJ5pgI4GT(managementObject))[(string)CipherWorker.QprnDpCrNETfsMuLH6c(1614)]).ToString();
                                    if (CipherWorker.bGItISJNJUbbUQEqPYm(text) != 0)
                                    {
                                        break;
                                    }
                                    // A rejected value is cleared so the guard above still lets
                                    // the next instance be tried. For example, if the instances
                                    // give "" and then "A", the result is "A".
                                    text = string.Empty;
                                }
                            }
                        }
                        catch
                        {
                        }
                    }
                }
                if (CipherWorker.HkqP43JBhfXKUUZNe9y(text, string.Empty))
                {
                    text = "";
                }
                result = text;
            }
            catch
            {
                result = "";
            }
            return result;
        }

        /// <summary>
        /// Uses the same unguarded caching as ReadAlternateId, here with wq8aRgddeCVPe2kqkk0. An
        /// exception from it also escapes GetCombinedIdentifier's try, where it is swallowed.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static string ReadSecondaryId()
        {
            if (!CipherWorker.CachedFlag13)
            {
                CipherWorker.CachedText13 = (string)CipherWorker.wq8aRgddeCVPe2kqkk0();
                CipherWorker.CachedFlag13 = true;
            }
            return CipherWorker.CachedText13;
        }

        /// <summary>
        /// Not cached. It scans the same key 860 instances for the key 776 property and returns the
        /// first value whose string has a non-zero Length. On any outer failure it returns "".
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static string ReadFirstPropertyDataValue()
        {
            string result;
            try
            {
                string text = string.Empty;
                ManagementClass managementClass = new ManagementClass((string)CipherWorker.QprnDpCrNETfsMuLH6c(860));
                ManagementObjectCollection managementObjectCollection = (ManagementObjectCollection)CipherWorker.NMCDJgJuaDxWGNBVNJm(managementClass);
                using (ManagementObjectCollection.ManagementObjectEnumerator enumerator = (ManagementObjectCollection.ManagementObjectEnumerator)CipherWorker.WhXVRtJyS3XBaVkHJDM(managementObjectCollection))
                {
                    while (enumerator.MoveNext())
                    {
                        ManagementObject managementObject = (ManagementObject)enumerator.Current;
                        try
                        {
                            // Only instances seen while text is still empty are examined. Since
                            // the loop breaks on success, this test mainly matters after a
                            // rejected value has been reset.
                            if (text == string.Empty)
                            {
                                if (CipherWorker.w5sKK4JZPZHMT4dsUay(CipherWorker.BTthcNJhypbJ5pgI4GT(managementObject), Licensing2.AssemblyIntegrity.DecodeString(776)) != null
                                    && CipherWorker.jrGLVmJTEcFFgs6T8M9(((PropertyDataCollection)CipherWorker.BTthcNJhypbJ5pgI4GT(managementObject))[Licensing2.AssemblyIntegrity.DecodeString(776)]) != null)
                                {
                                    text = ((PropertyData)CipherWorker.w5sKK4JZPZHMT4dsUay(CipherWorker.BTthcNJhypbJ5pgI4GT(managementObject), CipherWorker.QprnDpCrNETfsMuLH6c(776))).Value.ToString();
                                    // A zero-length string is discarded, and the scan continues
                                    // with the next instance.
                                    if (text.Length != 0)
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
                if (CipherWorker.HkqP43JBhfXKUUZNe9y(text, string.Empty))
                {
                    text = "";
                }
                result = text;
            }
            catch
            {
                result = "";
            }
            return result;
        }

        /// <summary>
        /// ReadInstanceProperty catches every exception and returns "", so the flag is always set
        /// after the first call. Whatever that call produced, even "" after a failure, is kept for
        /// later calls.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static string GetCachedInstanceProperty()
        {
            if (!CipherWorker.CachedFlag14)
            {
                CipherWorker.CachedText14 = CipherWorker.ReadInstanceProperty();
                CipherWorker.CachedFlag14 = true;
            }
            return CipherWorker.CachedText14;
        }

        /// <summary>
        /// Enumerates instances from GetInstances on the key 860 class and returns the first value
        /// of the key 1308 property for which bGItISJNJUbbUQEqPYm is non-zero.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static string ReadInstanceProperty()
        {
            try
            {
                string text = string.Empty;
                ManagementClass managementClass = new ManagementClass((string)CipherWorker.QprnDpCrNETfsMuLH6c(860));
                ManagementObjectCollection instances = managementClass.GetInstances();
                using (ManagementObjectCollection.ManagementObjectEnumerator enumerator = (ManagementObjectCollection.ManagementObjectEnumerator)CipherWorker.WhXVRtJyS3XBaVkHJDM(instances))
                {
                    while (CipherWorker.fsxbF4J4RKHFoy4h2bG(enumerator))
                    {
                        ManagementObject managementObject = (ManagementObject)enumerator.Current;
                        try
                        {
                            // Same first-wins guard as in ReadFirstNonEmptyProperty. A value is
                            // taken only while text still compares equal to string.Empty.
                            if (CipherWorker.HkqP43JBhfXKUUZNe9y(text, string.Empty))
                            {
                                if (CipherWorker.w5sKK4JZPZHMT4dsUay(CipherWorker.BTthcNJhypbJ5pgI4GT(managementObject), CipherWorker.QprnDpCrNETfsMuLH6c(1308)) != null
                                    && CipherWorker.jrGLVmJTEcFFgs6T8M9(CipherWorker.w5sKK4JZPZHMT4dsUay(CipherWorker.BTthcNJhypbJ5pgI4GT(managementObject), CipherWorker.QprnDpCrNETfsMuLH6c(1308))) != null)
                                {
                                    text = CipherWorker.jrGLVmJTEcFFgs6T8M9(((PropertyDataCollection)CipherWorker.BTthcNJhypbJ5pgI4GT(managementObject))[(string)CipherWorker.QprnDpCrNETfsMuLH6c(1308)]).ToString();
                                    if (CipherWorker.bGItISJNJUbbUQEqPYm(text) != 0)
                                    {
                                        break;
                                    }
                                    // Cleared after a rejected value so that a later instance can
                                    // still supply one.
                                    text = string.Empty;
                                }
                            }
                        }
                        catch
                        {
                        }
                    }
                }
                if (text == string.Empty)
                {
                    text = "";
                }
                return text;
            }
            catch
            {
                // Any failure in creating the class, querying it or enumerating it yields ""
                // instead of an exception.
                string result = "";
                return result;
            }
        }
    }
}
