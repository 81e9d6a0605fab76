using System.Collections.Generic;
using Mimedor.Engine;

namespace Mimedor.Plugins.FactoryExtensions;

/// <summary>
/// A factory extension that changes output files (formatting, merging with the file on disk)
/// before they are staged.
/// </summary>
public interface ITransformOutput
{
    bool CanTransform(IOutputFile output);
    void PreProcess(IOutputFile output);
    void Transform(IOutputFile output);
    void PostProcess(IOutputFile output);
    /// <summary>
    /// The template output as this transformer would format it, for comparing deviations.
    /// </summary>
    string GetFormattedTemplateOutput(IOutputFile output);
    /// <summary>
    /// Data that, when changed, means the cached transform of an unchanged file is stale.
    /// </summary>
    IDictionary<string, string> GetCacheInvalidationData(IOutputFile output);
}
