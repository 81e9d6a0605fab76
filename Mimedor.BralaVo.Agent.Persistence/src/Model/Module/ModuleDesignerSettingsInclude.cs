/*
 * Wraps a designer settings file from a module's metadata sources, loading it on construction. It
 * supplies the copy entry into the designer folder, a DesignerSettings index entry with the
 * include targets, and the modules named by the settings' designer references.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.ExceptionServices;
using Mimedor.BralaVo.Agent.Persistence.Model.Common;
using Mimedor.BralaVo.CrossPlatform.IO;

namespace Mimedor.BralaVo.Agent.Persistence.Model.Module;

internal class ModuleDesignerSettingsInclude : IModuleInclude
{
    private readonly ModuleIncludeTarget[] _targets;
    private readonly DesignerSettingsPersistable _settings;

    public static string FileExtension => "designer.settings";

    /// <summary>
    /// Loads the settings file immediately; an unreadable file throws during include discovery.
    /// </summary>
    public ModuleDesignerSettingsInclude(string file, IEnumerable<ModuleIncludeTarget> targets)
    {
        _targets = targets.ToArray();
        _settings = DesignerSettingsPersistable.Load(file);
    }

    public IReadOnlyCollection<FileEntry> GetFileEntries()
    {
        return [new FileEntry(_settings.AbsolutePath, GetInstallationLocation())];
    }

    public ModuleIndexEntry ToIndexEntry()
    {
        return new ModuleIndexEntry
        {
            Type = ModuleIndexEntryType.DesignerSettings,
            Id = _settings.Id,
            Name = _settings.Name,
            Location = GetInstallationLocation(),
            Targets = _targets
        };
    }

    /// <summary>
    /// Keeps non-empty module names but, unlike the designer include, does not remove duplicates.
    /// </summary>
    public IReadOnlyCollection<string> GetModuleDependencies()
    {
        return _settings.DesignerReferences.Select(s => s.Module)
            .Where(p => !string.IsNullOrEmpty(p))
            .ToArray();
    }

    /// <summary>
    /// Named from the settings' Name, for example "Web" gives "Web.designer.settings" in the
    /// designer folder.
    /// </summary>
    private string GetInstallationLocation()
    {
        return Path.Combine(ModuleConfigurationPersistable.DESIGNER_FOLDER, $"{_settings.Name}.{FileExtension}");
    }
}
