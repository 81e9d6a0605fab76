/*
 * Lists a module's migrations by version, with flags for install and uninstall migrations, and
 * answers whether any migration falls in a version range.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using Mimedor.BralaVo.Common.NuGet.Versioning;

namespace Mimedor.BralaVo.Agent.Persistence.Model.Module;

public class ModuleMigrationsPersistable
{
    [XmlElement("migration")]
    public List<ModuleMigrationPersistable> Migrations { get; set; } = [];

    [XmlAttribute("has-on-install-migration")]
    public bool HasOnInstallMigration { get; set; }
    
    [XmlAttribute("has-on-uninstall-migration")]
    public bool HasOnUninstallMigration { get; set; }
    
    /// <summary>
    /// The bounds are inclusive and may come in either order, so upgrades and downgrades are both
    /// covered. For example, with migrations 1.0.0 and 2.0.0, a move from 2.1.0 to 1.5.0 finds
    /// 2.0.0 and returns true. Migration entries whose version does not parse are ignored, not
    /// treated as matches.
    /// </summary>
    public bool HasMigrationBetween(string fromVersion, string toVersion)
    {
        var fromV = SemanticVersion.Parse(fromVersion);
        var toV = SemanticVersion.Parse(toVersion);

        return Migrations.Any(x =>
            {
                var parsed = SemanticVersion.TryParse(x.Version, out var migrationVersion);
                return parsed
                       && (migrationVersion >= fromV && migrationVersion <= toV 
                       || migrationVersion >= toV && migrationVersion <= fromV);
            }
        );
    }
}
