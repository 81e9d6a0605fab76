/*
 * Declares an application config: its icon type and naming convention, the template it came from,
 * its installed modules, its designer references and module setting groups, designer lookups by
 * id, and a link to the solution.
 */
using System.Collections.Generic;

namespace Mimedor.Persistence;

/// <summary>
/// An application config: its designers, installed modules and module settings.
/// </summary>
public interface IApplicationPersistable
{
    /// <summary>
    /// This is nullable, so an application may have no icon type set.
    /// </summary>
    IconType? IconType { get; set; }
    MetadataNamingConvention MetadataNamingConvention { get; set; }
    IApplicationTemplateReference ApplicationTemplate { get; }
    IEnumerable<IInstalledModule> Modules { get; }
    IEnumerable<IApplicationMetadataLocationPersistable> MetadataLocations { get; }
    /// <summary>
    /// Changes made through this collection change the application.
    /// </summary>
    IApplicationModuleSettingsPersistableCollection ModuleSettingGroups { get; }
    IApplicationDesignerPersistable TryGetDesigner(string designerId);
    IApplicationDesignerPersistable GetDesigner(string designerId);
    IApplicationMetadataLocationPersistable GetDesignerReference(string designerId);
    IEnumerable<IApplicationDesignerPersistable> GetDesigners();
    ISolutionPersistable Solution { get; }
}
