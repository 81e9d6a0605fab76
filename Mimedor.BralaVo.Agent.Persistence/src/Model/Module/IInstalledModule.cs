/*
 * Describes an installable module. The settings and package queries each take a designer, such as
 * one returned by GetDesignersForInstallation. Single settings or packages can also be fetched by
 * their string id.
 */
using System.Collections.Generic;
using Mimedor.BralaVo.Agent.Persistence.Model.Common;

namespace Mimedor.BralaVo.Agent.Persistence.Model.Module;

public interface IInstalledModule
{
    IEnumerable<ApplicationDesignerPersistable> GetDesignersForInstallation();
    IEnumerable<DesignerSettingsPersistable> GetDesignerSettingsForInstallation(ApplicationDesignerPersistable designer);
    IEnumerable<PackageModelPersistable> GetPackagesForInstallation(ApplicationDesignerPersistable designer);

    DesignerSettingsPersistable GetDesignerSetting(string settingsId);

    PackageModelPersistable GetPackage(string packageId);
}
