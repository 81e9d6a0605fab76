/*
 * Collects output target configurations from output target registrations, one per call.
 */
using Mimedor.Configuration;

namespace Mimedor.Registrations;

public interface IOutputTargetRegistry
{
    void RegisterOutputTarget(IOutputTargetConfig outputTarget);
}
