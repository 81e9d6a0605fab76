using System.Collections.Generic;
using Mimedor.Metadata.Models;

namespace Mimedor.Engine;

/// <summary>
/// Finds the files an application's previous runs generated, by model or by template.
/// </summary>
public interface IGeneratedFilesProvider
{
    IEnumerable<ICodebaseFile> GetFilesForMetadata(ICanBeReferencedType element);
    IEnumerable<ICodebaseFile> GetFilesForTemplate(string templateId);
}
