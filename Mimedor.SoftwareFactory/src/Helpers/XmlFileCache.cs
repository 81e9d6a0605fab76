/*
 * Parses XML files once and returns the same XDocument for later requests with the identical path
 * string until Clear is called. Whitespace is preserved, so the parsed text keeps its original
 * spacing.
 */
using System.Collections.Generic;
using System.Xml.Linq;
using Mimedor.BralaVo.Agent.Persistence;
using Mimedor.Utils;

namespace Mimedor.SoftwareFactory.Helpers
{
    public class XmlFileCache : IXmlFileCache
    {
        private readonly Dictionary<string, XDocument> _cache;

        public XmlFileCache()
        {
            _cache = new Dictionary<string, XDocument>();
        }

        public XDocument GetFile(string fullPath)
        {
            if (_cache.ContainsKey(fullPath))
            {
                return _cache[fullPath];
            }

            // Missing files return null and are not cached, so a file created later is picked up
            // on the next call.
            if (!FileSystem.Exists(fullPath))
            {
                return null;
            }

            var result = XDocument.Parse(FileSystem.ReadAllText(fullPath), LoadOptions.PreserveWhitespace);
            _cache.Add(fullPath, result);
            return result;
        }

        public void Clear()
        {
            _cache.Clear();
        }
    }
}
