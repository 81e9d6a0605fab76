/*
 * Serializable form of a whole package. It holds identity and naming fields, references to other
 * packages, applied stereotypes, a list of StereotypeDefinitionDTO, top-level elements as
 * ElementDTO trees, associations and metadata. Create takes twenty arguments and assigns each to
 * the property of the same name, storing lists by reference and leaving nulls as null. ElementDTO
 * carries its own PackageId and PackageName, and nothing here keeps those in step with this
 * package's Id and Name.
 */
namespace Mimedor.BralaVo.Agent.Contracts.CommonPackages;

using System.Collections.Generic;
using System.Runtime.Serialization;
using Mimedor.BralaVo.Agent.Persistence.Model.Common;

[DataContract]
public class PackageModelDTO
{
    /// <summary>
    /// Create takes icon before absolutePath, while the properties declare Icon after Module, so
    /// callers must follow the signature, not the property list.
    /// </summary>
    public static PackageModelDTO Create(
        string id,
        string applicationId,
        string designerId,
        string externalReference,
        string specializationType,
        string specializationTypeId,
        string name,
        string comment,
        IconDTO icon,
        string absolutePath,
        string previousPath,
        string module,
        bool isExternal,
        SortChildrenOptions? sortChildren,
        List<PackageIdentifierModelDTO> references,
        List<StereotypeDTO> stereotypes,
        List<StereotypeDefinitionDTO> stereotypeDefinitions,
        List<ElementDTO> classes,
        List<AssociationDTO> associations,
        List<KeyValuePairDTO> metadata)
    {
        return new PackageModelDTO
        {
            Id = id,
            ApplicationId = applicationId,
            DesignerId = designerId,
            ExternalReference = externalReference,
            SpecializationType = specializationType,
            SpecializationTypeId = specializationTypeId,
            Name = name,
            Comment = comment,
            Icon = icon,
            AbsolutePath = absolutePath,
            PreviousPath = previousPath,
            Module = module,
            IsExternal = isExternal,
            SortChildren = sortChildren,
            References = references,
            Stereotypes = stereotypes,
            StereotypeDefinitions = stereotypeDefinitions,
            Classes = classes,
            Associations = associations,
            Metadata = metadata,
        };
    }

    [DataMember]
    public string Id { get; set; }

    [DataMember]
    public string ApplicationId { get; set; }

    [DataMember]
    public string DesignerId { get; set; }

    [DataMember]
    public string ExternalReference { get; set; }

    [DataMember]
    public string SpecializationType { get; set; }

    [DataMember]
    public string SpecializationTypeId { get; set; }

    [DataMember]
    public string Name { get; set; }

    [DataMember]
    public string Comment { get; set; }

    [DataMember]
    public string AbsolutePath { get; set; }

    [DataMember]
    public string PreviousPath { get; set; }

    [DataMember]
    public string Module { get; set; }

    [DataMember]
    public IconDTO Icon { get; set; }

    /// <summary>
    /// IsExternal is non-nullable, while SortChildren is a nullable enum, so only SortChildren can
    /// carry an explicit absent value.
    /// </summary>
    [DataMember]
    public bool IsExternal { get; set; }

    [DataMember]
    public SortChildrenOptions? SortChildren { get; set; }

    [DataMember]
    public List<PackageIdentifierModelDTO> References { get; set; }

    [DataMember]
    public List<StereotypeDTO> Stereotypes { get; set; }

    [DataMember]
    public List<StereotypeDefinitionDTO> StereotypeDefinitions { get; set; }

    /// <summary>
    /// Classes holds ElementDTO instances, each of which may carry its own ChildElements, so the
    /// package's whole element tree starts from this list.
    /// </summary>
    [DataMember]
    public List<ElementDTO> Classes { get; set; }

    [DataMember]
    public List<AssociationDTO> Associations { get; set; }

    [DataMember]
    public List<KeyValuePairDTO> Metadata { get; set; }
}
