/*
 * Reads network adapter hardware addresses through the Windows IP Helper API and holds number
 * helpers for the BigNumber type. Both address readers size a native buffer with one probe call,
 * grow it once if asked, and then read the adapter records that GetAdaptersInfo writes into that
 * buffer as a linked list. The format string for each address byte and the exception text both
 * come from CryptoHost.Lookup by numeric id. Helpers.Evaluate runs a Euclidean division loop over
 * BigNumber values, and the small object-typed wrappers next to it cast their arguments back to
 * BigNumber and forward them to operators or shared methods.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;

namespace Licensing
{
    internal sealed partial class CryptoHelper
    {
        /// <summary>
        /// Wraps GetAdaptersInfo. Every failure, native or managed, is swallowed, so callers get an
        /// empty result instead of an exception.
        /// </summary>
        internal class AdapterProbe
        {
            /// <summary>
            /// Writes adapter records into buffer and updates size. The return value is a Win32
            /// status code, and 0 means success.
            /// </summary>
            [System.Runtime.InteropServices.DllImport("iphlpapi.dll", EntryPoint = "GetAdaptersInfo", CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
            public static extern int GetAdaptersInfo(IntPtr buffer, ref long size);

            /// <summary>
            /// Reads only the record at the start of the buffer and ignores its Next pointer. The
            /// result is an empty string if the call fails or throws.
            /// </summary>
            internal static string GetMacAddress()
            {
                string text = string.Empty;
                try
                {
                    // The first call gets room for exactly one record. On a machine with more
                    // adapters it fails, and the needed byte count is written back into size.
                    long size = Marshal.SizeOf(typeof(CryptoHelper.AdapterInfo));
                    IntPtr buffer = Marshal.AllocHGlobal(new IntPtr(size));
                    int result = AdapterProbe.GetAdaptersInfo(buffer, ref size);
                    // Status 111 is the only case that is retried, once, with the size the first
                    // call reported. Any other nonzero status leaves text empty.
                    if (result == 111)
                    {
                        buffer = Marshal.ReAllocHGlobal(buffer, new IntPtr(size));
                        result = AdapterProbe.GetAdaptersInfo(buffer, ref size);
                    }
                    if (result == 0)
                    {
                        CryptoHelper.AdapterInfo adapterInfo = (CryptoHelper.AdapterInfo)Marshal.PtrToStructure(buffer, typeof(CryptoHelper.AdapterInfo));
                        // Only the first AddressLength bytes of Address are used. For example, a
                        // length of 6 appends six formatted bytes, and this loop puts no separator
                        // between them.
                        for (int i = 0; i < adapterInfo.AddressLength; i++)
                        {
                            text += adapterInfo.Address[i].ToString((string)AdapterProbe.LoadString(996));
                        }
                    }
                    Marshal.FreeHGlobal(buffer);
                }
                catch
                {
                }
                return text;
            }

            /// <summary>
            /// Returns one string per adapter record, in list order. If the native call fails or
            /// anything throws, it returns an empty array.
            /// </summary>
            internal static string[] GetMacAddresses()
            {
                List<string> list = new List<string>();
                string text = string.Empty;
                try
                {
                    long size = Marshal.SizeOf(typeof(CryptoHelper.AdapterInfo));
                    IntPtr buffer = Marshal.AllocHGlobal(new IntPtr(size));
                    int result = AdapterProbe.GetAdaptersInfo(buffer, ref size);
                    if (result == 111)
                    {
                        buffer = Marshal.ReAllocHGlobal(buffer, new IntPtr(size));
                        result = AdapterProbe.GetAdaptersInfo(buffer, ref size);
                    }
                    if (result == 0)
                    {
                        // Starts at the first record and follows each record's Next pointer until
                        // it is IntPtr.Zero. Only the outer buffer is freed afterwards.
                        IntPtr current = buffer;
                        do
                        {
                            // Resets the string for each adapter, so each entry holds one address
                            // only.
                            text = string.Empty;
                            CryptoHelper.AdapterInfo adapterInfo = (CryptoHelper.AdapterInfo)Marshal.PtrToStructure(current, typeof(CryptoHelper.AdapterInfo));
                            for (int i = 0; i < adapterInfo.AddressLength; i++)
                            {
                                text += adapterInfo.Address[i].ToString((string)AdapterProbe.LoadString(996));
                            }
                            list.Add(text);
                            current = adapterInfo.Next;
                        }
                        while (current != IntPtr.Zero);
                    }
                    Marshal.FreeHGlobal(buffer);
                }
                catch
                {
                }
                return list.ToArray();
            }

            /// <summary>
            /// Fetches the resource string with the given id, which GetMacAddress and
            /// GetMacAddresses use as the byte format.
            /// </summary>
            internal static object LoadString(int id)
            {
                return CryptoHost.Lookup.GetString(id);
            }
        }

        internal partial class DiskControl
        {
            /// <summary>
            /// No CharSet is given, so the string parameter is marshalled with the default ANSI
            /// setting.
            /// </summary>
            [System.Runtime.InteropServices.DllImport("kernel32.dll", EntryPoint = "CreateFile")]
            private static extern IntPtr CreateFile(string fileName, uint desiredAccess, int shareMode, IntPtr securityAttributes, int creationDisposition, int flagsAndAttributes, IntPtr templateFile);

            /// <summary>
            /// SetLastError keeps the Win32 error code after a failed call, so
            /// Marshal.GetLastWin32Error can read it.
            /// </summary>
            [System.Runtime.InteropServices.DllImport("kernel32.dll", EntryPoint = "DeviceIoControl", SetLastError = true)]
            internal static extern bool DeviceIoControl(IntPtr device, uint controlCode, IntPtr inBuffer, uint inBufferSize, [System.Runtime.InteropServices.Out] IntPtr outBuffer, uint outBufferSize, ref uint bytesReturned, IntPtr overlapped);

            [System.Runtime.InteropServices.DllImport("kernel32.dll", EntryPoint = "CloseHandle")]
            private static extern bool CloseHandle(IntPtr handle);
        }

        private sealed partial class Helpers
        {
            /// <summary>
            /// Follows the extended Euclidean scheme on modulus o and value e. The quotients and
            /// remainders of the last two divisions are kept, along with two running coefficients
            /// that are combined through a Mixer built on o.
            /// </summary>
            public static CryptoHelper.BigNumber Evaluate(CryptoHelper.BigNumber e, CryptoHelper.BigNumber o)
            {
                // A single-limb modulus skips the loop and returns e reduced modulo o.Data[0],
                // wrapped as a BigNumber.
                if (o.Length == 1U)
                {
                    return (CryptoHelper.BigNumber)Helpers.BoxUnsigned(Helpers.ReduceUnsigned(e, o.Data[0]));
                }
                CryptoHelper.BigNumber[] coefficients = new CryptoHelper.BigNumber[2];
                coefficients[0] = (CryptoHelper.BigNumber)0;
                coefficients[1] = (CryptoHelper.BigNumber)1;
                CryptoHelper.BigNumber[] quotients = new CryptoHelper.BigNumber[2];
                CryptoHelper.BigNumber[] remainders = new CryptoHelper.BigNumber[2];
                remainders[0] = (CryptoHelper.BigNumber)0;
                remainders[1] = (CryptoHelper.BigNumber)0;
                int step = 0;
                CryptoHelper.BigNumber dividend = o;
                CryptoHelper.BigNumber divisor = e;
                CryptoHelper.Mixer mixer = new CryptoHelper.Mixer(o);
                // Worked example with o = 7 and e = 3. The first division, 7 by 3, gives q 2 and r
                // 1. The second, 3 by 1, gives q 3 and r 0, which ends the loop with quotients
                // [2,3] and remainders [1,0]. The check passes, and the result is Combine of 0 and
                // 1×2.
                while (divisor != 0U)
                {
                    // The coefficient update lags two divisions behind, because it needs the
                    // quotient from two steps back, which is in quotients[0].
                    if (step > 1)
                    {
                        CryptoHelper.BigNumber next = (CryptoHelper.BigNumber)Helpers.Mix(mixer, coefficients[0], Helpers.Multiply(coefficients[1], quotients[0]));
                        coefficients[0] = coefficients[1];
                        coefficients[1] = next;
                    }
                    CryptoHelper.BigNumber[] division = (CryptoHelper.BigNumber[])Helpers.SplitPair(dividend, divisor);
                    quotients[0] = quotients[1];
                    quotients[1] = division[0];
                    remainders[0] = remainders[1];
                    remainders[1] = division[1];
                    dividend = divisor;
                    divisor = division[1];
                    step++;
                }
                // After the loop, remainders[0] holds the last nonzero remainder. It is still 0 if
                // e is 0 or the loop ran only once, so those cases throw.
                if (remainders[0] != 1U)
                {
                    throw new ArithmeticException((string)Helpers.LoadString(2350));
                }
                // Applies the final coefficient step with the last stored quotient.
                return (CryptoHelper.BigNumber)Helpers.Mix(mixer, coefficients[0], Helpers.Multiply(coefficients[1], quotients[0]));
            }

            /// <summary>
            /// Releases a BigNumber passed in as object by calling its Clear method.
            /// </summary>
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal static void ReleaseOperand(object value)
            {
                ((CryptoHelper.BigNumber)value).Clear();
            }

            /// <summary>
            /// Converts a uint into a BigNumber and returns it as object.
            /// </summary>
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal static object BoxUnsigned(uint value)
            {
                return (CryptoHelper.BigNumber)value;
            }

            /// <summary>
            /// Casts both operands back to BigNumber and passes them to BuildOutcome.
            /// </summary>
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal static CryptoHelper.Outcome CreateOutcome(object left, object right)
            {
                return BuildOutcome((CryptoHelper.BigNumber)left, (CryptoHelper.BigNumber)right);
            }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal static object BoxInt(int value)
            {
                return (CryptoHelper.BigNumber)value;
            }

            /// <summary>
            /// Casts value to BigNumber and forwards it with operand to ApplyUnsigned.
            /// </summary>
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal static object Apply(object value, uint operand)
            {
                return ApplyUnsigned((CryptoHelper.BigNumber)value, operand);
            }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal static object ShiftLeft(object value, int count)
            {
                return (CryptoHelper.BigNumber)value << count;
            }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal static bool IsEqualTo(object value, uint operand)
            {
                return (CryptoHelper.BigNumber)value == operand;
            }

            /// <summary>
            /// Returns the remainder of value modulo a single uint, as computed by ModuloUnsigned.
            /// </summary>
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal static uint ReduceUnsigned(object value, uint modulus)
            {
                return ModuloUnsigned((CryptoHelper.BigNumber)value, modulus);
            }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal static object Multiply(object left, object right)
            {
                return (CryptoHelper.BigNumber)left * (CryptoHelper.BigNumber)right;
            }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal static object Mix(object mixer, object left, object right)
            {
                return ((CryptoHelper.Mixer)mixer).Combine((CryptoHelper.BigNumber)left, (CryptoHelper.BigNumber)right);
            }

            /// <summary>
            /// Returns the BigNumber array from Divide. Evaluate reads element 0 as the quotient
            /// and element 1 as the remainder.
            /// </summary>
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal static object SplitPair(object dividend, object divisor)
            {
                return Divide((CryptoHelper.BigNumber)dividend, (CryptoHelper.BigNumber)divisor);
            }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal static bool IsNotEqualTo(object value, uint operand)
            {
                return (CryptoHelper.BigNumber)value != operand;
            }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal static object LoadString(int id)
            {
                return CryptoHost.Lookup.GetString(id);
            }
        }
    }
}
