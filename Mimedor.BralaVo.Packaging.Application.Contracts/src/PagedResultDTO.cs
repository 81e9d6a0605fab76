/*
 * A second paged result type, marked for DataContract serialization. Its only constructor takes
 * all five values, and Data is an IList rather than a List.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Mimedor.BralaVo.Packaging.Application.Contracts
{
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

        /// <summary>
        /// A DataContract serializer writes only members marked DataMember, and each property here
        /// has it.
        /// </summary>
        [DataMember]
        public int TotalCount { get; set; }

        [DataMember]
        public int PageCount { get; set; }

        [DataMember]
        public int PageSize { get; set; }

        [DataMember]
        public int Page { get; set; }

        [DataMember]
        public IList<T> Data { get; set; }
    }
}
