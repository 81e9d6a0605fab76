using System.Collections.Generic;

namespace Mimedor.Compatibility;

/// <summary>
/// Maps persistence SDK versions to the product version they need.
/// </summary>
public interface IPersistenceSdkCompatibilityChecker
{
    string GetMinimumRequiredProductVersion(string sdkVersion, bool throwErrorOnUnknownVersion);
    IReadOnlyList<IPersistenceSdkVersionRequirement> GetAllVersionRequirements();
}
