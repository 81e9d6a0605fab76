/*
 * Checks both HashingHelper hashes against fixed known-answer values and shows that leading and
 * trailing white space and CRLF versus LF line endings do not change a hash, while different text
 * does.
 */
using Mimedor.BralaVo.CrossCutting;
using Xunit;

namespace Mimedor.Common.Tests;

public class HashingTests
{
    [Fact]
    public void Hashes_give_known_values_for_known_input()
    {
        Assert.Equal("2d06800538d394c2", HashingHelper.InsecureHash(new byte[0]));
        Assert.Equal("BA7816BF8F01CFEA414140DE5DAE2223B00361A396177A9CB410FF61F20015AD", HashingHelper.SecureHash("abc"));
    }

    [Fact]
    public void Hashes_ignore_surrounding_space_and_line_ending_style()
    {
        // Spaces around the text, a trailing CRLF and an inner CRLF all hash the same as the plain
        // "a\nb".
        Assert.Equal(HashingHelper.InsecureHash("a\nb"), HashingHelper.InsecureHash("  a\r\nb \r\n"));
        Assert.Equal(HashingHelper.SecureHash("a\nb"), HashingHelper.SecureHash("a\r\nb"));
        Assert.NotEqual(HashingHelper.InsecureHash("a"), HashingHelper.InsecureHash("b"));
    }
}
