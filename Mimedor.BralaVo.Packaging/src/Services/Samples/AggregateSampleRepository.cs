/*
 * Presents several sample repositories as one. Search and GetDetails query every repository at
 * once and combine what WhenAllNotFaultedOrNull returns. RetrieveFile asks the repositories one at
 * a time, in enumeration order, and stops at the first file found.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Mimedor.BralaVo.Common.NuGet.Versioning;
using Mimedor.BralaVo.Packaging.Api;
using Mimedor.BralaVo.Packaging.Services.Common;

namespace Mimedor.BralaVo.Packaging.Services.Samples;

public class AggregateSampleRepository : ISampleRepository
{
    private readonly IEnumerable<ISampleRepository> _repositories;

    public AggregateSampleRepository(IEnumerable<ISampleRepository> repositories)
    {
        _repositories = repositories;
    }

    public async Task<PagedResult<SampleSearchResult>> Search(ModuleSearchCriteria searchCriteria, PagedSearchCriteria pagingCriteria)
    {
        var results = await _repositories
            .Select(x => x.Search(searchCriteria, pagingCriteria))
            .WhenAllNotFaultedOrNull();

        // For each Identifier, only the entry with the highest NuGetVersion is kept. Versions are
        // compared as versions, not strings, so 1.10.0 beats 1.2.0. The kept entries are then
        // sorted by Priority.
        var data = results
            .SelectMany(x => x.Data)
            .GroupBy(x => x.Identifier)
            .Select(x => x.OrderByDescending(x => new NuGetVersion(x.Version)).First())
            .OrderBy(x => x.Priority)
            .ToList();

        return new PagedResult<SampleSearchResult>
        {
            TotalCount = results.Sum(x => x.TotalCount),
            PageCount = results.Select(x => x.PageCount).DefaultIfEmpty().Max(),
            PageSize = pagingCriteria.PageSize,
            Page = pagingCriteria.PageNumber,
            Data = data
        };
    }

    public async Task<SampleSearchResult> GetDetails(string applicationTemplateId, string applicationTemplateVersion)
    {
        var results = await _repositories
            .Select(x => x.GetDetails(applicationTemplateId, applicationTemplateVersion))
            .WhenAllNotFaultedOrNull();

        return results.FirstOrDefault();
    }

    public async Task<SampleFile> RetrieveFile(string sampleId, string sampleVersion)
    {
        foreach(var repository in _repositories)
        {
            // A repository that throws is treated like one that returned null, and the next one is
            // tried. The method throws only when every repository has failed or returned null.
            try
            {
                var result = await repository.RetrieveFile(sampleId, sampleVersion);
                if(result != null)
                {
                    return result;
                }
            }
            catch
            {
                // ignore
            }
        }
        throw new Exception($"Could not find Sample '{sampleId}', version '{sampleVersion}'");
    }

    public Task UploadFile(byte[] fileContents, bool force)
    {
        throw new NotImplementedException();
    }
}
