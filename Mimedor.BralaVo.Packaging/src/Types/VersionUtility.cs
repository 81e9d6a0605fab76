using NuGet.Versioning;

namespace Mimedor.BralaVo.Packaging.Types;

public static class VersionUtility
{
    /// <summary>
    /// True when the version lies inside a NuGet version range such as "[1.0,2.0)" or "(1.0.0,)";
    /// a bare version means that version or higher. A missing range or an unknown version counts
    /// as within, and a range that does not parse as not.
    /// </summary>
    public static bool IsWithin(this SemanticVersion version, string versionRange)
    {
        if (string.IsNullOrWhiteSpace(versionRange) || version == null)
        {
            return true;
        }

        return VersionRange.TryParse(versionRange, out var range) &&
               range.Satisfies(version as NuGetVersion ?? new NuGetVersion(version.Major, version.Minor, version.Patch, version.ReleaseLabels, version.Metadata));
    }
}
