/*
 * Decides which minimum product version a given SDK version needs, using a hard-coded table
 * ordered from newest SDK version to oldest. The constructor refuses to build the checker unless
 * the SDK assembly's own informational version appears in that table, so each new SDK release
 * needs a row. Lookups parse the requested version and walk the table from the top. They return
 * the first row at or below it, can throw for versions newer than the top row, and otherwise fall
 * back to the oldest row.
 */
using Mimedor.Compatibility;
using Mimedor.BralaVo.Common.NuGet.Versioning;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Mimedor.SoftwareFactory.Compatibility;

/// <summary>
/// Maps each SDK version to the oldest ValreTix version that can run it, so a module built against
/// an SDK can be refused by an older product.
/// </summary>
public class SoftwareFactorySdkCompatibilityChecker : ISoftwareFactorySdkCompatibilityChecker
{
    /// <summary>
    /// Order matters: rows must run from newest to oldest SDK version, because the lookup returns
    /// the first row that is not above the request. Under NuGet ordering a prerelease sorts below
    /// its release, so 3.11.5 skips the four 3.12 rows and matches 3.11.0, giving 4.5.18-a.
    /// </summary>
    private readonly IReadOnlyList<SdkVersionRequirement> _allVersionRequirements = new List<SdkVersionRequirement>
    {

        new("3.12.1", "4.5.25-a"),
        new("3.12.1-pre.0", "4.5.25-a"),
        new("3.12.0", "4.5.21-a"),
        new("3.12.0-pre.0", "4.5.21-a"),
        new("3.11.0", "4.5.18-a"),
        new("3.11.0-pre.1", "4.5.18-a"),
        new("3.11.0-pre.0", "4.5.18-a"),
        new("3.10.0", "4.5.15-a"),
        new("3.10.0-pre.2", "4.5.15-a"),
        new("3.10.0-pre.1", "4.5.15-a"),
        new("3.10.0-pre.0", "4.5.15-a"),
        new("3.9.0-alpha.7", "4.5.0-a"),
        new("3.9.0-alpha.6", "4.5.0-a"),
        new("3.9.0-alpha.5", "4.5.0-a"),
        new("3.9.0-alpha.4", "4.5.0-a"),
        new("3.9.0-alpha.3", "4.5.0-a"),
        new("3.9.0-alpha.2", "4.5.0-a"),
        new("3.9.0-alpha.1", "4.5.0-a"),
        new("3.9.0-alpha.0", "4.5.0-a"),
        new("3.8.0-pre.2", "4.4.0-beta.2"),
        new("3.8.0-pre.1", "4.4.0-alpha.0"),
        new("3.8.0-pre.0", "4.4.0-alpha.0"),
        new("3.7.0", "4.3.0-a"),
        new("3.7.0-pre.4", "4.3.0-beta.10"),
        new("3.7.0-pre.3", "4.3.0-beta.6"),
        new("3.7.0-pre.2", "4.3.0-beta.4"),
        new("3.7.0-pre.1", "4.3.0-beta.4"),
        new("3.7.0-pre.0", "4.3.0-beta.4"),
        new("3.6.0-pre.6", "4.2.4-pre.1"),
        new("3.6.0-pre.5", "4.2.4-beta.5"),
        new("3.6.0-pre.4", "4.2.4-beta.2"),
        new("3.6.0-pre.3", "4.2.4-beta.2"),
        new("3.6.0-pre.2", "4.2.0-beta.0"),
        new("3.6.0-pre.1", "4.2.0-beta.0"),
        new("3.6.0-pre.0", "4.1.3-pre.3"),
        new("3.5.0-pre.3", "4.1.2-pre.1"),
        new("3.5.0-pre.2", "4.1.0-alpha.27"),
        new("3.5.0-pre.1", "4.1.0-alpha.13"),
        new("3.5.0-pre.0", "4.1.0-alpha.13"),
        new("3.4.2", "4.0.1-pre.2"),
        new("3.4.2-pre.0", "4.0.0-beta.10"),
        new("3.4.1", "4.0.0-beta.5")
    }.AsReadOnly();

    public SoftwareFactorySdkCompatibilityChecker()
    {
        NuGetVersion? informationalVersion = NuGetVersion.Parse(typeof(ISoftwareFactorySdkCompatibilityChecker).Assembly
            .GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion);
        // Equality is checked on parsed versions rather than on the raw strings.
        if (_allVersionRequirements.All(x => NuGetVersion.Parse(x.SdkVersion) != informationalVersion))
        {
            throw new Exception($"The minimum required ValreTix version for the current Mimedor.SoftwareFactory.SDK version ({informationalVersion}) has not been captured");
        }
    }

    public string GetMinimumRequiredProductVersion(string sdkVersion, bool throwErrorOnUnknownVersion)
    {
        NuGetVersion sdkAssemblyVersion = NuGetVersion.Parse(sdkVersion);
        for (int i = 0; i < _allVersionRequirements.Count; i++)
        {
            SdkVersionRequirement requirement = _allVersionRequirements[i];
            NuGetVersion requirementVersion = NuGetVersion.Parse(requirement.SdkVersion);
            // Only the top row is checked here. With the flag set, a request newer than the newest
            // known SDK throws. Without it, 3.13.0 falls through to the next check and gets
            // 4.5.25-a from the top row.
            if (throwErrorOnUnknownVersion && i == 0 && requirementVersion < sdkAssemblyVersion)
            {
                throw new Exception($"This version of ValreTix is unaware of SDK version {sdkAssemblyVersion}. " +
                       $"Please ensure you're running the latest version of ValreTix or report " +
                       $"this problem to us at https://support.example/issues");

            }
            if (sdkAssemblyVersion >= requirementVersion)
            {
                return requirement.MinimumRequiredProductVersion;
            }
        }

        // Reached only when the request is older than every row; for example, 3.4.0 gets the
        // oldest row's 4.0.0-beta.5.
        return _allVersionRequirements[^1].MinimumRequiredProductVersion;
    }

    public IReadOnlyList<ISoftwareFactorySdkVersionRequirement> GetAllVersionRequirements()
    {
        // Returns the same list instance: the private record implements the public interface, and
        // IReadOnlyList's covariance lets the list be returned as is.
        return _allVersionRequirements;
    }

    private record SdkVersionRequirement(string SdkVersion, string MinimumRequiredProductVersion) : ISoftwareFactorySdkVersionRequirement
    {
        public override string ToString()
        {
            return $"SdkVersion: {SdkVersion}, MinimumRequiredProductVersion: {MinimumRequiredProductVersion}";
        }
    }
}
