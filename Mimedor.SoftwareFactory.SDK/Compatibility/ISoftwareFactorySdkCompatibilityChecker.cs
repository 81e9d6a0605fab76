using System.Collections.Generic;

namespace Mimedor.Compatibility;

/// <summary>
/// Maps software factory SDK versions to the product version they need.
/// </summary>
public interface ISoftwareFactorySdkCompatibilityChecker
{
    string GetMinimumRequiredProductVersion(string sdkVersion, bool throwErrorOnUnknownVersion);
    IReadOnlyList<ISoftwareFactorySdkVersionRequirement> GetAllVersionRequirements();
}
