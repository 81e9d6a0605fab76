using System.Collections.Generic;

namespace Mimedor.Persistence;

/// <summary>
/// A designer of an application: its packages and package references.
/// </summary>
public interface IApplicationDesignerPersistable
{
    IApplicationPersistable Application { get; }
    IIconModelPersistable Icon { get; }
    IEnumerable<IPackageReferenceModelPersistable> PackageReferences { get; }
    IEnumerable<IPackageModelPersistable> GetPackages(bool includeExternal, bool packageFileOnly);
    IPackageModelPersistable GetPackage(string packageId);
    IEnumerable<IPackageModelPersistable> LoadPackages(bool includeExternal, bool packageFileOnly);
}
