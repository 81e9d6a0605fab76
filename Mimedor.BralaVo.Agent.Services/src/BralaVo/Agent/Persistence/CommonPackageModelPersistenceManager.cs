/*
 * Loads a package model by deserializing the XML file at the given path, with no root folder or
 * saving.
 */
using Mimedor.BralaVo.Agent.Persistence.Api;
using Mimedor.BralaVo.Agent.Persistence.Model.Common;
using Mimedor.BralaVo.Agent.Persistence.Serialization;

namespace Mimedor.BralaVo.Agent.Persistence;

public class CommonPackageModelPersistenceManager : ICommonPackageModelPersistenceManager
{
    public PackageModelPersistable LoadPackage(string packagePath)
    {
        return XmlSerializationHelper.LoadFromFile<PackageModelPersistable>(packagePath);
    }
}
