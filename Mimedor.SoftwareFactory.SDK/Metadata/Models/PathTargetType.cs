namespace Mimedor.Metadata.Models;

/// <summary>
/// Values of a mapping path target's type.
/// </summary>
public static class PathTargetType
{
    public const string StaticMappableType = "static-mappable";
}
