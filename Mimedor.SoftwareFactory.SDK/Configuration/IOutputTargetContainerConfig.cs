using System.Collections.Generic;

namespace Mimedor.Configuration;

/// <summary>
/// An output target whose templates may reach the templates of the targets it references.
/// </summary>
public interface IOutputTargetContainerConfig : IOutputTargetConfig
{
    IEnumerable<string> ReferencedOutputTargetIds { get; }
}
