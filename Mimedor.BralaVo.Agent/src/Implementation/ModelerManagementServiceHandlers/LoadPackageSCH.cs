/*
 * Loads a package definition as a DTO, preferring the copy held by an installed module and
 * otherwise reading the package file from disk. The module route is tried only when the identifier
 * names a module. A missing module or package falls through to the file path, and a missing file
 * raises an exception.
 */
using System.Threading;
using System.Threading.Tasks;
using Mimedor.BralaVo.Agent.Contracts.CommonPackages;
using Mimedor.BralaVo.Agent.Mapping;
using Mimedor.BralaVo.Agent.Persistence;
using Mimedor.BralaVo.Agent.Persistence.Model.Common;
using Mimedor.BralaVo.Agent.Persistence.Serialization;
using Mimedor.BralaVo.Agent.Services.Api;
using System;

namespace Mimedor.BralaVo.Agent.Implementation.ModelerManagementServiceHandlers
{
    public class LoadPackageSCH
    {
        private readonly ISolutionContext _solutionContext;
        private readonly IModulePersistenceManager _modulePersistenceManager;

        public LoadPackageSCH(ISolutionContext solutionContext, IModulePersistenceManager modulePersistenceManager)
        {
            _solutionContext = solutionContext;
            _modulePersistenceManager = modulePersistenceManager;
        }

        public async Task<PackageModelDTO> Handle(
            PackageIdentifierModelDTO packageIdentifier,
            string applicationId,
            CancellationToken cancellationToken = default)
        {
            if (!string.IsNullOrWhiteSpace(packageIdentifier.Module))
            {
                // A null applicationId selects the solution context's current application instead
                // of a lookup by id. The null-conditional call leaves package null when the module
                // is not installed.
                var package = _modulePersistenceManager
                    .GetInstalledModule(applicationId != null ? _solutionContext.GetApplication(applicationId) : _solutionContext.Application, packageIdentifier.Module)
                    ?.GetPackage(packageIdentifier.PackageId);
                if (package is not null)
                {
                    return package.MapToDTO<PackageModelDTO>();
                }
            }
            if (!FileSystem.Exists(packageIdentifier.AbsolutePath))
            {
                // When AbsolutePath is null, the message shows the module name instead, since the
                // module was the only other source.
                throw new Exception($"Package [{packageIdentifier.Name}] could not be found. Path: [{packageIdentifier.AbsolutePath ?? packageIdentifier.Module + " (Module could not be found)"}]");
            }
            // The file is deserialised from XML and then mapped to the same DTO type as a module
            // package.
            var packageModel = XmlSerializationHelper.LoadFromFile<PackageModelPersistable>(packageIdentifier.AbsolutePath);

            return packageModel.MapToDTO<PackageModelDTO>();
        }
    }
}
