/*
 * Computes a 32-bit FNV-1a hash, one UTF-16 char per step. Null gives 0, and an empty string gives
 * the start value 2166136261.
 */
namespace Licensing
{
    internal sealed class Fnv1aHasher
    {
        internal static uint Fnv1aHash(string str)
        {
            uint hash = 0;
            if (str != null)
            {
                hash = 2166136261;
                for (int i = 0; i < str.Length; i++)
                {
                    hash = (str[i] ^ hash) * 16777619;
                }
            }
            return hash;
        }
    }
}
