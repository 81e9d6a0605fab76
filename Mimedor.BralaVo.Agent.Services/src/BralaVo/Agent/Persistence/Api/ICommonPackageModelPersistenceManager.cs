using Mimedor.BralaVo.Agent.Persistence.Model.Common;

namespace Mimedor.BralaVo.Agent.Persistence.Api;

/// <summary>
/// Package models are addressed here by absolute path, not by package id.
/// </summary>
public interface ICommonPackageModelPersistenceManager
{
    /// <summary>
    /// Deserializes a <see cref="PackageModelPersistable"/> from absolute path .
    /// </summary>
    PackageModelPersistable LoadPackage(string packagePath);
}
