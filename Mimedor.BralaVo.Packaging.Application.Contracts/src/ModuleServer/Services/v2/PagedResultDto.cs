/*
 * One page of typed results returned by the search methods: total count, page count, page size,
 * current page and the items. Create sets all five, while the parameterless constructor leaves
 * Data null.
 */
using System.Collections.Generic;

namespace Mimedor.BralaVo.Packaging.Application.Contracts.ModuleServer.Services.v2;

public class PagedResultDto<T>
{
    public PagedResultDto()
    {
        Data = null!;
    }

    public int TotalCount { get; set; }
    public int PageCount { get; set; }
    public int PageSize { get; set; }
    public int Page { get; set; }
    public List<T> Data { get; set; }

    public static PagedResultDto<T> Create(int totalCount, int pageCount, int pageSize, int page, List<T> data)
    {
        return new PagedResultDto<T>
        {
            TotalCount = totalCount,
            PageCount = pageCount,
            PageSize = pageSize,
            Page = page,
            Data = data
        };
    }
}
