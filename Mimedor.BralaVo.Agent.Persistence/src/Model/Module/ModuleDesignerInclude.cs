/*
 * Wraps a designer config file found in a module's metadata sources, loading the designer as soon
 * as it is constructed. It reports the file to copy into the module's designer folder, the
 * Designer index entry that records it with the include targets, and the distinct modules its
 * designer and package references depend on.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.ExceptionServices;
using Mimedor.BralaVo.Agent.Persistence.Model.Common;
using Mimedor.BralaVo.CrossPlatform.IO;

namespace Mimedor.BralaVo.Agent.Persistence.Model.Module;

internal class ModuleDesignerInclude : IModuleInclude
{
    private readonly ModuleIncludeTarget[] _targets;
    private readonly ApplicationDesignerPersistable _designer;

    public static string FileExtension => "designer.config";

    /// <summary>
    /// Targets are copied into an array, and the designer file is loaded here, so a bad file throws
    /// while includes are being gathered.
    /// </summary>
    public ModuleDesignerInclude(string file, IEnumerable<ModuleIncludeTarget> targets)
    {
        _targets = targets.ToArray();
        _designer = ApplicationDesignerPersistable.Load(file);
    }

    public IReadOnlyCollection<FileEntry> GetFileEntries()
    {
        // Pairs the loaded file's absolute path with its destination inside the module.
        return [new FileEntry(_designer.AbsolutePath, GetInstallationLocation())];
    }

    public ModuleIndexEntry ToIndexEntry()
    {
        return new ModuleIndexEntry
        {
            Type = ModuleIndexEntryType.Designer,
            Id = _designer.Id,
            Name = _designer.Name,
            Location = GetInstallationLocation(),
            Targets = _targets
        };
    }

    /// <summary>
    /// Empty module names are dropped and duplicates across both reference lists are removed.
    /// </summary>
    public IReadOnlyCollection<string> GetModuleDependencies()
    {
        return _designer.DesignerReferences.Select(s => s.Module)
            .Concat(_designer.PackageReferences.Select(s => s.Module))
            .Where(p => !string.IsNullOrEmpty(p))
            .Distinct()
            .ToArray();
    }

    /// <summary>
    /// Uses the designer's Name, so a designer named "Web" goes to the designer folder as
    /// "Web.designer.config".
    /// </summary>
    private string GetInstallationLocation()
    {
        return Path.Combine(ModuleConfigurationPersistable.DESIGNER_FOLDER, $"{_designer.Name}.{FileExtension}");
    }
}
