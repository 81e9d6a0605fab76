using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Mimedor.SoftwareFactory.Engine.ChangeManagement
{
    /// <summary>
    /// Line diff of two texts by the shortest edit script (Myers): each item is a run of lines
    /// deleted from the first text and inserted from the second.
    /// </summary>
    internal static class Diff
    {
        internal struct Item
        {
            internal int StartA;
            internal int StartB;
            internal int deletedA;
            internal int insertedB;
        }

        /// <summary>
        /// Lines are compared after the requested normalisation: trimSpace trims each line,
        /// ignoreSpace collapses runs of white space and ignoreCase compares case-insensitively.
        /// </summary>
        internal static Item[] DiffText(string textA, string textB, bool trimSpace, bool ignoreSpace, bool ignoreCase)
        {
            var codes = new Dictionary<string, int>();
            var dataA = new DiffData(DiffCodes(textA, codes, trimSpace, ignoreSpace, ignoreCase));
            var dataB = new DiffData(DiffCodes(textB, codes, trimSpace, ignoreSpace, ignoreCase));
            MarkModified(dataA, dataB);
            return CreateItems(dataA, dataB);
        }

        private static int[] DiffCodes(string text, Dictionary<string, int> codes, bool trimSpace, bool ignoreSpace, bool ignoreCase)
        {
            var lines = text.Replace("\r", string.Empty).Split('\n');
            var result = new int[lines.Length];
            for (var i = 0; i < lines.Length; i++)
            {
                var line = lines[i];
                if (trimSpace)
                {
                    line = line.Trim();
                }
                if (ignoreSpace)
                {
                    line = Regex.Replace(line, @"\s+", " ");
                }
                if (ignoreCase)
                {
                    line = line.ToLowerInvariant();
                }
                if (!codes.TryGetValue(line, out var code))
                {
                    codes.Add(line, code = codes.Count + 1);
                }
                result[i] = code;
            }
            return result;
        }

        /// <summary>
        /// Flags the lines of A that are deleted and the lines of B that are inserted. The lines
        /// both texts start and end with are skipped first, so only the differing middle is
        /// searched; the search keeps, for each edit count d, the furthest point reached on each
        /// diagonal k in -d..d, and walks those back from the end.
        /// </summary>
        private static void MarkModified(DiffData a, DiffData b)
        {
            var start = 0;
            while (start < a.Length && start < b.Length && a.data[start] == b.data[start])
            {
                start++;
            }
            int endA = a.Length, endB = b.Length;
            while (endA > start && endB > start && a.data[endA - 1] == b.data[endB - 1])
            {
                endA--;
                endB--;
            }

            int n = endA - start, m = endB - start, max = n + m;
            var trace = new List<int[]>();
            var v = new int[] { 0, 0, 0 };
            for (var d = 0; d <= max; d++)
            {
                // Furthest x on diagonal k after d edits is kept at index k + d + 1.
                var next = new int[2 * d + 3];
                var found = false;
                for (var k = -d; k <= d; k += 2)
                {
                    var x = k == -d || (k != d && Get(v, d - 1, k - 1) < Get(v, d - 1, k + 1))
                        ? Get(v, d - 1, k + 1)
                        : Get(v, d - 1, k - 1) + 1;
                    var y = x - k;
                    while (x < n && y < m && a.data[start + x] == b.data[start + y])
                    {
                        x++;
                        y++;
                    }
                    next[k + d + 1] = x;
                    if (x >= n && y >= m)
                    {
                        found = true;
                        break;
                    }
                }
                trace.Add(next);
                v = next;
                if (found)
                {
                    break;
                }
            }

            int px = n, py = m;
            for (var d = trace.Count - 1; d > 0; d--)
            {
                var previous = trace[d - 1];
                var k = px - py;
                var previousK = k == -d || (k != d && Get(previous, d - 1, k - 1) < Get(previous, d - 1, k + 1)) ? k + 1 : k - 1;
                var previousX = Get(previous, d - 1, previousK);
                var previousY = previousX - previousK;
                // A step down from diagonal k + 1 inserts line previousY of B; a step right from
                // diagonal k - 1 deletes line previousX of A.
                if (previousK == k + 1)
                {
                    b.modified[start + previousY] = true;
                }
                else
                {
                    a.modified[start + previousX] = true;
                }
                px = previousX;
                py = previousY;
            }
        }

        private static int Get(int[] v, int d, int k)
        {
            var index = k + d + 1;
            return index >= 0 && index < v.Length ? v[index] : 0;
        }

        private static Item[] CreateItems(DiffData a, DiffData b)
        {
            var result = new List<Item>();
            int lineA = 0, lineB = 0;
            while (lineA < a.Length || lineB < b.Length)
            {
                if (lineA < a.Length && lineB < b.Length && !a.modified[lineA] && !b.modified[lineB])
                {
                    lineA++;
                    lineB++;
                    continue;
                }

                int startA = lineA, startB = lineB;
                while (lineA < a.Length && (a.modified[lineA] || lineB >= b.Length))
                {
                    lineA++;
                }
                while (lineB < b.Length && (b.modified[lineB] || lineA >= a.Length))
                {
                    lineB++;
                }
                result.Add(new Item { StartA = startA, StartB = startB, deletedA = lineA - startA, insertedB = lineB - startB });
            }
            return result.ToArray();
        }
    }
}
