/*
 * Generic serializable page of results: the constructor copies the four paging numbers and the
 * item list as given, computing or checking nothing, so callers must keep the counts and Data
 * consistent.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Mimedor.BralaVo.Agent.Contracts;

[DataContract]
public class PagedResultDTO<T>
{
    public PagedResultDTO(int totalCount, int pageCount, int pageSize, int page, IList<T> data)
    {
        TotalCount = totalCount;
        PageCount = pageCount;
        PageSize = pageSize;
        Page = page;
        Data = data;
    }

    [DataMember] public int TotalCount { get; set; }

    [DataMember] public int PageCount { get; set; }

    [DataMember] public int PageSize { get; set; }

    [DataMember] public int Page { get; set; }

    [DataMember] public IList<T> Data { get; set; }
}
