/*
 * Reads the sample specification of the current solution by loading the first "*.iatspec" file in
 * the solution directory and mapping it to a DTO, or returns null when there is none. Nothing is
 * awaited, so the file is read synchronously before the returned task completes.
 */
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Mimedor.BralaVo.Agent.Contracts.CommonPackages;
using Mimedor.BralaVo.Agent.Contracts.LocalSamplesService;
using Mimedor.BralaVo.Agent.Mapping;
using Mimedor.BralaVo.Agent.Persistence.Model.ApplicationTemplate;
using Mimedor.BralaVo.Agent.Persistence.Model.Common;
using Mimedor.BralaVo.Agent.Services.Api;

namespace Mimedor.BralaVo.Agent.Implementation.LocalSamplesServiceHandlers;

public class GetSampleSpecifcationSCH
{
    private readonly ISolutionContext _solutionContext;

    public GetSampleSpecifcationSCH(
        ISolutionContext solutionContext)
    {
        _solutionContext = solutionContext;
    }

    public async Task<SampleSpecificationDTO?> Handle(
        CancellationToken cancellationToken = default)
    {
        // Only the top level of the solution directory is searched; if several spec files exist,
        // whichever the enumeration yields first is used.
        var specFile = Directory.EnumerateFiles(_solutionContext.Solution.Directory, "*.iatspec")
            .FirstOrDefault();

        if (specFile is not null)
        {
            var src = ApplicationTemplatePersistable.Load(specFile);
            var result = SampleSpecificationDTO.Create(
                identifier: src.Id,
                version: src.Version,
                supportedClientVersions: src.SupportedClientVersions,
                additionalImages: src.AdditionalImages.Select(x => x.Src).ToList(),
                coverImageUrl: src.CoverImageUrl?.Src,
                displayName: src.DisplayName,
                icon: src.Icon.MapToDTOExplicit<IconModelPersistable, IconDTO>(),
                authors: src.Authors,
                shortDescription: src.ShortDescription,
                longDescription: src.LongDescription,
                allowRenameApplication: src.AllowRenameApplication.GetValueOrDefault(),
                includeSourceCode: src.IncludeSourceCode.GetValueOrDefault(true));
            return result;
        }

        return null;
    }
}
