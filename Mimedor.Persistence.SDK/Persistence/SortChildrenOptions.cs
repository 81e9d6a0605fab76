namespace Mimedor.Persistence;

/// <summary>
/// How an element's children are ordered.
/// </summary>
public enum SortChildrenOptions
{
    Manually = 0,
    SortByTypeThenManually = 1,
    SortByTypeAndName = 2,
    SortByName = 3
}
