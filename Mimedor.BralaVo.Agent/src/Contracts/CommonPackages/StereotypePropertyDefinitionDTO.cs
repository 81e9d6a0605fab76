/*
 * Describes one property of a stereotype definition: its identity, type and control enums, an
 * optional options source, value and lookup lists, and several strings, including function
 * strings. Create takes seventeen arguments and stores each in the same-named property, keeping
 * lists by reference and nulls as null. StereotypeDefinitionDTO.Properties holds a list of these.
 */
namespace Mimedor.BralaVo.Agent.Contracts.CommonPackages;

using System.Collections.Generic;
using System.Runtime.Serialization;
using Persistence.Model.Common;

[DataContract]
public class StereotypePropertyDefinitionDTO
{
    public static StereotypePropertyDefinitionDTO Create(string id, string comment, string hint, string name, StereotypePropertyType propertyType, StereotypePropertyControlType controlType, StereotypePropertyOptionsSource? optionsSource, string placeholder, string represents, string defaultValue, List<string> valueOptions, List<string> lookupTypes, string itemTypeId, string apiTypeDefinition, string lookupInternalTargetPropertyId, string isActiveFunction, string isRequiredFunction)
    {
        return new StereotypePropertyDefinitionDTO
        {
            Id = id,
            Comment = comment,
            Hint = hint,
            Name = name,
            PropertyType = propertyType,
            ControlType = controlType,
            OptionsSource = optionsSource,
            Placeholder = placeholder,
            Represents = represents,
            DefaultValue = defaultValue,
            ValueOptions = valueOptions,
            LookupTypes = lookupTypes,
            ItemTypeId = itemTypeId,
            ApiTypeDefinition = apiTypeDefinition,
            LookupInternalTargetPropertyId = lookupInternalTargetPropertyId,
            IsActiveFunction = isActiveFunction,
            IsRequiredFunction = isRequiredFunction
        };
    }

    [DataMember]
    public string Id { get; set; }

    [DataMember]
    public string Comment { get; set; }

    [DataMember]
    public string Hint { get; set; }

    [DataMember]
    public string Name { get; set; }

    /// <summary>
    /// PropertyType and ControlType are non-nullable enums and hold the value 0 when never set,
    /// while OptionsSource is nullable and so can be absent.
    /// </summary>
    [DataMember]
    public StereotypePropertyType PropertyType { get; set; }

    [DataMember]
    public StereotypePropertyControlType ControlType { get; set; }

    [DataMember]
    public StereotypePropertyOptionsSource? OptionsSource { get; set; }

    [DataMember]
    public string Placeholder { get; set; }

    [DataMember]
    public string Represents { get; set; }

    /// <summary>
    /// DefaultValue is a single string even though ValueOptions is a list, and nothing here checks
    /// that it matches one of the options.
    /// </summary>
    [DataMember]
    public string DefaultValue { get; set; }

    [DataMember]
    public List<string> ValueOptions { get; set; }

    [DataMember]
    public List<string> LookupTypes { get; set; }

    [DataMember]
    public string ItemTypeId { get; set; }

    [DataMember]
    public string ApiTypeDefinition { get; set; }

    [DataMember]
    public string LookupInternalTargetPropertyId { get; set; }

    [DataMember]
    public string IsActiveFunction { get; set; }

    [DataMember]
    public string IsRequiredFunction { get; set; }
}
