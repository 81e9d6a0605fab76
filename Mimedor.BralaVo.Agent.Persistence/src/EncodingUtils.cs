/*
 * Encodes byte arrays as strings over a caller-supplied alphabet and decodes them back. The bytes
 * are treated as one big-endian number and converted between base 256 and the alphabet's length by
 * repeated long division. Leading zero bytes come out as leading first-alphabet characters, and
 * the reverse holds when decoding.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
namespace Mimedor.BralaVo.Agent.Persistence;

internal static class EncodingUtils
{
    public static string ToBaseN(byte[] original, string characterSet)
    {
        var dividedInts = BaseConvert(Array.ConvertAll(original, t => (int)t), 256, characterSet.Length);
        var converted = new StringBuilder();
        foreach (var divided in dividedInts) { converted.Append(characterSet[divided]); }
        return converted.ToString();
    }

    public static byte[] FromBaseN(string baseN, string characterSet)
    {
        // Whitespace-only input is rejected here too, with the same ArgumentNullException as null
        // or empty input.
        if (string.IsNullOrWhiteSpace(baseN))
        {
            throw new ArgumentNullException(nameof(baseN));
        }
        var converted = BaseConvert(Array.ConvertAll(baseN.ToCharArray(), characterSet.IndexOf), characterSet.Length, 256);
        return Array.ConvertAll(converted, Convert.ToByte);
    }

    private static int[] BaseConvert(int[] source, int sourceBase, int targetBase)
    {
        var result = new List<int>();
        // Leading zero digits carry no value and would be lost, so they are counted here and
        // restored at the end. The cap stops an all-zero input from gaining a digit: [0,0,0]
        // yields one zero from the loop plus two restored.
        var leadingZeros = Math.Min(source.TakeWhile(x => x == 0).Count(), source.Length - 1);

        int count;
        while ((count = source.Length) > 0)
        {
            var quotient = new List<int>();
            var remainder = 0;
            for (var i = 0; i != count; i++)
            {
                // The remainder is below targetBase, so the accumulator stays below sourceBase
                // times targetBase, which keeps it within an int for ordinary alphabet sizes.
                var accumulator = source[i] + remainder * sourceBase;
                var digit = accumulator / targetBase;
                remainder = accumulator % targetBase;

                if (quotient.Count > 0 || digit > 0)
                {
                    quotient.Add(digit);
                }
            }
            // Each pass divides the whole number by targetBase, and its remainder is the next
            // lower output digit. For example, bytes [1,0] converted to base 10 give 6, then 5,
            // then 2, which reads as 256.
            result.Insert(0, remainder);
            source = quotient.ToArray();
        }
        result.InsertRange(0, Enumerable.Repeat(0, leadingZeros));
        return result.ToArray();
    }
}
