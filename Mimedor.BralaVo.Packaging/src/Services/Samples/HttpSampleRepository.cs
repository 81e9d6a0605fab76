/*
 * Implements ISampleRepository with no source behind it. A search reports one page with no results
 * and zero totals, and RetrieveFile and GetDetails both complete with null, so callers see an
 * empty repository rather than an error.
 */
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using Mimedor.BralaVo.Agent.Services.Api;
using Mimedor.BralaVo.Packaging.Api;

namespace Mimedor.BralaVo.Packaging.Services.Samples
{
    public class HttpSampleRepository : ISampleRepository
    {
        public HttpSampleRepository()
        {
        }

        public async Task<PagedResult<SampleSearchResult>> Search(ModuleSearchCriteria searchCriteria, PagedSearchCriteria pagingCriteria)
        {
            // PageSize is reported as 0 whatever paging was requested.
            return new PagedResult<SampleSearchResult>
            {
                Page = 1,
                PageCount = 1,
                PageSize = 0,
                TotalCount = 0,
                Data = new List<SampleSearchResult>()
            };
        }

        public Task<SampleFile> RetrieveFile(string sampleId, string sampleVersion)
        {
            return Task.FromResult<SampleFile>(null);
        }

        public async Task<SampleSearchResult> GetDetails(string applicationTemplateId, string applicationTemplateVersion)
        {
            return null;
        }
    }
}
