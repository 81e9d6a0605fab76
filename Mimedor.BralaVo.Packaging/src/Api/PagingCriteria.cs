/*
 * Paging types: a request that gives a page number and size, and a result that carries the counts
 * plus that page's items.
 */
using System.Collections.Generic;

namespace Mimedor.BralaVo.Packaging.Api
{
    public class PagedResult<T>
    {
        public int TotalCount { get; set; }
        public int PageCount { get; set; }
        public int PageSize { get; set; }
        public int Page { get; set; }
        /// <summary>
        /// Defaults to null with the warning suppressed, so whoever builds a result must assign
        /// Data.
        /// </summary>
        public IList<T> Data { get; set; } = null!;
    }

    public class PagedSearchCriteria
    {
        public int PageNumber { get; set; }
        public int PageSize { get; set; }
    }
}
