/*
 * Serializable description of a stereotype definition. It covers identity, icon, target settings,
 * apply mode, display settings, property definitions, package location and several script or
 * function strings, all passed through as plain data. Create takes twenty-seven arguments and
 * assigns each to the same-named property with no checks, so empty lists, nulls and enum values
 * pass through unchanged. StereotypeDTO carries DefinitionId, DefinitionPackageId and
 * DefinitionPackageName strings, and nothing here ties them to this type's Id, PackageId and
 * PackageName.
 */
namespace Mimedor.BralaVo.Agent.Contracts.CommonPackages;

using System.Collections.Generic;
using System.Runtime.Serialization;
using Persistence.Model.Common;

[DataContract]
public class StereotypeDefinitionDTO
{
    /// <summary>
    /// Many parameters are adjacent strings, so swapped arguments still compile; named arguments at
    /// call sites let the compiler tie each value to its parameter.
    /// </summary>
    public static StereotypeDefinitionDTO Create(string id, string comment, string hint, string name, IconDTO icon, StereotypeTargetMode targetMode, List<StereotypeDefinitionTargetTypeDTO> targetTypes, List<StereotypeDefinitionTargetTypeDTO> targetReferenceTypes, string targetFilterFunction, StereotypeApplyMode applyMode, bool? displayIcon, string displayIconFunction, string displayTextFunction, bool displayAsAnnotation, bool displayAsText, bool isTrait, bool allowMultipleApplies, string parentFolderId, int order, List<StereotypePropertyDefinitionDTO> properties, string absolutePath, string packageId, string packageName, string onAppliedScript, string onChangedScript, string onRemovedScript, string validateFunction)
    {
        return new StereotypeDefinitionDTO
        {
            Id = id,
            Comment = comment,
            Hint = hint,
            Name = name,
            Icon = icon,
            TargetMode = targetMode,
            TargetTypes = targetTypes,
            TargetReferenceTypes = targetReferenceTypes,
            TargetFilterFunction = targetFilterFunction,
            ApplyMode = applyMode,
            DisplayIcon = displayIcon,
            DisplayIconFunction = displayIconFunction,
            DisplayTextFunction = displayTextFunction,
            DisplayAsAnnotation = displayAsAnnotation,
            DisplayAsText = displayAsText,
            IsTrait = isTrait,
            AllowMultipleApplies = allowMultipleApplies,
            ParentFolderId = parentFolderId,
            Order = order,
            Properties = properties,
            AbsolutePath = absolutePath,
            PackageId = packageId,
            PackageName = packageName,
            OnAppliedScript = onAppliedScript,
            OnChangedScript = onChangedScript,
            OnRemovedScript = onRemovedScript,
            ValidateFunction = validateFunction,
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

    [DataMember]
    public IconDTO Icon { get; set; }

    /// <summary>
    /// TargetMode and ApplyMode are non-nullable enums, so an instance built without Create holds
    /// the enum value 0 for each until it is set.
    /// </summary>
    [DataMember]
    public StereotypeTargetMode TargetMode { get; set; }

    /// <summary>
    /// TargetTypes and TargetReferenceTypes share an element type but are separate lists, and
    /// Create fills each from its own argument.
    /// </summary>
    [DataMember]
    public List<StereotypeDefinitionTargetTypeDTO> TargetTypes { get; set; }

    [DataMember]
    public List<StereotypeDefinitionTargetTypeDTO> TargetReferenceTypes { get; set; }

    [DataMember]
    public string TargetFilterFunction { get; set; }

    [DataMember]
    public StereotypeApplyMode ApplyMode { get; set; }

    /// <summary>
    /// DisplayIcon is nullable, unlike DisplayAsAnnotation and DisplayAsText, so null is a third
    /// state distinct from false.
    /// </summary>
    [DataMember]
    public bool? DisplayIcon { get; set; }

    [DataMember]
    public string DisplayIconFunction { get; set; }

    [DataMember]
    public string DisplayTextFunction { get; set; }

    [DataMember]
    public bool DisplayAsAnnotation { get; set; }

    [DataMember]
    public bool DisplayAsText { get; set; }

    [DataMember]
    public bool IsTrait { get; set; }

    [DataMember]
    public bool AllowMultipleApplies { get; set; }

    [DataMember]
    public string ParentFolderId { get; set; }

    /// <summary>
    /// Order is a plain int that reads 0 when not set, whereas ElementDTO.Order is nullable.
    /// </summary>
    [DataMember]
    public int Order { get; set; }

    [DataMember]
    public List<StereotypePropertyDefinitionDTO> Properties { get; set; }

    [DataMember]
    public string AbsolutePath { get; set; }

    [DataMember]
    public string PackageId { get; set; }

    [DataMember]
    public string PackageName { get; set; }

    /// <summary>
    /// The script and function members are carried as opaque strings, and this contract neither
    /// parses nor runs them.
    /// </summary>
    [DataMember]
    public string OnAppliedScript { get; set; }

    [DataMember]
    public string OnChangedScript { get; set; }

    [DataMember]
    public string OnRemovedScript { get; set; }

    [DataMember]
    public string ValidateFunction { get; set; }
}
