/*
 * Thin static wrappers, each of which casts its loosely typed object arguments to a concrete type
 * and makes exactly one call: string and ArrayList operations, encoding, WMI management queries,
 * drawing, or forwarding to CryptoHelper routines that read processor, adapter, serial and joined
 * identifiers. Results come back as object or a simple value type, so callers can chain them
 * without naming the underlying types. NoInlining keeps every wrapper a separate call. The WMI
 * wrappers form one sequence: GetInstances or Get, then GetEnumerator, then MoveNext before each
 * Current, then the property indexer, and finally DisposeObject.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Management;
using System.Runtime.CompilerServices;
using System.Text;

namespace Licensing {
  internal sealed partial class CryptoHelper {
    internal partial class CallShims {
      [MethodImpl(MethodImplOptions.NoInlining)] internal static object InvokeFlagsFirst(bool first, bool second, bool third, bool fourth) {
        return BuildKeyMaterial(first, second, third, fourth);
      }

      [MethodImpl(MethodImplOptions.NoInlining)] internal static object InvokeFlagsSecond(bool first, bool second, bool third, bool fourth) {
        return ComposeStringFromBytes(first, second, third, fourth);
      }

      [MethodImpl(MethodImplOptions.NoInlining)] internal static object InvokeFlagsThird(bool first, bool second, bool third, bool fourth) {
        return ComposeStringFromBytesAlt(first, second, third, fourth);
      }

      /// <summary>
      /// Convert.ToByte throws OverflowException for numbers outside 0 to 255, so 256 fails while
      /// 255 converts.
      /// </summary>
      [MethodImpl(MethodImplOptions.NoInlining)] internal static byte ConvertToByte(object value) {
        return Convert.ToByte(value);
      }

      /// <summary>
      /// Alpha is fixed at 255; each component must lie in 0 to 255 or Color.FromArgb throws
      /// ArgumentException.
      /// </summary>
      [MethodImpl(MethodImplOptions.NoInlining)] internal static Color ColorFromArgb(int red, int green, int blue) {
        return Color.FromArgb(red, green, blue);
      }

      [MethodImpl(MethodImplOptions.NoInlining)] internal static void DrawIconOnGraphics(object graphics, object icon, int x, int y) {
        ((Graphics) graphics).DrawIcon((Icon) icon, x, y);
      }

      /// <summary>
      /// A non-string argument throws InvalidCastException, and a null one throws
      /// NullReferenceException on the ToUpper call.
      /// </summary>
      [MethodImpl(MethodImplOptions.NoInlining)] internal static object StringToUpper(object text) {
        return ((string) text).ToUpper();
      }

      /// <summary>
      /// string.Replace throws ArgumentNullException for a null oldValue and ArgumentException for
      /// an empty one; a null newValue removes every match.
      /// </summary>
      [MethodImpl(MethodImplOptions.NoInlining)] internal static object StringReplace(object text, object oldValue, object newValue) {
        return ((string) text).Replace((string) oldValue, (string) newValue);
      }

      [MethodImpl(MethodImplOptions.NoInlining)] internal static int StringLength(object text) {
        return ((string) text).Length;
      }

      [MethodImpl(MethodImplOptions.NoInlining)] internal static void InvokeVoidActionOne() {
        CollectInventory();
      }

      /// <summary>
      /// Uses the string == operator, which compares contents and accepts nulls, so two nulls count
      /// as equal and this returns false.
      /// </summary>
      [MethodImpl(MethodImplOptions.NoInlining)] internal static bool StringNotEquals(object left, object right) {
        return (string) left != (string) right;
      }

      /// <summary>
      /// ArrayList.Contains compares with Equals, so a boxed value matches an equal boxed value
      /// that is a different object; null may be searched for.
      /// </summary>
      [MethodImpl(MethodImplOptions.NoInlining)] internal static bool ArrayListContains(object list, object item) {
        return ((ArrayList) list).Contains(item);
      }

      /// <summary>
      /// Encoding.Unicode is UTF-16 little-endian, so passing it to EncodingGetBytes with "AB"
      /// yields four bytes.
      /// </summary>
      [MethodImpl(MethodImplOptions.NoInlining)] internal static object GetUnicodeEncoding() {
        return Encoding.Unicode;
      }

      [MethodImpl(MethodImplOptions.NoInlining)] internal static object GetForwardedValueA() {
        return CryptoHelper.GetProcessorId();
      }

      [MethodImpl(MethodImplOptions.NoInlining)] internal static object EncodingGetBytes(object encoding, object text) {
        return ((Encoding) encoding).GetBytes((string) text);
      }

      [MethodImpl(MethodImplOptions.NoInlining)] internal static object DecodeBytesViaLookup(object bytes) {
        return StringTable.StringTable.DecodeBytes((byte[]) bytes);
      }

      [MethodImpl(MethodImplOptions.NoInlining)] internal static object GetForwardedValueB() {
        return CryptoHelper.GetJoinedId();
      }

      [MethodImpl(MethodImplOptions.NoInlining)] internal static object GetForwardedValueC() {
        return CryptoHelper.AdapterProbe.GetMacAddress();
      }

      /// <summary>
      /// Returns the index at which the item was stored; adding to an empty list returns 0.
      /// </summary>
      [MethodImpl(MethodImplOptions.NoInlining)] internal static int ArrayListAdd(object list, object item) {
        return ((ArrayList) list).Add(item);
      }

      [MethodImpl(MethodImplOptions.NoInlining)] internal static object ManagementClassGetInstances(object managementClass) {
        return ((ManagementClass) managementClass).GetInstances();
      }

      /// <summary>
      /// Under the IEnumerator contract, Current is only meaningful after MoveNext has returned
      /// true.
      /// </summary>
      [MethodImpl(MethodImplOptions.NoInlining)] internal static object ManagementEnumeratorCurrent(object enumerator) {
        return ((IEnumerator) enumerator).Current;
      }

      [MethodImpl(MethodImplOptions.NoInlining)] internal static object ManagementObjectGetProperty(object managementObject, object propertyName) {
        return ((ManagementBaseObject) managementObject)[(string) propertyName];
      }

      [MethodImpl(MethodImplOptions.NoInlining)] internal static bool ManagementEnumeratorMoveNext(object enumerator) {
        return ((IEnumerator) enumerator).MoveNext();
      }

      /// <summary>
      /// Releases the WMI collection or enumerator once iteration is finished.
      /// </summary>
      [MethodImpl(MethodImplOptions.NoInlining)] internal static void DisposeObject(object disposable) {
        ((IDisposable) disposable).Dispose();
      }

      [MethodImpl(MethodImplOptions.NoInlining)] internal static object GetForwardedValueD() {
        return ReadWmiLeafNameAlt();
      }

      [MethodImpl(MethodImplOptions.NoInlining)] internal static object GetForwardedValueE() {
        return GetSerialNumber();
      }

      [MethodImpl(MethodImplOptions.NoInlining)] internal static object ManagementSearcherGet(object searcher) {
        return ((ManagementObjectSearcher) searcher).Get();
      }

      [MethodImpl(MethodImplOptions.NoInlining)] internal static object ManagementCollectionGetEnumerator(object collection) {
        return ((IEnumerable) collection).GetEnumerator();
      }

      [MethodImpl(MethodImplOptions.NoInlining)] internal static object StringTrim(object text) {
        return ((string) text).Trim();
      }

      /// <summary>
      /// The == operator compares contents, so two different string objects holding the same
      /// characters are equal.
      /// </summary>
      [MethodImpl(MethodImplOptions.NoInlining)] internal static bool StringEquals(object left, object right) {
        return (string) left == (string) right;
      }

      /// <summary>
      /// An index outside 0 to Length - 1 throws IndexOutOfRangeException.
      /// </summary>
      [MethodImpl(MethodImplOptions.NoInlining)] internal static char StringCharAt(object text, int index) {
        return ((string) text)[index];
      }

      /// <summary>
      /// Convert.ToChar(int) throws OverflowException outside 0 to 65535; 65 gives 'A'.
      /// </summary>
      [MethodImpl(MethodImplOptions.NoInlining)] internal static char IntToChar(int code) {
        return Convert.ToChar(code);
      }

      [MethodImpl(MethodImplOptions.NoInlining)] internal static void InvokeVoidActionTwo() {
        ConfigLoader.Bootstrap.Initialize();
      }
    }
  }
}
