namespace Mimedor.Compatibility;

public interface ISoftwareFactorySdkCompatibilityChecker
{
}
