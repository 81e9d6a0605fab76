using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Mimedor.BralaVo.Agent.Contracts.CommonPackages;
using Mimedor.BralaVo.Agent.Persistence.Model.Common;
using Mimedor.BralaVo.Agent.Services.Api;

namespace Mimedor.BralaVo.Agent.Implementation.ModelerManagementServiceHandlers;

/// <summary>
/// Creates an empty package at the given path and references it from a designer of the current
/// application.
/// </summary>
public class CreatePackageSCH
{
    private readonly ISolutionContext _solutionContext;

    public CreatePackageSCH(ISolutionContext solutionContext)
    {
        _solutionContext = solutionContext;
    }

    public async Task Handle(string designerId, PackageCreateDTO dto, CancellationToken cancellationToken = default)
    {
        var application = _solutionContext.Application;
        var designer = application.GetDesigner(designerId);
        // The type name comes from the designer's package settings for the requested type id.
        var specializationType = designer.Settings.PackageSettings
            .FirstOrDefault(x => x.SpecializationTypeId == dto.SpecializationTypeId)?.SpecializationType;
        var package = PackageModelPersistable.CreateEmpty(
            dto.SpecializationTypeId,
            specializationType,
            application.Id,
            designerId,
            Guid.NewGuid().ToString(),
            dto.Name);
        package.AbsolutePath = dto.AbsolutePath;

        designer.AddPackageReference(package);
        package.Save();
        designer.Save();
    }
}
