/*
 * Builds, for one application, the list of generated output files grouped by the metadata model
 * each file came from. Handle reads the application's persisted output log, flattens it into
 * file/model pairs, groups the pairs by model id, and turns each group into an entry listing its
 * files. Each file carries an absolute path, a relative path normalised for the platform, and a
 * parsed location. An application without an output log yields an empty list rather than an error.
 */
using Mimedor.BralaVo.Agent.Contracts.ModelerManagementService;
using Mimedor.BralaVo.Agent.Mapping;
using Mimedor.BralaVo.Agent.Persistence.Output;
using Mimedor.BralaVo.Agent.Services.Api;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Enum = System.Enum;

namespace Mimedor.BralaVo.Agent.Implementation.ModelerManagementServiceHandlers;

public class GetMetadataOutputFileCorrelationsSCH
{
    private readonly ISolutionContext _solutionContext;

    public GetMetadataOutputFileCorrelationsSCH(ISolutionContext solutionContext)
    {
        _solutionContext = solutionContext;
    }

    public async Task<MetadataFileCorrelationsDto> Handle(string applicationId, CancellationToken cancellationToken = default)
    {
        var application = _solutionContext.GetApplication(applicationId);
        var basePath = application.GetOutputLocation();
        var outputLog = OutputLogPersistable.TryLoad(application.AbsolutePath);
        if (outputLog is null)
        {
            return new MetadataFileCorrelationsDto { Items = [] };
        }

        // This is the separator that is foreign to the current OS: '/' on Windows and '\'
        // elsewhere, so "src/a.cs" becomes "src\a.cs" on Windows.
        var incorrectPathSeparator = Path.DirectorySeparatorChar == '\\' ? '/' : '\\';
        // GroupBy keeps keys in first-seen order. For example, file A with models m1 and m2 plus
        // file B with m1 gives m1 → [A, B], then m2 → [A].
        var items = outputLog.Files
            .SelectMany(x => x.Models, (file, model) => (file, model))
            .GroupBy(x => x.model.Id)
            .Select(grouping => new MetadataFileCorrelationDto
            {
                ModelId = grouping.Key,
                Files = grouping.Select(item => new MetadataFileCorrelationFileDto
                {
                    AbsolutePath = Path.GetFullPath(Path.Join(basePath, item.file.RelativePath)),
                    RelativePath = item.file.RelativePath.Replace(incorrectPathSeparator, Path.DirectorySeparatorChar),
                    LocationType = ParseLocationType(item.model.LocationType),
                    LocationValue = item.model.LocationValue,
                }).ToList()
            })
            .ToList();

        return new MetadataFileCorrelationsDto { Items = items };
    }

    private static Templates.Interfaces.MetadataCorrelationLocationType? ParseLocationType(string value)
    {
        // A null value stays null. Any non-null string that Enum.TryParse rejects falls back to
        // History instead of failing, and that parse is case-sensitive.
        return value is null
            ? null!
            : Enum.TryParse(value, out Templates.Interfaces.MetadataCorrelationLocationType result)
                ? result
                : Templates.Interfaces.MetadataCorrelationLocationType.History;
    }
}
