/*
 * Levels of detail for comparing versions, from a default through the version alone up to release
 * and metadata.
 */
namespace Mimedor.BralaVo.Common.NuGet.Versioning
{
    public enum VersionComparison
    {
        Default,
        Version,
        VersionRelease,
        VersionReleaseMetadata
    }
}
