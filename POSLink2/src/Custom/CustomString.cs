/*
 * Computes a 32-bit FNV-1a hash over a string's UTF-16 chars; null yields 0.
 */
namespace POSLink2.Custom
{
    sealed class CustomString
    {


        internal static uint ComputeStringHash(string s)
        {
            uint hashCode = 0;

            if (s != null)
            {
                // FNV offset basis; an empty string returns it unchanged.
                hashCode = 2166136261u;
                for (int i = 0; i < s.Length; i++)
                    hashCode = unchecked((s[i] ^ hashCode) * 16777619u);
            }

            return hashCode;
        }
    }
}
