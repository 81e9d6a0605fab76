using System;
using System.Collections.Generic;
using Mimedor.BralaVo.Agent.Persistence.Dsl.Modeler;
using Mimedor.BralaVo.Agent.Persistence.Model;

namespace Mimedor.Metadata.Models;

/// <summary>
/// Implements <see cref="IElement"/> for when it is loaded via a Static Mapped Path Target
/// </summary>
public partial class StaticMappableType : IElement
{
    /// <summary>
    /// Builds an element from a static mapped path target that has no stereotypes, traits or
    /// children.
    /// </summary>
    public StaticMappableType(MappedPathTargetPersistable model, PackageLoader loader)
    {
        Traits = Array.Empty<IMetadataModelTrait>();
        _loader = loader;
        Id = model.Id;
        SpecializationType = model.Specialization;
        // Without an explicit specialization id, the model's own id is used, so
        // SpecializationTypeId is never left null when Id is set.
        SpecializationTypeId = model.SpecializationId ?? model.Id;
        Name = model.Name;
        // It won't have any child elements
        ChildElements = new List<IElement>();
        // TypeReference stays null when the model has no type reference.
        if (model.TypeReference is not null)
        {
            TypeReference = new TypeReference(model.TypeReference, this, loader);
        }
    }

    public IEnumerable<IStereotype> Stereotypes => Array.Empty<IStereotype>();

    /// <summary>
    /// Evaluated by the loader on every access, so results are not cached here.
    /// </summary>
    public IEnumerable<IElementToElementMappedEnd> MappedToElements => _loader.GetAdvancedMappedEndsForElement(Id);
}
