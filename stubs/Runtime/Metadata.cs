// Stand-in for the obfuscator's metadata-token runtime, which can't be had. It resolves a type's
// metadata token in this program's own module.
using System;
using System.Runtime.CompilerServices;

namespace Metadata
{
    internal static class TokenResolver
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static RuntimeTypeHandle GetTypeHandle(int token)
        {
            return typeof(TokenResolver).Module.ResolveType(token).TypeHandle;
        }
    }
}
