/// <summary>
/// Computes a 32-bit FNV-1a hash by XORing each UTF-16 char into the result, then multiplying by
/// the prime; null gives 0, empty gives the offset basis.
/// </summary>
internal sealed class Fnv1aHasher
{
    internal static uint ComputeFnvHash(string s)
    {
        const uint FnvOffsetBasis = 2166136261;
        const uint FnvPrime = 16777619;

        uint result = 0;
        if (s != null)
        {
            result = FnvOffsetBasis;
            for (int i = 0; i < s.Length; ++i)
            {
                char c = s[i];
                result = (result ^ c) * FnvPrime;
            }
        }
        return result;
    }
}
