/*
 * Builds short machine codes from several identifier sources, and builds a cached, dash-grouped
 * key string from flagged key material. Execute runs at most once per process, guarded by
 * StrictMode. It first sets RequiredPrefix and ExpectedSuffix, then fills thskcImreQ from a
 * primary id and management instances, and fills ActiveCodes from three helper strings and two
 * management queries. Each code takes bytes 3 and 11 of a byte array derived from the UTF-16 text,
 * formats both with the format string from entry 996, joins them and upper-cases the result. The
 * static constructor resets all of this shared state before either method can run.
 */
using System;
using System.Collections;
using System.Management;
using System.Runtime.CompilerServices;
using System.Text;
using Licensing2;

#nullable disable
namespace Configuration
{
  internal sealed partial class CipherWorker
  {
    internal partial class HardwareInfo
    {
      /// <summary>
      /// Execute swallows failures source by source, so the lists can end up partly filled or
      /// empty. Nothing signals which sources contributed.
      /// </summary>
      [MethodImpl(MethodImplOptions.NoInlining)]
      public static void Execute()
      {
        if (CipherWorker.HardwareInfo.StrictMode)
          return;
        // The flag is set before any work is done. If the unprotected prefix or suffix steps below
        // throw, the exception reaches the caller, and every later call still returns at the guard
        // without retrying.
        CipherWorker.HardwareInfo.StrictMode = true;
        // Indexing bytes[3] and bytes[11] requires an array of at least 12 bytes, or an
        // IndexOutOfRangeException escapes. This block and the suffix block are not wrapped in
        // try.
        byte[] prefixBytes = (byte[]) CipherWorker.HardwareInfo.ConvertBytesHelper(CipherWorker.HardwareInfo.EncodeText(CipherWorker.HardwareInfo.GetUnicodeEncoding(), CipherWorker.HardwareInfo.GetEncodingHelper()));
        CipherWorker.HardwareInfo.RequiredPrefix = prefixBytes[3].ToString(AssemblyIntegrity.DecodeString(996));
        CipherWorker.HardwareInfo.RequiredPrefix += prefixBytes[11].ToString(AssemblyIntegrity.DecodeString(996));
        CipherWorker.HardwareInfo.RequiredPrefix = (string) CipherWorker.HardwareInfo.ToUpperText(CipherWorker.HardwareInfo.RequiredPrefix);
        // The suffix is built the same way as the prefix, but from
        // CipherWorker.GetCombinedIdentifier() and Encoding.Unicode instead of GetEncodingHelper
        // and GetUnicodeEncoding.
        byte[] suffixBytes = (byte[]) CipherWorker.HardwareInfo.ConvertBytesHelper(CipherWorker.HardwareInfo.EncodeText(Encoding.Unicode, CipherWorker.GetCombinedIdentifier()));
        CipherWorker.HardwareInfo.ExpectedSuffix = suffixBytes[3].ToString(AssemblyIntegrity.DecodeString(996));
        CipherWorker.HardwareInfo.ExpectedSuffix += suffixBytes[11].ToString((string) CipherWorker.HardwareInfo.ResolveString(996));
        CipherWorker.HardwareInfo.ExpectedSuffix = (string) CipherWorker.HardwareInfo.ToUpperText(CipherWorker.HardwareInfo.ExpectedSuffix);
        try
        {
          string primaryId = (string) CipherWorker.HardwareInfo.GetCryptoHelper();
          // Only a non-null id of exactly 12 characters that differs from entry 1710 yields a
          // code. Any other value adds nothing.
          if (primaryId != null && CipherWorker.HardwareInfo.GetTextLength(primaryId) == 12 && CipherWorker.HardwareInfo.StringNotEquals(primaryId, CipherWorker.HardwareInfo.ResolveString(1710)))
          {
            byte[] bytes = (byte[]) CipherWorker.HardwareInfo.ConvertBytesHelper(CipherWorker.HardwareInfo.EncodeText(Encoding.Unicode, primaryId));
            string code = bytes[3].ToString((string) CipherWorker.HardwareInfo.ResolveString(996));
            code += bytes[11].ToString(AssemblyIntegrity.DecodeString(996));
            code = code.ToUpper();
            // The duplicate check keeps each code once in thskcImreQ, so two sources that produce
            // the same two bytes count as one entry.
            if (!CipherWorker.HardwareInfo.ListContains(CipherWorker.HardwareInfo.thskcImreQ, code))
              CipherWorker.HardwareInfo.thskcImreQ.Add((object) code);
          }
        }
        catch
        {
        }
        try
        {
          // Enumerates every instance of the management class named by entry 1492. If opening the
          // class or listing its instances fails, the outer catch skips this whole source.
          ManagementClass managementClass = new ManagementClass(AssemblyIntegrity.DecodeString(1492));
          ManagementObjectCollection instances = managementClass.GetInstances();
          ManagementObjectCollection.ManagementObjectEnumerator enumerator = (ManagementObjectCollection.ManagementObjectEnumerator) CipherWorker.HardwareInfo.GetManagementEnumerator(instances);
          try
          {
            while (CipherWorker.HardwareInfo.MoveNextObject(enumerator))
            {
              ManagementObject instance = (ManagementObject) enumerator.Current;
              // The per-instance try means one instance with an unreadable property is skipped
              // while the loop keeps going.
              try
              {
                if (CipherWorker.HardwareInfo.GetManagementProperty(instance, CipherWorker.HardwareInfo.ResolveString(1584)) != null)
                {
                  // The property value is upper-cased and every occurrence of entry 1608 is
                  // removed before the length test. Removing that text first lets a value written
                  // with those separators still reach exactly 12 characters.
                  string address = (string) CipherWorker.HardwareInfo.ReplaceText(CipherWorker.HardwareInfo.GetManagementProperty(instance, CipherWorker.HardwareInfo.ResolveString(1584)).ToString().ToUpper(), AssemblyIntegrity.DecodeString(1608), "");
                  if (CipherWorker.HardwareInfo.GetTextLength(address) == 12 && CipherWorker.HardwareInfo.StringNotEquals(address, CipherWorker.HardwareInfo.ResolveString(1710)))
                  {
                    // This source uses AssemblyIntegrity.HashBytes rather than ConvertBytesHelper,
                    // so the same text yields different codes here than it does in the primary-id
                    // block.
                    byte[] bytes = AssemblyIntegrity.HashBytes((byte[]) CipherWorker.HardwareInfo.EncodeText(CipherWorker.HardwareInfo.GetUnicodeEncoding(), address));
                    string code = bytes[3].ToString(AssemblyIntegrity.DecodeString(996));
                    code = (string) CipherWorker.HardwareInfo.ConcatStrings(code, bytes[11].ToString((string) CipherWorker.HardwareInfo.ResolveString(996)));
                    code = (string) CipherWorker.HardwareInfo.ToUpperText(code);
                    if (!CipherWorker.HardwareInfo.ListContains(CipherWorker.HardwareInfo.thskcImreQ, code))
                      CipherWorker.HardwareInfo.AddToList(CipherWorker.HardwareInfo.thskcImreQ, code);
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
            // The enumerator is disposed even when the loop throws, releasing the underlying
            // management result set.
            if (enumerator != null)
              ((IDisposable) enumerator).Dispose();
          }
        }
        catch
        {
        }
        // The three helper strings share one try. If GetInstanceHelper throws, the secondary and
        // tertiary codes and both queries below are all skipped.
        try
        {
          // ActiveCodes is a separate list from thskcImreQ. Codes from these sources never mix
          // with the codes gathered above.
          byte[] bytes1 = (byte[]) CipherWorker.HardwareInfo.ConvertBytesHelper(((Encoding) CipherWorker.HardwareInfo.GetUnicodeEncoding()).GetBytes((string) CipherWorker.HardwareInfo.GetInstanceHelper()));
          string str1 = bytes1[3].ToString((string) CipherWorker.HardwareInfo.ResolveString(996));
          str1 = (string) CipherWorker.HardwareInfo.ConcatStrings(str1, bytes1[11].ToString((string) CipherWorker.HardwareInfo.ResolveString(996)));
          str1 = (string) CipherWorker.HardwareInfo.ToUpperText(str1);
          if (!CipherWorker.HardwareInfo.ActiveCodes.Contains((object) str1))
            CipherWorker.HardwareInfo.AddToList(CipherWorker.HardwareInfo.ActiveCodes, str1);
          byte[] bytes2 = (byte[]) CipherWorker.HardwareInfo.ConvertBytesHelper(((Encoding) CipherWorker.HardwareInfo.GetUnicodeEncoding()).GetBytes((string) CipherWorker.HardwareInfo.GetSecondaryHelper()));
          string str2 = bytes2[3].ToString(AssemblyIntegrity.DecodeString(996));
          str2 = (string) CipherWorker.HardwareInfo.ConcatStrings(str2, bytes2[11].ToString((string) CipherWorker.HardwareInfo.ResolveString(996)));
          str2 = (string) CipherWorker.HardwareInfo.ToUpperText(str2);
          if (!CipherWorker.HardwareInfo.ListContains(CipherWorker.HardwareInfo.ActiveCodes, str2))
            CipherWorker.HardwareInfo.ActiveCodes.Add((object) str2);
          // The tertiary helper's bytes go through HashBytes, unlike the first two helpers, which
          // use ConvertBytesHelper.
          byte[] bytes3 = AssemblyIntegrity.HashBytes(((Encoding) CipherWorker.HardwareInfo.GetUnicodeEncoding()).GetBytes((string) CipherWorker.HardwareInfo.GetTertiaryHelper()));
          string str3 = bytes3[3].ToString((string) CipherWorker.HardwareInfo.ResolveString(996));
          str3 += bytes3[11].ToString((string) CipherWorker.HardwareInfo.ResolveString(996));
          str3 = (string) CipherWorker.HardwareInfo.ToUpperText(str3);
          if (!CipherWorker.HardwareInfo.ListContains(CipherWorker.HardwareInfo.ActiveCodes, str3))
            CipherWorker.HardwareInfo.AddToList(CipherWorker.HardwareInfo.ActiveCodes, str3);
          // The inner try protects the two queries, so a query failure keeps the codes already
          // added from the three helpers.
          try
          {
            ManagementObjectSearcher managementObjectSearcher = new ManagementObjectSearcher((string) CipherWorker.HardwareInfo.ResolveString(1192));
            ManagementObjectCollection.ManagementObjectEnumerator driveEnumerator = (ManagementObjectCollection.ManagementObjectEnumerator) CipherWorker.HardwareInfo.GetManagementEnumerator(CipherWorker.HardwareInfo.RunManagementQuery(managementObjectSearcher));
            try
            {
              while (CipherWorker.HardwareInfo.MoveNextObject(driveEnumerator))
              {
                ManagementObject managementObject = (ManagementObject) CipherWorker.HardwareInfo.GetCurrentObject(driveEnumerator);
                // Each result must have property 1254 and property 1140 present. Property 1140
                // must also differ from both entry 1170 and entry 1180, or the result is skipped.
                if (CipherWorker.HardwareInfo.GetManagementProperty(managementObject, CipherWorker.HardwareInfo.ResolveString(1254)) == null)
                  continue;
                if (managementObject[(string) CipherWorker.HardwareInfo.ResolveString(1140)] == null)
                  continue;
                if (!CipherWorker.HardwareInfo.StringNotEquals(CipherWorker.HardwareInfo.GetManagementProperty(managementObject, CipherWorker.HardwareInfo.ResolveString(1140)).ToString(), AssemblyIntegrity.DecodeString(1170)))
                  continue;
                if (!CipherWorker.HardwareInfo.StringNotEquals(CipherWorker.HardwareInfo.GetManagementProperty(managementObject, CipherWorker.HardwareInfo.ResolveString(1140)).ToString(), CipherWorker.HardwareInfo.ResolveString(1180)))
                  continue;
                // The flag clears only when property 1096 exists and equals entry 1274. Any such
                // result is excluded.
                bool flag = true;
                if (managementObject[(string) CipherWorker.HardwareInfo.ResolveString(1096)] != null && CipherWorker.HardwareInfo.StringEquals(CipherWorker.HardwareInfo.GetManagementProperty(managementObject, CipherWorker.HardwareInfo.ResolveString(1096)).ToString(), CipherWorker.HardwareInfo.ResolveString(1274)))
                  flag = false;
                if (!flag)
                  continue;
                if (CipherWorker.HardwareInfo.GetManagementProperty(managementObject, AssemblyIntegrity.DecodeString(1308)) == null)
                  continue;
                object obj = managementObject[(string) CipherWorker.HardwareInfo.ResolveString(1308)];
                // Unlike the second query, this check trims first, so a value made only of spaces
                // is rejected here.
                if (obj == null || CipherWorker.HardwareInfo.StringEquals(obj.ToString().Trim(), string.Empty))
                  continue;
                // A value whose first character has code 31 is skipped before trimming, so a
                // leading char 31 is never seen by the later steps.
                if (CipherWorker.HardwareInfo.GetCharAt(obj.ToString(), 0) == CipherWorker.HardwareInfo.ToCharFromInt(31))
                  continue;
                string serial = (string) CipherWorker.HardwareInfo.TrimText(obj.ToString());
                // This check is defensive: the whitespace test above already guarantees a
                // non-empty string after trimming.
                if (CipherWorker.HardwareInfo.GetTextLength(serial) <= 0)
                  continue;
                // Drive-query codes use HashBytes, whereas the second query below uses
                // ConvertBytesHelper, so identical serial text from both queries can give
                // different codes.
                byte[] bytes = AssemblyIntegrity.HashBytes(((Encoding) CipherWorker.HardwareInfo.GetUnicodeEncoding()).GetBytes(serial));
                string code = bytes[3].ToString(AssemblyIntegrity.DecodeString(996));
                code = (string) CipherWorker.HardwareInfo.ConcatStrings(code, bytes[11].ToString(AssemblyIntegrity.DecodeString(996)));
                code = code.ToUpper();
                if (CipherWorker.HardwareInfo.ListContains(CipherWorker.HardwareInfo.ActiveCodes, code))
                  continue;
                CipherWorker.HardwareInfo.ActiveCodes.Add((object) code);
              }
            }
            finally
            {
              // Disposing here runs before the second searcher is created, so only one result
              // enumerator is open at a time.
              if (driveEnumerator != null)
                ((IDisposable) driveEnumerator).Dispose();
            }
            // The variable is reused for a second query, named by entry 1336, that reads property
            // 1308 as well.
            managementObjectSearcher = new ManagementObjectSearcher((string) CipherWorker.HardwareInfo.ResolveString(1336));
            ManagementObjectCollection results = (ManagementObjectCollection) CipherWorker.HardwareInfo.RunManagementQuery(managementObjectSearcher);
            ManagementObjectCollection.ManagementObjectEnumerator resultEnumerator = (ManagementObjectCollection.ManagementObjectEnumerator) CipherWorker.HardwareInfo.GetManagementEnumerator(results);
            try
            {
              while (resultEnumerator.MoveNext())
              {
                ManagementObject managementObject = (ManagementObject) CipherWorker.HardwareInfo.GetCurrentObject(resultEnumerator);
                if (CipherWorker.HardwareInfo.GetManagementProperty(managementObject, CipherWorker.HardwareInfo.ResolveString(1308)) == null)
                  continue;
                object obj = CipherWorker.HardwareInfo.GetManagementProperty(managementObject, CipherWorker.HardwareInfo.ResolveString(1308));
                if (obj == null)
                  continue;
                // Only an exact empty string is rejected here. A whitespace-only value passes, is
                // trimmed to empty below, and is then caught by the length check.
                if (CipherWorker.HardwareInfo.StringEquals(obj.ToString(), string.Empty))
                  continue;
                if (CipherWorker.HardwareInfo.GetCharAt(obj.ToString(), 0) == CipherWorker.HardwareInfo.ToCharFromInt(31))
                  continue;
                // After trimming, every occurrence of entry 320 is removed. A value consisting
                // only of that text ends up empty and is skipped.
                string serial = (string) CipherWorker.HardwareInfo.ReplaceText(CipherWorker.HardwareInfo.TrimText(obj.ToString()), CipherWorker.HardwareInfo.ResolveString(320), "");
                if (CipherWorker.HardwareInfo.GetTextLength(serial) <= 0)
                  continue;
                byte[] bytes = (byte[]) CipherWorker.HardwareInfo.ConvertBytesHelper(CipherWorker.HardwareInfo.EncodeText(CipherWorker.HardwareInfo.GetUnicodeEncoding(), serial));
                string code = bytes[3].ToString((string) CipherWorker.HardwareInfo.ResolveString(996));
                code += bytes[11].ToString((string) CipherWorker.HardwareInfo.ResolveString(996));
                code = (string) CipherWorker.HardwareInfo.ToUpperText(code);
                if (CipherWorker.HardwareInfo.ActiveCodes.Contains((object) code))
                  continue;
                CipherWorker.HardwareInfo.ActiveCodes.Add((object) code);
              }
            }
            finally
            {
              // Disposal goes through DisposeObject instead of a direct IDisposable cast, but it
              // runs under the same null guard.
              if (resultEnumerator != null)
                CipherWorker.HardwareInfo.DisposeObject(resultEnumerator);
            }
          }
          catch
          {
          }
        }
        catch
        {
        }
      }

      /// <summary>
      /// Returns the cached key when one is non-empty. Otherwise it derives a new key, caches it
      /// and returns it, with any failure replaced by the fallback from entry 1738.
      /// </summary>
      [MethodImpl(MethodImplOptions.NoInlining)]
      public static string BuildKey()
      {
        if (CipherWorker.HardwareInfo.GetTextLength(CipherWorker.HardwareInfo.CachedKey) > 0)
          return CipherWorker.HardwareInfo.CachedKey;
        try
        {
          // The material is built with the first three flags true and the last false.
          // BuildKeyMaterial is the wrapper that forwards to the same call.
          string str1 = CipherWorker.BuildFlaggedStringA(true, true, true, false);
          byte[] bytes = (byte[]) CipherWorker.HardwareInfo.ProcessPayload((object) str1);
          // StringHelpers.Initialize runs after the payload bytes are taken but before
          // ForwardStringDecode processes the same material.
          CipherWorker.StringHelpers.Initialize();
          byte[] valueBytes = (byte[]) CipherWorker.HardwareInfo.ForwardStringDecode((object) str1);
          // str1 is reused as the accumulator. Decoded bytes are appended first, then payload
          // bytes, each formatted with the entry 996 format.
          str1 = "";
          for (int index = 0; index < valueBytes.Length; ++index)
            str1 = (string) CipherWorker.HardwareInfo.ConcatStrings((object) str1, (object) valueBytes[index].ToString((string) CipherWorker.HardwareInfo.ResolveString(996)));
          for (int index = 0; index < bytes.Length; ++index)
            str1 = (string) CipherWorker.HardwareInfo.ConcatStrings((object) str1, (object) bytes[index].ToString(AssemblyIntegrity.DecodeString(996)));
          // Substring(0, 20) throws ArgumentOutOfRangeException when the accumulated text is
          // shorter than 20 characters. Control then goes to the catch and the fallback key is
          // used.
          str1 = (string) CipherWorker.HardwareInfo.SubstringOf((object) str1, 0, 20);
          // The 20 characters are cut at offsets 0, 4, 8, 12 and 16 into five groups of four, with
          // entry 990 placed between them. The result has 20 characters plus four separators.
          string[] strArray = new string[9];
          strArray[0] = (string) CipherWorker.HardwareInfo.SubstringOf((object) str1, 0, 4);
          strArray[1] = (string) CipherWorker.HardwareInfo.ResolveString(990);
          strArray[2] = (string) CipherWorker.HardwareInfo.SubstringOf((object) str1, 4, 4);
          strArray[3] = (string) CipherWorker.HardwareInfo.ResolveString(990);
          strArray[4] = (string) CipherWorker.HardwareInfo.SubstringOf((object) str1, 8, 4);
          strArray[5] = (string) CipherWorker.HardwareInfo.ResolveString(990);
          strArray[6] = str1.Substring(12, 4);
          strArray[7] = AssemblyIntegrity.DecodeString(990);
          strArray[8] = str1.Substring(16, 4);
          str1 = string.Concat(strArray);
          // Storing the result makes every later call return it from the length check at the top
          // without recomputing.
          return CipherWorker.HardwareInfo.CachedKey = str1;
        }
        catch
        {
          // The fallback is cached too. When it is non-empty, later calls return it directly
          // instead of trying the derivation again.
          CipherWorker.HardwareInfo.CachedKey = AssemblyIntegrity.DecodeString(1738);
        }
        return CipherWorker.HardwareInfo.CachedKey;
      }

      /// <summary>
      /// RunExternalTask and RunBackgroundTask run before any field below is assigned, so they see
      /// the fields' default values rather than these initial ones.
      /// </summary>
      [MethodImpl(MethodImplOptions.NoInlining)]
      static HardwareInfo()
      {
        CipherWorker.HardwareInfo.RunExternalTask();
        CipherWorker.HardwareInfo.RunBackgroundTask();
        // Both code lists start empty. Only Execute adds to them.
        CipherWorker.HardwareInfo.thskcImreQ = new ArrayList();
        CipherWorker.HardwareInfo.ActiveCodes = new ArrayList();
        CipherWorker.HardwareInfo.CachedKey = "";
        CipherWorker.HardwareInfo.IsInitialized = true;
        CipherWorker.HardwareInfo.RequiredPrefix = "";
        CipherWorker.HardwareInfo.ExpectedSuffix = "";
        // StrictMode starts false so that the first Execute call does its work and then closes the
        // guard.
        CipherWorker.HardwareInfo.StrictMode = false;
        CipherWorker.HardwareInfo.IsReady = true;
        CipherWorker.HardwareInfo.IncludeChecksum = true;
        CipherWorker.HardwareInfo.AllowEmptyInput = false;
      }

      /// <summary>
      /// Returns the decoded text as object, so callers cast it to string when they need one.
      /// </summary>
      [MethodImpl(MethodImplOptions.NoInlining)]
      internal static object ResolveString(int A_0) => (object) AssemblyIntegrity.DecodeString(A_0);

      /// <summary>
      /// Passes all four flags through unchanged to CipherWorker.BuildFlaggedStringA.
      /// </summary>
      [MethodImpl(MethodImplOptions.NoInlining)]
      internal static object BuildKeyMaterial(bool A_0, bool A_1, bool A_2, bool A_3) => (object) CipherWorker.BuildFlaggedStringA(A_0, A_1, A_2, A_3);

      /// <summary>
      /// Forwards to CipherWorker.ComputeSha256Bytes. An argument that is not a string throws
      /// InvalidCastException on the cast.
      /// </summary>
      [MethodImpl(MethodImplOptions.NoInlining)]
      internal static object ProcessPayload(object A_0) => (object) CipherWorker.ComputeSha256Bytes((string) A_0);

      /// <summary>
      /// Both arguments are cast to string. A null element is treated as empty by string.Concat,
      /// while any non-string argument throws InvalidCastException.
      /// </summary>
      [MethodImpl(MethodImplOptions.NoInlining)]
      internal static object ConcatStrings(object A_0, object A_1) => (object) string.Concat((string) A_0, (string) A_1);

      /// <summary>
      /// Throws ArgumentOutOfRangeException when A_1 plus A_2 exceeds the string length. BuildKey
      /// relies on that to reach its fallback.
      /// </summary>
      [MethodImpl(MethodImplOptions.NoInlining)]
      internal static object SubstringOf(object A_0, int A_1, int A_2) => (object) ((string) A_0).Substring(A_1, A_2);

      /// <summary>
      /// Concatenates the array in order. Its argument must be a string[], or the cast fails.
      /// </summary>
      [MethodImpl(MethodImplOptions.NoInlining)]
      internal static object JoinParts(object A_0) => (object) string.Concat((string[]) A_0);

      [MethodImpl(MethodImplOptions.NoInlining)]
      internal static bool AlwaysTrue() => true;

      [MethodImpl(MethodImplOptions.NoInlining)]
      internal static bool AlwaysFalse() => false;

      /// <summary>
      /// Uses the same flag order as BuildKeyMaterial but forwards to
      /// CipherWorker.BuildFlaggedStringB instead.
      /// </summary>
      [MethodImpl(MethodImplOptions.NoInlining)]
      internal static object BuildKeyMaterialAlt(bool A_0, bool A_1, bool A_2, bool A_3) => (object) CipherWorker.BuildFlaggedStringB(A_0, A_1, A_2, A_3);
    }
  }
}
