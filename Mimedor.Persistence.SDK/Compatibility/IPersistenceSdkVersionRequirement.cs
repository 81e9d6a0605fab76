namespace Mimedor.Compatibility;

/// <summary>
/// The oldest product version that can run modules built against one persistence SDK version.
/// </summary>
public interface IPersistenceSdkVersionRequirement
{
    string SdkVersion { get; }
    string MinimumRequiredProductVersion { get; }
}
