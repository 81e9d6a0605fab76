// Stand-in for the Standart.Hash.xxHash package (not served here): the members HashingHelper
// calls, handing the hashing on to System.IO.Hashing's XxHash3.
using System;
using System.IO.Hashing;
using System.Text;

namespace Standart.Hash.xxHash
{
    public static class xxHash3
    {
        public static ulong ComputeHash(string input)
        {
            return XxHash3.HashToUInt64(Encoding.UTF8.GetBytes(input));
        }

        public static ulong ComputeHash(byte[] data, int length)
        {
            return XxHash3.HashToUInt64(new ReadOnlySpan<byte>(data, 0, length));
        }
    }
}
