namespace Mimedor.Compatibility;

public interface ISoftwareFactorySdkVersionRequirement
{
}
