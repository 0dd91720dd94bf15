/*
 * Reduces LargeInteger values against a stored modulus and builds modular multiplication, modular
 * difference and modular exponentiation on top of that reduction. ModularPower squares and
 * multiplies through MultiplyModulo. MultiplyModulo reduces large operands with the % operator and
 * then passes the product to DivideInPlace, which follows the steps of Barrett reduction with the
 * multiplier field in the role of the precomputed constant. ComputeQuotient also uses
 * DivideInPlace, but only for values with fewer than twice the modulus's digits, and uses % for
 * larger ones. Most steps go through small static helpers that cast object arguments to
 * LargeInteger or uint arrays and forward to operators or BigNumberCore. Both modulus and
 * multiplier must be set before any instance method runs.
 */
namespace Configuration
{
    internal sealed partial class CipherWorker
    {
        internal partial class LargeInteger
        {
            /// <summary>
            /// Casts both arguments to LargeInteger and returns BigNumberCore.ApplyBinary's result
            /// as object; an argument of another runtime type throws InvalidCastException.
            /// </summary>
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal static object ApplyCoreBinaryObject(object e, object o)
                => CipherWorker.BigNumberCore.ApplyBinary(
                    (CipherWorker.LargeInteger)e,
                    (CipherWorker.LargeInteger)o);

            /// <summary>
            /// Casts e to LargeInteger and returns BigNumberCore.ApplyScalar's uint result for it
            /// and o.
            /// </summary>
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal static uint ApplyCoreScalarUInt(object e, uint o)
                => CipherWorker.BigNumberCore.ApplyScalar(
                    (CipherWorker.LargeInteger)e,
                    o);

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal static object ApplyCoreBinaryPair(object e, object o)
                => CipherWorker.BigNumberCore.ApplyPair(
                    (CipherWorker.LargeInteger)e,
                    (CipherWorker.LargeInteger)o);

            /// <summary>
            /// The argument layout matches the call in DivideInPlace: two source arrays, each with
            /// a start offset and a digit count, then an output array with its start offset.
            /// </summary>
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal static void ApplyCoreArrays(object e, uint o, uint a, object b, uint c, uint d, object v, uint i)
                => CipherWorker.BigNumberCore.MultiplyDigits(
                    (uint[])e, o, a, (uint[])b, c, d, (uint[])v, i);

            /// <summary>
            /// Casts e to LargeInteger and forwards it with the int o to BigNumberCore.ApplyShift.
            /// </summary>
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal static object ApplyCoreShift(object e, int o)
                => CipherWorker.BigNumberCore.ApplyShift(
                    (CipherWorker.LargeInteger)e,
                    o);

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal static object ApplyCoreWithInt(object e, int o)
                => CipherWorker.BigNumberCore.ApplyWithInt(
                    (CipherWorker.LargeInteger)e,
                    o);

            /// <summary>
            /// Normalizes the value in place, as ModularCalculator.TrimObject does.
            /// </summary>
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal static void TrimValue(object e)
                => ((CipherWorker.LargeInteger)e).Normalize();

            /// <summary>
            /// Compares with LargeInteger's == operator, so the result depends on that operator's
            /// definition of equality.
            /// </summary>
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal static bool IsSameNumber(object e, object o)
                => ((CipherWorker.LargeInteger)e) == ((CipherWorker.LargeInteger)o);

            /// <summary>
            /// ComputeQuotient treats a Negative result from this comparison as the first argument
            /// being the smaller one.
            /// </summary>
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal static CipherWorker.Sign CompareNumbers(object e, object o)
                => CipherWorker.BigNumberCore.Compare(
                    (CipherWorker.LargeInteger)e,
                    (CipherWorker.LargeInteger)o);

            /// <summary>
            /// Makes the same EnsureHandlerRegistered call as ModularCalculator's static
            /// constructor.
            /// </summary>
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal static void InitializeRuntime()
                => Bootstrap.Resources.ResourceLoader.EnsureHandlerRegistered();
        }

        internal sealed class ModularCalculator
        {
            /// <summary>
            /// Modulus that every result is reduced below. DivideInPlace reads its digit count k to
            /// size each step.
            /// </summary>
            private CipherWorker.LargeInteger modulus;

            /// <summary>
            /// Digits that DivideInPlace multiplies by the high part of the value to estimate how
            /// many times the modulus fits into it.
            /// </summary>
            private CipherWorker.LargeInteger multiplier;

            /// <summary>
            /// Reduces e in place, using the high digits of e times multiplier to estimate the
            /// quotient and subtracting that many moduli from the low digits. It then subtracts the
            /// modulus until e is below it. The estimate only needs the final loop a few times when
            /// e has fewer than 2k digits, which both callers arrange.
            /// </summary>
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            public void DivideInPlace(CipherWorker.LargeInteger e)
            {
                // With k = 4 modulus digits, limit is 5 and shift is 3. An 8-digit e therefore
                // feeds digits 3 to 7 into the estimate, and only its low 5 digits are kept
                // afterwards.
                CipherWorker.LargeInteger mod = modulus;
                uint modLength = mod.DataLength;
                uint limit = modLength + 1u;
                uint shift = modLength - 1u;

                // A value with fewer digits than the modulus is already smaller than it and is
                // returned unchanged. A value with the same digit count still goes through the
                // full reduction.
                if (e.DataLength < modLength)
                {
                    return;
                }
                // Guards the digit reads below: the declared digit count must not exceed the
                // backing array.
                if (e.Data.Length < e.DataLength)
                {
                    throw new System.IndexOutOfRangeException(
                                    (string)LookupMessage(2318));
                }

                // Sized for the full product of the e.DataLength - shift high digits of e and the
                // multiplier's digits.
                CipherWorker.LargeInteger quotient = new CipherWorker.LargeInteger(
                    CipherWorker.Sign.Positive, e.DataLength - shift + multiplier.DataLength);
                // Only digits of quotient from index limit upward are used next, so they act as
                // the quotient estimate.
                CipherWorker.BigNumberCore.MultiplyDigits(
                    e.Data, shift, e.DataLength - shift, multiplier.Data, 0u, multiplier.DataLength, quotient.Data, 0u);

                // Keeps only the low limit digits of e. The subtraction below is done modulo the
                // base raised to limit, so higher digits are not needed.
                e.DataLength = e.DataLength > limit ? limit : e.DataLength;
                TrimObject(e);

                CipherWorker.LargeInteger product = new CipherWorker.LargeInteger(CipherWorker.Sign.Positive, limit);
                // Multiplies the estimate (quotient digits from limit on) by the modulus. The
                // final limit argument bounds the output to the limit digits that product was
                // allocated with.
                ApplyArraysWithOffsets(
                                quotient.Data, (int)limit, (int)(quotient.DataLength - limit), mod.Data, 0, (int)mod.DataLength, product.Data, 0, (int)limit);
                TrimObject(product);

                // CopyInto subtracts its second argument from its first in place, so e becomes e
                // minus product when that cannot go negative.
                if (IsLessOrEqual(product, e))
                {
                    CopyInto(e, product);
                }
                else
                {
                    // When product exceeds the truncated e, it adds the base raised to limit (a 1
                    // at digit index limit) minus product to e. This gives the same difference
                    // wrapped into the positive range.
                    CipherWorker.LargeInteger complement = new CipherWorker.LargeInteger(CipherWorker.Sign.Positive, limit + 1u);
                    complement.Data[limit] = 1u;
                    CopyInto(complement, product);
                    CipherWorker.BigNumberCore.AddInPlace(e, complement);
                }

                // Corrects the remaining error in the estimate, leaving e in the range 0 to
                // modulus minus 1.
                while (IsGreaterOrEqual(e, mod))
                {
                    CopyInto(e, mod);
                }
            }

            /// <summary>
            /// Returns e times o reduced by the modulus. Either operand being zero returns a new
            /// zero without touching the modulus.
            /// </summary>
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            public CipherWorker.LargeInteger MultiplyModulo(CipherWorker.LargeInteger e, CipherWorker.LargeInteger o)
            {
                if (EqualsUInt(e, 0u) || EqualsUInt(o, 0u))
                {
                    return (CipherWorker.LargeInteger)BoxAsBigNumber(0);
                }
                // Operands above the modulus are reduced with full division first, so the product
                // has at most 2k digits, the size DivideInPlace handles well. An operand equal to
                // the modulus is left as it is.
                if (IsGreater(e, modulus))
                {
                    e = (CipherWorker.LargeInteger)ModuloObjects(e, modulus);
                }
                if (IsGreater(o, modulus))
                {
                    o = (CipherWorker.LargeInteger)ModuloObjects(o, modulus);
                }
                CipherWorker.LargeInteger product = (CipherWorker.LargeInteger)MultiplyObjects(e, o);
                DivideInPlace(product);
                return product;
            }

            /// <summary>
            /// Returns (e - o) mod modulus as a value between 0 and modulus minus 1. For example,
            /// with modulus 7, e = 2 and o = 5, the comparison is Negative, difference is 3, and
            /// the result is 7 - 3 = 4.
            /// </summary>
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            public CipherWorker.LargeInteger ComputeQuotient(CipherWorker.LargeInteger e, CipherWorker.LargeInteger o)
            {
                CipherWorker.Sign comparison = CompareSign(e, o);
                CipherWorker.LargeInteger difference;
                // The difference is always formed as larger minus smaller, so it is non-negative,
                // and the sign is restored after reduction.
                switch (comparison)
                {
                    case CipherWorker.Sign.Negative:
                        difference = (CipherWorker.LargeInteger)SubtractObjects(o, e);
                        break;
                    case CipherWorker.Sign.Zero:
                        return (CipherWorker.LargeInteger)0;
                    case CipherWorker.Sign.Positive:
                        difference = e - o;
                        break;
                    default:
                        // Reached only if Compare returns a value other than the three Sign cases.
                        throw new System.Exception();
                }

                if (IsGreaterOrEqual(difference, modulus))
                {
                    // The cheaper in-place reduction is used only below 2k digits, where its
                    // quotient estimate stays close. Longer differences use the % operator.
                    if (difference.DataLength < modulus.DataLength << 1)
                    {
                        DivideInPlace(difference);
                    }
                    else
                    {
                        difference = (CipherWorker.LargeInteger)ModuloObjects(difference, modulus);
                    }
                }

                // A reduced difference of zero stays zero rather than becoming the modulus.
                if (comparison == CipherWorker.Sign.Negative && !EqualsUInt(difference, 0u))
                {
                    difference = (CipherWorker.LargeInteger)SubtractObjects(modulus, difference);
                }
                return difference;
            }

            /// <summary>
            /// Computes e raised to o, reduced by the modulus, by scanning the exponent bits from
            /// lowest to highest. power holds e raised to 2 to the bit index. For o = 5 (binary
            /// 101), result starts as e, bit 1 squares power to e^2 and adds nothing, and bit 2
            /// squares it to e^4 and multiplies it in, giving e^5.
            /// </summary>
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            public CipherWorker.LargeInteger ModularPower(CipherWorker.LargeInteger e, CipherWorker.LargeInteger o)
            {
                CipherWorker.LargeInteger result = new CipherWorker.LargeInteger(1u);
                // A zero exponent returns 1 without reading the base or the modulus.
                if (EqualsUInt(o, 0u))
                {
                    return result;
                }

                // The base is reduced first, so an exponent of one still gives a result below the
                // modulus.
                CipherWorker.LargeInteger power = (CipherWorker.LargeInteger)ModuloObjects(e, modulus);
                // Bit 0 is handled here so that result can start as the reduced base instead of 1
                // times it.
                if (TestBit(o, 0))
                {
                    result = power;
                }

                // The exponent's bit count is read again on each pass. o is not changed, so the
                // count stays the same.
                for (int bit = 1; bit < GetBitLength(o); bit++)
                {
                    power = MultiplyModulo(power, power);
                    if (TestBit(o, bit))
                    {
                        result = MultiplyModulo(power, result);
                    }
                }
                return result;
            }

            /// <summary>
            /// Wraps a uint base in a LargeInteger and raises it with ModularPower.
            /// </summary>
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            public CipherWorker.LargeInteger ModularPowerFromUInt(uint e, CipherWorker.LargeInteger o)
                => ModularPower(new CipherWorker.LargeInteger(e), o);

            /// <summary>
            /// Runs once, before the class is first used, so the handler is registered before any
            /// instance or static member here executes.
            /// </summary>
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            static ModularCalculator()
                => Bootstrap.Resources.ResourceLoader.EnsureHandlerRegistered();

            /// <summary>
            /// Casts both arguments to LargeInteger and applies the type's / operator.
            /// </summary>
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal static object DivideObjects(object e, object o)
                => ((CipherWorker.LargeInteger)e) / ((CipherWorker.LargeInteger)o);

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal static bool AlwaysTrue()
                => true;

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal static bool AlwaysFalse()
                => false;

            /// <summary>
            /// Passes the integer id to AssemblyIntegrity.DecodeString and returns its result.
            /// DivideInPlace casts that result to string for its exception message.
            /// </summary>
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal static object LookupMessage(int e)
                => Licensing2.AssemblyIntegrity.DecodeString(e);

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal static void TrimObject(object e)
                => ((CipherWorker.LargeInteger)e).Normalize();

            /// <summary>
            /// The last argument bounds how many output digits are written; DivideInPlace passes
            /// limit so the product fits its limit-digit buffer.
            /// </summary>
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal static void ApplyArraysWithOffsets(
                            object e, int o, int a, object b, int c, int d, object v, int i, int r1)
                => CipherWorker.BigNumberCore.MultiplyDigitsLimited(
                    (uint[])e, o, a, (uint[])b, c, d, (uint[])v, i, r1);

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal static bool IsLessOrEqual(object e, object o)
                => ((CipherWorker.LargeInteger)e) <= ((CipherWorker.LargeInteger)o);

            /// <summary>
            /// Performs an in-place subtraction, e minus o, through BigNumberCore.SubtractInPlace;
            /// it does not copy.
            /// </summary>
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal static void CopyInto(object e, object o)
                => CipherWorker.BigNumberCore.SubtractInPlace(
                    (CipherWorker.LargeInteger)e,
                    (CipherWorker.LargeInteger)o);

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal static bool IsGreaterOrEqual(object e, object o)
                => ((CipherWorker.LargeInteger)e) >= ((CipherWorker.LargeInteger)o);

            /// <summary>
            /// Compares against a uint using LargeInteger's mixed-type == operator; the callers use
            /// it with 0 to detect zero.
            /// </summary>
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal static bool EqualsUInt(object e, uint o)
                => ((CipherWorker.LargeInteger)e) == o;

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal static object BoxAsBigNumber(int e)
                => (CipherWorker.LargeInteger)e;

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal static bool IsGreater(object e, object o)
                => ((CipherWorker.LargeInteger)e) > ((CipherWorker.LargeInteger)o);

            /// <summary>
            /// Full % reduction, used where DivideInPlace's digit-count bounds are not met.
            /// </summary>
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal static object ModuloObjects(object e, object o)
                => ((CipherWorker.LargeInteger)e) % ((CipherWorker.LargeInteger)o);

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal static object MultiplyObjects(object e, object o)
                => ((CipherWorker.LargeInteger)e) * ((CipherWorker.LargeInteger)o);

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal static CipherWorker.Sign CompareSign(object e, object o)
                => CipherWorker.BigNumberCore.Compare(
                    (CipherWorker.LargeInteger)e,
                    (CipherWorker.LargeInteger)o);

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal static object SubtractObjects(object e, object o)
                => ((CipherWorker.LargeInteger)e) - ((CipherWorker.LargeInteger)o);

            /// <summary>
            /// Tests the bit at index o of e; ModularPower calls it for each index from 0 up to the
            /// bit count.
            /// </summary>
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal static bool TestBit(object e, int o)
                => ((CipherWorker.LargeInteger)e).TestBit(o);

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal static int GetBitLength(object e)
                => ((CipherWorker.LargeInteger)e).BitCount();
        }
    }
}
