/*
 * Sort direction for search results; Ascending is 0, so it is the default value.
 */
namespace Mimedor.BralaVo.Common.Types;

public enum SearchSortOrder
{
    Ascending,
    Descending
}
