using System;
using System.Numerics;

namespace Business.Data.Sync.Helpers
{
    public static class KeyHelpers
    {
        /// <summary>
        /// Given two keys, checks if they are identical. Keys of different types never are;
        /// byte arrays are compared by their numeric value.
        /// </summary>
        /// <param name="keyA">The first key</param>
        /// <param name="keyB">The other key</param>
        /// <returns>True if the keys are considered identical, false otherwise</returns>
        public static bool AreIdentical(this Object keyA, Object keyB)
        {
            // Throws NullReferenceException if either key is null.
            var typeA = keyA.GetType();
            var typeB = keyB.GetType();

            if (typeA != typeB)
            {
                return false;
            }

            // Both keys have the same type here, so a single byte array check would be enough.
            if (keyA is byte[] && keyB is byte[])
            {
                // The comparison is numeric, with little-endian two's complement. So { 1, 0 } and
                // { 1 } are identical, while { 1 } and { 1, 0, 0, 0 } are too. Trailing 0x00 bytes
                // make no difference, and neither do trailing 0xFF bytes on a negative value.
                var a = new System.Numerics.BigInteger((byte[]) keyA);
                var b = new System.Numerics.BigInteger((byte[]) keyB);

                return a.Equals(b);
            }

            // Uses static object.Equals, so the type's own Equals override decides.
            return Equals(keyA, keyB);
        }
    }
}
