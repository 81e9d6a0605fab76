using Mimedor.BralaVo.Agent.Persistence.Model.Common;
using Mimedor.Metadata.Models;

namespace Mimedor.BralaVo.Agent.Persistence.Dsl;

/// <summary>
/// Provides the necessary data associated with a model
/// </summary>
public interface ICommonPersistenceDataProvider
{
    /// <summary>
    /// The specific Package model
    /// </summary>
    PackageModelPersistable PackageModel { get; }

    /// <summary>
    /// Retrieves a Stereotype Definition based off the definitionId
    /// </summary>
    IStereotypeDefinition LookupStereotypeDefinition(string definitionId);

    /// <summary>
    /// Attempts to retrieves a Stereotype Definition based off the definitionId
    /// </summary>
    bool TryLookupStereotypeDefinition(string definitionId, out IStereotypeDefinition definition);

    /// <summary>
    /// Retrieves a type definition based off the typeId
    /// </summary>
    ICanBeReferencedType LookupType(string typeId);

    /// <summary>
    /// Attempts to retrieve a Type Definition based off the typeId
    /// </summary>
    ICanBeReferencedType TryLookupType(string typeId, bool inspectReferences = true);

    /// <summary>
    /// Retrieves an Element based off the elementId
    /// </summary>
    IElement LookupElement(string elementId);

    /// <summary>
    /// Attempts to retrieve an Element based off the elementId
    /// </summary>
    IElement TryLookupElement(string elementId, bool inspectReferences = true);
}
