namespace Mimedor.Compatibility;

/// <summary>
/// The oldest product version that can run modules built against one software factory SDK version.
/// </summary>
public interface ISoftwareFactorySdkVersionRequirement
{
    string SdkVersion { get; }
    string MinimumRequiredProductVersion { get; }
}
