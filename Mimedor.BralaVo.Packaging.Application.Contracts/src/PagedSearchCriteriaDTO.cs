/*
 * Paging and sorting criteria marked for DataContract serialization: page number, page size, a
 * sort path string and a sort order.
 */
using System.Runtime.Serialization;
using Mimedor.BralaVo.Common.Types;

namespace Mimedor.BralaVo.Packaging.Application.Contracts
{
    [DataContract]
    public class PagedSearchCriteriaDTO
    {
        [DataMember]
        public int PageNumber { get; set; }

        [DataMember]
        public int PageSize { get; set; }

        [DataMember]
        public string SortPath { get; set; }

        [DataMember]
        public SearchSortOrder SortOrder { get; set; }
    }
}
