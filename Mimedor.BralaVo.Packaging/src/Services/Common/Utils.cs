/*
 * Helpers shared by the packaging services: awaiting a batch of tasks while keeping only
 * successful non-null results, reading a zip entry as text, and expanding ${type_key} placeholders
 * from lookup tables.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading.Tasks;
using Mimedor.Utils.Logging;

namespace Mimedor.BralaVo.Packaging.Services.Common
{
    static class Utils
    {
        public static async Task<IReadOnlyCollection<TResult>> WhenAllNotFaultedOrNull<TResult>(this IEnumerable<Task<TResult>> tasks)
        {
            // Materializing first means each task is created once; the later status checks then
            // look at the same tasks instead of re-running the caller's Select.
            var enumeratedTasks = tasks.ToArray();

            try
            {
                // WhenAll throws only after all tasks finish when any of them faulted or was
                // canceled, so the statuses read in the catch block are final.
                await Task.WhenAll(enumeratedTasks);
                return enumeratedTasks.Select(x => x.Result).Where(x => x != null).ToArray();
            }
            catch
            {
                // Faulted and canceled tasks are dropped, and so are null results; an empty input
                // gives an empty array.
                return enumeratedTasks
                    .Where(x => x.Status == TaskStatus.RanToCompletion)
                    .Select(x => x.Result).Where(x => x != null)
                    .ToArray();
            }
        }
        
        public static string ExtractText(ZipArchiveEntry entry)
        {
            using (var metadata = entry.Open())
            using (var sr = new StreamReader(metadata))
            {
                return sr.ReadToEnd();
            }
        }

        /// <summary>
        /// A tag without an underscore counts as a field. A guid key gets a new Guid once and
        /// stores it in guidDictionary, so the same key yields the same value across calls sharing
        /// that dictionary. Field keys are lowercased before lookup, so fieldDictionary needs
        /// lowercase keys unless its comparer ignores case.
        /// </summary>
        public static string ApplySubstitution(string data, string contextName, IDictionary<string, string> fieldDictionary, IDictionary<string, Guid> guidDictionary)
        {
            // The search resumes one position after the tag start in the already substituted text,
            // so a replacement that itself contains "${" is expanded too. Example: "a${name}b"
            // with name=X becomes "aXb".
            for (var startPos = data.IndexOf("${", StringComparison.InvariantCultureIgnoreCase); startPos >= 0; startPos = data.IndexOf("${", startPos + 1, StringComparison.InvariantCultureIgnoreCase))
            {
                // The first "}" after the start closes the tag, so braces cannot be nested.
                var endPos = data.IndexOf("}", startPos, StringComparison.InvariantCultureIgnoreCase);
                if (endPos < 0)
                {
                    throw new Exception($"Did not find ending for tag starting at position {startPos} for {contextName}");
                }

                var tag = data.Substring(startPos + "${".Length, endPos - startPos - "${".Length);
                if (!tag.Contains("_"))
                {
                    tag = "field_" + tag;
                }

                var tagSplit = tag.Split('_');
                // Example: "guid_main_id" splits into three parts and throws.
                if (tagSplit.Length != 2)
                {
                    throw new Exception($"Expected single '_' character in '{tag}' at position {startPos} for {contextName}");
                }

                var type = tagSplit[0].ToLowerInvariant();
                var key = tagSplit[1];

                string replacement;
                switch (type)
                {
                    case "guid":
                        if (!guidDictionary.ContainsKey(key))
                        {
                            guidDictionary.Add(key, Guid.NewGuid());
                        }

                        replacement = guidDictionary[key].ToString();
                        break;
                    case "field":
                        if (!fieldDictionary.ContainsKey(key.ToLower()))
                        {
                            Log.Debug($"Unknown field '{key}' at position {startPos} for {contextName}");
                            // A null replacement leaves the unknown tag in the text unchanged.
                            replacement = null;
                            break;
                        }

                        replacement = fieldDictionary[key.ToLower()];
                        break;
                    default:
                        throw new Exception("Unknown type: " + type);
                }

                if (replacement != null)
                {
                    data = data.Substring(0, startPos) + replacement + data.Substring(endPos + 1);
                }
            }

            return data;
        }
    }
}
