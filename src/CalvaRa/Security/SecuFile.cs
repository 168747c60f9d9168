using System.Security.Cryptography;
using System.Management;

namespace CalvaRa.Security
{
    partial class Secu
    {
        /// <summary>
        /// The letter table of the licence code: each run of 93 numbers, one a code character,
        /// holds every letter 0..92 once, in an order of its own.
        /// </summary>
        public static int GenLetTu(int n)
        {
            int run = n / 93;
            // 29 shares no factor with 93, so within one run no letter repeats; run * 17 only
            // shifts where each run starts.
            return ((n % 93) * 29 + run * 17) % 93;
        }

        /// <summary>
        /// Where the chN-th character of a code of length characters stands, from
        /// sum = (length * length + length) / 2 - (length - 1 - chN): from the front and the back in turn.
        /// </summary>
        public static int PositionI(int sum)
        {
            int length = 0;
            while ((length * length + length) / 2 < sum)
            {
                length++;
            }
            // Example: sum 5 gives length 3, then chN 5 - 3 - 1 = 1, which is odd, so position 3 -
            // 1 - 0 = 2.
            int chN = sum - (length * length - length) / 2 - 1;
            if (chN % 2 == 0)
            {
                return chN / 2;
            }
            return length - 1 - chN / 2;
        }
    }
}
