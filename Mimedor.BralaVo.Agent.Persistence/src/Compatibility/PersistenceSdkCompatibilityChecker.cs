/*
 * Maps a persistence SDK version to the lowest product version that supports it, using a fixed
 * table ordered from newest SDK version to oldest. The constructor builds the table and refuses to
 * finish unless this assembly's own informational version appears in it.
 * GetMinimumRequiredProductVersion walks the table from the top and returns the first entry at or
 * below the requested version. It can also throw when the request is newer than every entry.
 * GetAllVersionRequirements hands out the same table.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using Mimedor.Compatibility;
using Mimedor.BralaVo.Common.NuGet.Versioning;

namespace Mimedor.BralaVo.Agent.Persistence.Compatibility;

public class PersistenceSdkCompatibilityChecker : IPersistenceSdkCompatibilityChecker
{
    /// <summary>
    /// Kept newest-first; the lookup returns the first entry not above the request, so a new entry
    /// must go at the top.
    /// </summary>
    private readonly ReadOnlyCollection<SdkVersionRequirement> _allVersionRequirements;

    private record SdkVersionRequirement(string SdkVersion, string MinimumRequiredProductVersion): IPersistenceSdkVersionRequirement;

    public PersistenceSdkCompatibilityChecker()
    {
        _allVersionRequirements = new List<SdkVersionRequirement>
        {
            new SdkVersionRequirement("1.0.2", "4.5.18-a"),
            new SdkVersionRequirement("1.0.2-pre.0", "4.5.18-a"),
            new SdkVersionRequirement("1.0.1", "4.5.0-a"),
            new SdkVersionRequirement("1.0.1-alpha.3", "4.5.0-a")
        }.AsReadOnly();

        // Ensures that we updated the minimum requirement whenever we bump the SDK version
        var informationalVersion = NuGetVersion.Parse(typeof(IPersistenceSdkCompatibilityChecker).Assembly.GetCustomAttribute<System.Reflection.AssemblyInformationalVersionAttribute>()?.InformationalVersion);
        // Versions are compared as parsed NuGet versions, not as strings, so the table entry must
        // match the assembly's informational version in that sense.
        if (_allVersionRequirements.All((x) => NuGetVersion.Parse(x.SdkVersion) != informationalVersion))
        {
            throw new Exception($"The minimum required ValreTix version for the current Mimedor.Persistence.SDK version ({informationalVersion}) has not been captured");
        }
    }

    public string GetMinimumRequiredProductVersion(string sdkVersion, bool throwErrorOnUnknownVersion)
    {
        var targetSdkVersion = NuGetVersion.Parse(sdkVersion);
        for (var i = 0; i < _allVersionRequirements.Count; i++)
        {
            var requirement = _allVersionRequirements[i];
            var version = NuGetVersion.Parse(requirement.SdkVersion);

            // Only the first entry is checked here. When the request is newer than it, for example
            // "1.0.3" against "1.0.2", the call throws if the flag is set. Otherwise the check at
            // 53 matches at once and returns "4.5.18-a".
            if (throwErrorOnUnknownVersion && i == 0 && version < targetSdkVersion)
            {
                // Likely developer forgot to update the SDK list, or is leveraging a newer version than what's on disk,
                // which will cause incompatibilities in Studio's runtime.
                throw new Exception($"This version of ValreTix is unaware of SDK version {targetSdkVersion}. " +
                                    $"Please ensure you're running the latest version of ValreTix or contact " +
                                    $"report this problem to us at https://support.example/issues");
            }

            // Prereleases sort below their release. For example, "1.0.1-beta" is below "1.0.2",
            // "1.0.2-pre.0" and "1.0.1", but above "1.0.1-alpha.3", so it yields "4.5.0-a".
            if (targetSdkVersion >= version)
            {
                return requirement.MinimumRequiredProductVersion;
            }
        }

        // Reached only when the request is older than every entry, such as "1.0.0". It then gets
        // the oldest requirement, "4.5.0-a", instead of failing.
        return _allVersionRequirements[^1].MinimumRequiredProductVersion;
    }

    public IReadOnlyList<IPersistenceSdkVersionRequirement> GetAllVersionRequirements()
    {
        // Returns the stored read-only wrapper itself, so callers can't change the table.
        return _allVersionRequirements;
    }
}
