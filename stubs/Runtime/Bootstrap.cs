// Stand-in for the obfuscator's start hook and hidden-resource handler, which can't be had.
// Both do nothing: no hidden resource is decrypted.
using System.Runtime.CompilerServices;

namespace Bootstrap
{
    internal static class Launcher
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void DoNothing()
        {
        }
    }
}

namespace Bootstrap.Resources
{
    internal static class ResourceLoader
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void EnsureHandlerRegistered()
        {
        }
    }
}
