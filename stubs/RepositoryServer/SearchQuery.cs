// Stand-in for the remote server: the body of its search calls (modules, application templates and
// documentation topics share the paging and filter shape of the v2 contracts).
namespace RepositoryServer;

public class SearchQuery
{
    public SearchPaging PagingCriteria { get; set; }
    public SearchFilter FilterCriteria { get; set; }
}

public class SearchPaging
{
    public int PageNumber { get; set; }
    public int PageSize { get; set; }
}

/// <summary>
/// Type is only sent for templates (1 application template, 2 module building, 3 sample solution).
/// </summary>
public class SearchFilter
{
    public string SearchString { get; set; }
    public string ClientVersion { get; set; }
    public bool IncludePrerelease { get; set; }
    public bool IncludeIncompatible { get; set; }
    public int? Type { get; set; }
}
