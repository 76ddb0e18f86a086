/*
 * Creates random identifiers for SIP requests (via branches, tags and Call-IDs), each from a
 * uniform number below 999999999 drawn from a cryptographic random source.
 */
using System;
using System.Security.Cryptography;

namespace LanteVio
{
    internal class SIPGenerator
    {
        private RandomNumberGenerator _Random;
        #region Construction / Destruction
        public SIPGenerator()
        {
            _Random = RandomNumberGenerator.Create();
        }
        #endregion

        /// <summary>
        /// Rejection sampling avoids modulo bias by drawing again when a value is at or above the
        /// largest multiple of the range. Example: range 999999999 gives limit 3999999996, which
        /// leaves four full cycles.
        /// </summary>
        private int NextNumber(int maxValue)
        {
            var bytes = new byte[4];
            uint range = (uint)maxValue;
            uint limit = uint.MaxValue - uint.MaxValue % range;
            uint value;
            do
            {
                _Random.GetBytes(bytes);
                value = BitConverter.ToUInt32(bytes, 0);
            } while (value >= limit);
            return (int)(value % range);
        }



        #region Methods


        public string CreateBranch()
        {
            string branchString = NextNumber(999999999).ToString();
            branchString = branchString.PadLeft(9, '0');

            // z9hG4bK is the prefix SIP defines for branch values, and the number is padded to
            // nine digits.
            return "z9hG4bK" + branchString;
        }

        public string CreateTag()
        {
            // Numbers have at most nine digits, so padding to ten always leaves at least one
            // leading zero.
            return NextNumber(999999999).ToString().PadLeft(10, '0');
        }

        public string CreateCallID()
        {
            return NextNumber(999999999).ToString().PadLeft(10, '0');
        }

        #endregion

    }
}
