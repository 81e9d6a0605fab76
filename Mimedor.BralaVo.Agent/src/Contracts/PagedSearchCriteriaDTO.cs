/*
 * Serializable paging and sorting request; it has no constructor, so SortPath stays null and the
 * numbers stay zero until set.
 */
using System.Runtime.Serialization;
using Mimedor.BralaVo.Common.Types;

namespace Mimedor.BralaVo.Agent.Contracts;

[DataContract]
public class PagedSearchCriteriaDTO
{
    [DataMember] public int PageNumber { get; set; }

    [DataMember] public int PageSize { get; set; }

    [DataMember] public string SortPath { get; set; }

    [DataMember] public SearchSortOrder SortOrder { get; set; }
}
