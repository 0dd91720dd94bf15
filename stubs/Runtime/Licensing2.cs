// Stand-in for the obfuscator's hidden-string runtime, which can't be had. It decodes nothing and
// returns none of the original text: each id gives a placeholder made of its digits.
using System.Globalization;
using System.Runtime.CompilerServices;

namespace Licensing2
{
    internal static class AssemblyIntegrity
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static string DecodeString(int id)
        {
            return id.ToString(CultureInfo.InvariantCulture);
        }
    }
}
