using System.Collections.Generic;

namespace Mimedor.SoftwareFactory.Configuration
{
    /// <summary>
    /// A source file entry in a module package.
    /// </summary>
    public interface IModuleFile
    {
        // Whether or not the packager should inspect the .cs file to be compiled and add additional files referenced with @import.
        bool Inspect { get; }

        string Src { get; }

        List<string> TypeFilters { get; }
    }
}
