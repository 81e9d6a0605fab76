/*
 * Holds one stereotype property definition for XmlSerializer. When saving, the serializer calls
 * each ShouldSerialize method to decide whether to write the matching optional member. Nullable
 * annotations mark which members may be missing, while Id, Name and PropertyType are not annotated
 * as optional.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

#nullable enable
namespace Mimedor.BralaVo.Agent.Persistence.Model.Common
{
    /// <summary>
    /// One property of a stereotype definition. Null ControlType and OptionsSource, blank comments
    /// and hints, and empty option and lookup lists are left out of the file.
    /// </summary>
    public class StereotypePropertyDefinitionPersistable : IIdentifiablePersistable
    {
        [XmlAttribute("id")]
        public string Id { get; set; }

        [XmlElement("name")]
        public string Name { get; set; }

        [XmlElement("comment")]
        public string? Comment { get; set; }

        /// <summary>
        /// Whitespace-only text counts as blank, so a comment of spaces is dropped on save and
        /// reads back as null.
        /// </summary>
        public bool ShouldSerializeComment() => !string.IsNullOrWhiteSpace(Comment);

        [XmlElement("hint")]
        public string? Hint { get; set; }

        public bool ShouldSerializeHint() => !string.IsNullOrWhiteSpace(Hint);

        /// <summary>
        /// Not nullable, so it is always written. When the element is missing on read, it keeps the
        /// enum's default value.
        /// </summary>
        [XmlElement("type")]
        public StereotypePropertyType PropertyType { get; set; }

        [XmlElement("controlType")]
        public StereotypePropertyControlType? ControlType { get; set; }

        public bool ShouldSerializeControlType() => ControlType.HasValue;

        [XmlElement("optionsSource")]
        public StereotypePropertyOptionsSource? OptionsSource { get; set; }

        public bool ShouldSerializeOptionsSource() => OptionsSource.HasValue;

        /// <summary>
        /// Placeholder, Represents and DefaultValue have no ShouldSerialize method. XmlSerializer
        /// still omits them when null, but an empty string is written as an empty element.
        /// </summary>
        [XmlElement("placeholder")]
        public string? Placeholder { get; set; }

        [XmlElement("represents")]
        public string? Represents { get; set; }

        [XmlElement("defaultValue")]
        public string? DefaultValue { get; set; }

        /// <summary>
        /// Stays null, not an empty list, when the file has no valueOptions element, so readers
        /// must handle null.
        /// </summary>
        [XmlArray("valueOptions")]
        [XmlArrayItem("option")]
        public List<string>? ValueOptions { get; set; }

        /// <summary>
        /// For a null list, ?.Count &gt; 0 compares null with 0 and gives false, so a null list is
        /// skipped just like an empty one.
        /// </summary>
        public bool ShouldSerializeValueOptions() => ValueOptions?.Count > 0;

        [XmlArray("lookupTypes")]
        [XmlArrayItem("type")]
        public List<string>? LookupTypes { get; set; }

        public bool ShouldSerializeLookupTypes() => LookupTypes?.Count > 0;

        [XmlElement("itemTypeId")]
        public string? ItemTypeId { get; set; }

        [XmlElement("apiTypeDefinition")]
        public string? ApiTypeDefinition { get; set; }

        [XmlElement("lookupInternalTargetPropertyId")]
        public string? LookupInternalTargetPropertyId { get; set; }

        /// <summary>
        /// Held as text like the other function members; nothing in this class parses or runs it.
        /// </summary>
        [XmlElement("isActiveFunction")]
        public string? IsActiveFunction { get; set; }

        [XmlElement("isRequiredFunction")]
        public string? IsRequiredFunction { get; set; }
    }
}
