/*
 * Carries one model element across the serialization boundary as a flat set of settable
 * properties. Every property is marked as a data member, so a DataContract-aware serializer reads
 * and writes it. Create is a positional factory that copies its twenty-eight arguments straight
 * into those properties with no checks or defaults, so nulls and empty lists arrive exactly as
 * given. Child elements nest as further ElementDTO instances. Stereotypes, mappings, generic
 * types, traits and metadata hang off each element as lists of other contract types.
 */
namespace Mimedor.BralaVo.Agent.Contracts.CommonPackages;

using System.Collections.Generic;
using System.Runtime.Serialization;
using Contracts.CommonPackages.Diagram;
using Contracts.CommonPackages.Mapping;
using Contracts.CommonPackages.Settings;
using Mimedor.BralaVo.Agent.Persistence.Model.Common;

/// <summary>
/// Only members marked DataMember take part in DataContract serialization, so a new property added
/// without the attribute is left out of the serialized form.
/// </summary>
[DataContract]
public class ElementDTO
{
    /// <summary>
    /// The argument order here differs from the property declaration order: stereotypes come before
    /// metadata, mappings and child elements. Callers must follow this signature, not the property
    /// list. Lists and nested objects are stored by reference, so a later change to a caller's list
    /// also shows up in the DTO.
    /// </summary>
    public static ElementDTO Create(
        string id,
        string specializationType,
        string specializationTypeId,
        List<ImplementedTraitDTO> traits,
        string externalReference,
        bool isChild,
        SortChildrenOptions? sortChildren,
        SortChildrenOptions? sortedBy,
        int? order,
        string comment,
        string name,
        string display,
        string value,
        bool? isAbstract,
        bool? isStatic,
        List<GenericTypeDTO> genericTypes,
        TypeReferenceDTO typeReference,
        bool? isMapped,
        ElementMappingDTO mapping,
        string parentFolderId,
        List<StereotypeDTO> stereotypes,
        List<KeyValuePairDTO> metadata,
        List<ElementToElementMappingDTO> mappings,
        List<ElementDTO> childElements,
        DiagramDTO diagram,
        string absolutePath,
        string packageId,
        string packageName)
    {
        return new ElementDTO
        {
            Id = id,
            SpecializationType = specializationType,
            SpecializationTypeId = specializationTypeId,
            Traits = traits,
            ExternalReference = externalReference,
            IsChild = isChild,
            SortChildren = sortChildren,
            SortedBy = sortedBy,
            Order = order,
            Comment = comment,
            Name = name,
            Display = display,
            Value = value,
            IsAbstract = isAbstract,
            IsStatic = isStatic,
            GenericTypes = genericTypes,
            TypeReference = typeReference,
            IsMapped = isMapped,
            Mapping = mapping,
            ParentFolderId = parentFolderId,
            Stereotypes = stereotypes,
            Metadata = metadata,
            Mappings = mappings,
            ChildElements = childElements,
            Diagram = diagram,
            AbsolutePath = absolutePath,
            PackageId = packageId,
            PackageName = packageName
        };
    }

    [DataMember]
    public string Id { get; set; }

    [DataMember]
    public string SpecializationType { get; set; }

    [DataMember]
    public string SpecializationTypeId { get; set; }

    [DataMember]
    public List<ImplementedTraitDTO> Traits { get; set; }

    [DataMember]
    public string ExternalReference { get; set; }

    /// <summary>
    /// IsChild is a plain bool, so it always has a value and reads false when unset. The nullable
    /// flags below differ: there, null stands for no value.
    /// </summary>
    [DataMember]
    public bool IsChild { get; set; }

    /// <summary>
    /// SortChildren and SortedBy share the same enum type but are separate members. Create sets
    /// each from its own argument, and either may be null.
    /// </summary>
    [DataMember]
    public SortChildrenOptions? SortChildren { get; set; }

    [DataMember]
    public SortChildrenOptions? SortedBy { get; set; }

    /// <summary>
    /// Order is nullable, so null and 0 are different values for any consumer that reads it.
    /// </summary>
    [DataMember]
    public int? Order { get; set; }

    [DataMember]
    public string Comment { get; set; }

    [DataMember]
    public string Name { get; set; }

    [DataMember]
    public string Display { get; set; }

    [DataMember]
    public string Value { get; set; }

    [DataMember]
    public bool? IsAbstract { get; set; }

    [DataMember]
    public bool? IsStatic { get; set; }

    [DataMember]
    public List<GenericTypeDTO> GenericTypes { get; set; }

    [DataMember]
    public TypeReferenceDTO TypeReference { get; set; }

    /// <summary>
    /// IsMapped and Mapping are set independently, and nothing here keeps the flag consistent with
    /// whether Mapping is null.
    /// </summary>
    [DataMember]
    public bool? IsMapped { get; set; }

    [DataMember]
    public ElementMappingDTO Mapping { get; set; }

    [DataMember]
    public string ParentFolderId { get; set; }

    [DataMember]
    public List<KeyValuePairDTO> Metadata { get; set; }

    [DataMember]
    public List<ElementToElementMappingDTO> Mappings { get; set; }

    /// <summary>
    /// Each child is a full ElementDTO with its own ChildElements, so the tree is as deep as the
    /// data supplied, and serialization walks it recursively.
    /// </summary>
    [DataMember]
    public List<ElementDTO> ChildElements { get; set; }

    [DataMember]
    public List<StereotypeDTO> Stereotypes { get; set; }

    [DataMember]
    public DiagramDTO Diagram { get; set; }

    [DataMember]
    public string AbsolutePath { get; set; }

    [DataMember]
    public string PackageId { get; set; }

    [DataMember]
    public string PackageName { get; set; }
}
