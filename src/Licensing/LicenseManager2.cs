/*
 * Keeps the process-wide licensing state in static fields, exposes it through plain get/set pairs,
 * and forwards key checks, machine-id lookup and data protection to CryptoHelper and key
 * composition to CipherWorker. The static constructor sets the defaults once, on first use of the
 * type. InitializeLicense later puts most fields back to those same defaults. The four handler
 * fields are changed only through lock-free compare-and-swap loops, so subscribers can be added or
 * removed from any thread. The other fields have no locking, so concurrent readers and writers see
 * whatever value was last stored.
 */
using System;
using System.Collections;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading;

namespace Licensing
{
    internal partial class LicenseManager2
    {
        private static bool isLicensed;
        private static bool isTrialActive;
        private static bool isOfflineMode;
        private static bool isTampered;
        private static bool isClockRolledBack;
        private static bool isNetworkChecked;
        private static int usageCount;
        private static int failureCount;
        private static string productKey;
        private static string hardwareId;
        private static int attemptCount;
        private static int gracePeriod;
        private static int checkLevel;
        private static LicenseModel.LicenseKind licenseType;
        private static DateTime installDate;
        /// <summary>
        /// Sorted by key. A fresh instance is created on each InitializeLicense call, so any
        /// reference a caller got earlier from GetCacheTable keeps pointing at the old table.
        /// </summary>
        private static SortedList cacheTable;
        private static byte[] licenseData;
        /// <summary>
        /// The four handler fields below are each written only by their Add/Remove pair, which use
        /// Interlocked.CompareExchange rather than a plain event field.
        /// </summary>
        private static StatusChangedHandler statusChanged;
        private static DataReceivedHandler dataReceived;
        private static ValidationFailedHandler validationFailed;
        private static ExpiryWarningHandler expiryWarning;

        /// <summary>
        /// Resets the flags, counters, hardware id, license kind, cache table and license data to
        /// the values the static constructor uses. productKey and installDate are not touched here,
        /// so they keep whatever they held before the call.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void InitializeLicense()
        {
            isLicensed = false;
            isTrialActive = false;
            isOfflineMode = false;
            isTampered = false;
            isClockRolledBack = false;
            isNetworkChecked = false;
            usageCount = 0;
            failureCount = 0;
            hardwareId = (string)Licensing2.AssemblyIntegrity.DecodeString(5762);
            // The attempt count and check level restart at 1, not 0, matching the static
            // constructor.
            attemptCount = 1;
            gracePeriod = 0;
            checkLevel = 1;
            licenseType = LicenseModel.LicenseKind.Trial_Days;
            cacheTable = new SortedList();
            // Replaced with an empty array rather than null, so callers of GetLicenseData get a
            // Length of 0 instead of a null reference.
            licenseData = new byte[0];
        }

        /// <summary>
        /// Combines the handler into the current list and publishes it only if the field still
        /// holds the list that was read. If thread A reads list X, then thread B stores Y, A's
        /// CompareExchange returns Y. Y differs from X, so A loops and combines with Y, and B's
        /// handler is not lost.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void AddStatusChanged(StatusChangedHandler handler)
        {
            StatusChangedHandler current = statusChanged;
            StatusChangedHandler previous;
            do
            {
                previous = current;
                // Delegate.Combine with a null current list returns the handler itself. Combining
                // with a null handler returns the list unchanged.
                StatusChangedHandler combined = (StatusChangedHandler)Delegate.Combine(previous, handler);
                current = Interlocked.CompareExchange(ref statusChanged, combined, previous);
            }
            while ((object)current != (object)previous);
        }

        /// <summary>
        /// Same retry loop as AddStatusChanged, using Delegate.Remove. That drops the last matching
        /// occurrence of the handler. If the handler is absent, the list is stored back unchanged.
        /// Removing the only subscriber leaves the field null.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void RemoveStatusChanged(StatusChangedHandler handler)
        {
            StatusChangedHandler current = statusChanged;
            StatusChangedHandler previous;
            do
            {
                previous = current;
                StatusChangedHandler remaining = (StatusChangedHandler)Delegate.Remove(previous, handler);
                current = Interlocked.CompareExchange(ref statusChanged, remaining, previous);
            }
            while ((object)current != (object)previous);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetMachineId()
        {
            // The cast throws InvalidCastException if the helper returns a non-string object; a
            // null result passes through as null.
            return (string)CryptoHelper.GetMachineId();
        }

        /// <summary>
        /// Same compare-and-swap pattern as AddStatusChanged, applied to dataReceived.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void AddDataReceived(DataReceivedHandler handler)
        {
            DataReceivedHandler current = dataReceived;
            DataReceivedHandler previous;
            do
            {
                previous = current;
                DataReceivedHandler combined = (DataReceivedHandler)Delegate.Combine(previous, handler);
                current = Interlocked.CompareExchange(ref dataReceived, combined, previous);
            }
            while ((object)current != (object)previous);
        }

        /// <summary>
        /// Mirrors RemoveStatusChanged for dataReceived.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void RemoveDataReceived(DataReceivedHandler handler)
        {
            DataReceivedHandler current = dataReceived;
            DataReceivedHandler previous;
            do
            {
                previous = current;
                DataReceivedHandler remaining = (DataReceivedHandler)Delegate.Remove(previous, handler);
                current = Interlocked.CompareExchange(ref dataReceived, remaining, previous);
            }
            while ((object)current != (object)previous);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool AreEqual(string left, string right)
        {
            return CryptoHelper.AreEqual(left, right);
        }

        /// <summary>
        /// Same compare-and-swap pattern as AddStatusChanged, applied to validationFailed.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void AddValidationFailed(ValidationFailedHandler handler)
        {
            ValidationFailedHandler current = validationFailed;
            ValidationFailedHandler previous;
            do
            {
                previous = current;
                ValidationFailedHandler combined = (ValidationFailedHandler)Delegate.Combine(previous, handler);
                current = Interlocked.CompareExchange(ref validationFailed, combined, previous);
            }
            while ((object)current != (object)previous);
        }

        /// <summary>
        /// Mirrors RemoveStatusChanged for validationFailed.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void RemoveValidationFailed(ValidationFailedHandler handler)
        {
            ValidationFailedHandler current = validationFailed;
            ValidationFailedHandler previous;
            do
            {
                previous = current;
                ValidationFailedHandler remaining = (ValidationFailedHandler)Delegate.Remove(previous, handler);
                current = Interlocked.CompareExchange(ref validationFailed, remaining, previous);
            }
            while ((object)current != (object)previous);
        }

        /// <summary>
        /// When the input has bytes, the caller's own array is passed on, not a copy, so any change
        /// Protect makes is visible to the caller.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void ProtectLicenseData(byte[] data)
        {
            byte[] buffer = data;
            if (data == null || data.Length == 0)
            {
                // A null or empty input is replaced by a single zero byte, so Protect always
                // receives at least one byte. An empty license file therefore ends up as a
                // one-byte buffer.
                buffer = new byte[1];
            }
            new CryptoHelper().Protect(buffer);
        }

        /// <summary>
        /// Same compare-and-swap pattern as AddStatusChanged, applied to expiryWarning.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void AddExpiryWarning(ExpiryWarningHandler handler)
        {
            ExpiryWarningHandler current = expiryWarning;
            ExpiryWarningHandler previous;
            do
            {
                previous = current;
                ExpiryWarningHandler combined = (ExpiryWarningHandler)Delegate.Combine(previous, handler);
                current = Interlocked.CompareExchange(ref expiryWarning, combined, previous);
            }
            while ((object)current != (object)previous);
        }

        /// <summary>
        /// Mirrors RemoveStatusChanged for expiryWarning.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void RemoveExpiryWarning(ExpiryWarningHandler handler)
        {
            ExpiryWarningHandler current = expiryWarning;
            ExpiryWarningHandler previous;
            do
            {
                previous = current;
                ExpiryWarningHandler remaining = (ExpiryWarningHandler)Delegate.Remove(previous, handler);
                current = Interlocked.CompareExchange(ref expiryWarning, remaining, previous);
            }
            while ((object)current != (object)previous);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool ValidateKey(string key)
        {
            return CryptoHelper.ValidateKey(key);
        }

        /// <summary>
        /// Reads the file into an array sized to the stream length and hands it to
        /// ProtectLicenseData. The bytes are not stored in licenseData. FileMode.Open throws if the
        /// file does not exist.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void LoadLicenseFile(string path)
        {
            FileStream stream = new FileStream(path, FileMode.Open, FileAccess.Read);
            byte[] data = new byte[stream.Length];
            stream.Read(data, 0, data.Length);
            stream.Close();
            ProtectLicenseData(data);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool GetIsLicensed()
        {
            return isLicensed;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void SetIsLicensed(bool value)
        {
            isLicensed = value;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetProductKey()
        {
            return productKey;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void SetProductKey(string value)
        {
            productKey = value;
        }

        /// <summary>
        /// Reads and writes the same field that InitializeLicense and the static constructor set
        /// from the decoded string.
        /// </summary>
        public static string License_HardwareID
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return hardwareId;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                hardwareId = value;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool GetIsTrialActive()
        {
            return isTrialActive;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void SetIsTrialActive(bool value)
        {
            isTrialActive = value;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool GetIsOfflineMode()
        {
            return isOfflineMode;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void SetIsOfflineMode(bool value)
        {
            isOfflineMode = value;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool GetIsTampered()
        {
            return isTampered;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void SetIsTampered(bool value)
        {
            isTampered = value;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool GetIsClockRolledBack()
        {
            return isClockRolledBack;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void SetIsClockRolledBack(bool value)
        {
            isClockRolledBack = value;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool GetIsNetworkChecked()
        {
            return isNetworkChecked;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void SetIsNetworkChecked(bool value)
        {
            isNetworkChecked = value;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static int GetUsageCount()
        {
            return usageCount;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void SetUsageCount(int value)
        {
            usageCount = value;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static int GetFailureCount()
        {
            return failureCount;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void SetFailureCount(int value)
        {
            failureCount = value;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static int GetCheckLevel()
        {
            return checkLevel;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void SetCheckLevel(int value)
        {
            checkLevel = value;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static int GetAttemptCount()
        {
            return attemptCount;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void SetAttemptCount(int value)
        {
            attemptCount = value;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static int GetGracePeriod()
        {
            return gracePeriod;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void SetGracePeriod(int value)
        {
            gracePeriod = value;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static LicenseModel.LicenseKind GetLicenseType()
        {
            return licenseType;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void SetLicenseType(LicenseModel.LicenseKind value)
        {
            licenseType = value;
        }

        /// <summary>
        /// Returns the stored array itself, so a caller that changes its elements changes the
        /// shared state.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static byte[] GetLicenseData()
        {
            return licenseData;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void SetLicenseData(byte[] value)
        {
            licenseData = value;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static DateTime GetInstallDate()
        {
            return installDate;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void SetInstallDate(DateTime value)
        {
            installDate = value;
        }

        /// <summary>
        /// Returns the live table. SortedList is not synchronized, so callers that share it across
        /// threads must coordinate access themselves.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static SortedList GetCacheTable()
        {
            return cacheTable;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void SetCacheTable(SortedList value)
        {
            cacheTable = value;
        }

        /// <summary>
        /// The arguments are passed on in a different order: (second, fourth, first, third). For
        /// example, BuildLicenseKey(true, false, false, false) calls ComposeFallbackKey(false,
        /// false, true, false).
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string BuildLicenseKey(bool first, bool second, bool third, bool fourth)
        {
            return Configuration.CipherWorker.ComposeFallbackKey(second, fourth, first, third);
        }

        /// <summary>
        /// Private, so only code inside this class can create an instance. Each new instance is
        /// passed to RegisterInstance as soon as it is built.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private LicenseManager2()
        {
            Bootstrap.Launcher.DoNothing();
            RegisterInstance(this);
        }

        /// <summary>
        /// Runs once, before the first static member is used. The resource handler is registered
        /// before any field is assigned, which means it happens before the DecodeString calls
        /// below.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        static LicenseManager2()
        {
            Bootstrap.Resources.ResourceLoader.EnsureHandlerRegistered();
            Bootstrap.Launcher.DoNothing();
            isLicensed = false;
            isTrialActive = false;
            isOfflineMode = false;
            isTampered = false;
            isClockRolledBack = false;
            isNetworkChecked = false;
            usageCount = 0;
            failureCount = 0;
            // The product key and hardware id start out equal, because both are decoded from the
            // same id.
            productKey = (string)Licensing2.AssemblyIntegrity.DecodeString(5762);
            hardwareId = (string)Licensing2.AssemblyIntegrity.DecodeString(5762);
            attemptCount = 1;
            gracePeriod = 0;
            checkLevel = 1;
            licenseType = LicenseModel.LicenseKind.Trial_Days;
            // Local time at the moment the type is first initialized.
            installDate = DateTime.Now;
            cacheTable = new SortedList();
            licenseData = new byte[0];
        }
    }
}
