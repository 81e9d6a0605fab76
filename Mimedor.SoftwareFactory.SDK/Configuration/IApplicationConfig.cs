using System.Collections.Generic;
using Mimedor.Metadata.Models;

namespace Mimedor.Configuration;

/// <summary>
/// An application of the solution as saved: where it lives, where its output goes, its installed
/// modules and module settings.
/// </summary>
public interface IApplicationConfig
{
    string Id { get; }
    string Name { get; }
    /// <summary>
    /// The output folder relative to the application's folder.
    /// </summary>
    string OutputLocation { get; }
    string Description { get; }
    /// <summary>
    /// The application's file.
    /// </summary>
    string FilePath { get; }
    string DirectoryPath { get; }
    IIconModel Icon { get; }
    ICollection<IMimedorInstalledModule> Modules { get; }
    ICollection<string> Decorators { get; }
    IEnumerable<IGroupSettings> ModuleSetting { get; }
}
