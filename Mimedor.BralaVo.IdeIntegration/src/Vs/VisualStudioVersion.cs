/*
 * Immutable description of one installation, built from vswhere JSON output.
 */
namespace Mimedor.BralaVo.IdeIntegration.Vs;

public record VisualStudioVersion(
    string ExecutablePath,
    string DisplayName,
    string Milestone,
    bool IsPreRelease,
    string SemanticVersion);
