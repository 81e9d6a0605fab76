namespace Mimedor.Persistence;

/// <summary>
/// How metadata files are named.
/// </summary>
public enum MetadataNamingConvention
{
    UseIdAsName = 1,
    UseElementName = 2
}
