/*
 * Read-only module file entry with a source path, an inspect flag and type filters. The filter
 * list reference is kept as given, so later changes to it show through.
 */
using System.Collections.Generic;
using Mimedor.Configuration;

namespace Mimedor.SoftwareFactory.Configuration
{
    public class ModuleFile : IModuleFile
    {
        public ModuleFile(bool inspect, string src, List<string> typeFilters)
        {
            Inspect = inspect;
            Src = src;
            TypeFilters = typeFilters;
        }

        public bool Inspect { get; }
        public string Src { get; }
        public List<string> TypeFilters { get; }
    }
}
