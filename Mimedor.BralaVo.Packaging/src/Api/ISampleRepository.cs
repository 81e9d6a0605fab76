/*
 * Search, details and file retrieval for samples. Search reuses ModuleSearchCriteria, and none of
 * these calls takes a cancellation token.
 */
using System.Threading.Tasks;

namespace Mimedor.BralaVo.Packaging.Api
{
    public interface ISampleRepository
    {
        Task<PagedResult<SampleSearchResult>> Search(ModuleSearchCriteria searchCriteria, PagedSearchCriteria pagingCriteria);

        Task<SampleSearchResult> GetDetails(string sampleId, string sampleVersion);

        Task<SampleFile> RetrieveFile(string sampleId, string sampleVersion);
    }
}
