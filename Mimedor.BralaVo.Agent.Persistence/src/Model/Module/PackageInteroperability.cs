using System.Collections.Generic;
using System.Xml.Serialization;

namespace Mimedor.BralaVo.Agent.Persistence.Model.Module;

/// <summary>
/// Instructs the software factory to install the provides dependency on the package installation.
/// </summary>
/// <remarks>
/// This can be useful when it is known that a package without the software factory contains a dependency in a
/// framework area, but when the software factory is also installed, that "hard" dependency can otherwise be delegated
/// to another software factory module/package.
/// </remarks>
public class PackageInteroperability
{
    [XmlAttribute("id")]
    public string PackageId { get; set; }
    
    [XmlAttribute("version")]
    public string VersionSpec { get; set; }

    /// <summary>
    /// Written as an install element with one package child per entry. These dependencies are
    /// installed alongside the package named by PackageId.
    /// </summary>
    [XmlArray("install")]
    [XmlArrayItem("package")]
    public List<ModuleDependency> Dependencies { get; set; }
}
