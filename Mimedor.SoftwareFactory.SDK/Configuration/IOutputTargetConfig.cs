using System.Collections.Generic;
using Mimedor.Metadata.Models;
using Mimedor.Templates;

namespace Mimedor.Configuration;

/// <summary>
/// An output target as an output target registration describes it.
/// </summary>
public interface IOutputTargetConfig
{
    string Id { get; }
    string Name { get; }
    string Type { get; }
    string RelativeLocation { get; }
    /// <summary>
    /// Null or empty for a root target.
    /// </summary>
    string ParentId { get; }
    IEnumerable<IStereotype> Stereotypes { get; }
    IEnumerable<IOutputTargetRole> Roles { get; }
    /// <summary>
    /// The templates this target outputs.
    /// </summary>
    IEnumerable<IOutputTargetTemplate> Templates { get; }
    IEnumerable<string> SupportedFrameworks { get; }
    IDictionary<string, object> Metadata { get; }
}
