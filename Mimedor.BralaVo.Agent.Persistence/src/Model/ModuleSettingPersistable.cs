/*
 * Stores one module setting as XML, converting its control type to and from the interface's enum,
 * with ShouldSerialize methods deciding which optional values get written.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using Mimedor.Persistence;

namespace Mimedor.BralaVo.Agent.Persistence.Model
{
    public class ModuleSettingPersistable : IModuleSettingPersistable
    {
        [XmlAttribute("id")]
        public string Id { get; set; }

        [XmlAttribute("title")]
        public string Title { get; set; }

        [XmlElement("hint")]
        public string Hint { get; set; }

        [XmlAttribute("module")]
        public string Module { get; set; }

        [XmlAttribute("type")]
        public ModuleSettingControlType ControlType { get; set; }

        [XmlAttribute("orderPriority")]
        public int OrderPriority { get; set; }

        /// <summary>
        /// A priority of 0 is left out of the XML; reading a file without the attribute gives 0
        /// again.
        /// </summary>
        public bool ShouldSerializeOrderPriority()
        {
            return OrderPriority != 0;
        }

        [XmlElement("value")]
        public string Value { get; set; }

        [XmlElement("isRequired")]
        public bool IsRequired { get; set; }

        /// <summary>
        /// IsRequired and IsRequiredFunction are written as alternatives: the flag only when the
        /// function text is null, empty or whitespace, and the function only otherwise.
        /// </summary>
        public bool ShouldSerializeIsRequired()
        {
            return string.IsNullOrWhiteSpace(IsRequiredFunction);
        }

        [XmlElement("isRequiredFunction")]
        public string IsRequiredFunction { get; set; }

        public bool ShouldSerializeIsRequiredFunction()
        {
            return !string.IsNullOrWhiteSpace(IsRequiredFunction);
        }

        [XmlElement("isActiveFunction")]
        public string IsActiveFunction { get; set; }

        [XmlArray("options")]
        [XmlArrayItem("option")]
        public List<SettingFieldOptionPersistable> Options { get; set; }

        Mimedor.Persistence.ModuleSettingControlType IModuleSettingPersistable.ControlType
        {
            get => ControlType.ToSdk();
            set => ControlType = value.ToInternal();
        }

        /// <summary>
        /// Creates Options on first access and stores it back, so options added through the
        /// returned wrapper land in the list that gets serialized.
        /// </summary>
        ISettingFieldOptionPersistableCollection IModuleSettingPersistable.Options =>
            new SettingFieldOptionPersistableCollection(this, Options ?? (Options = new List<SettingFieldOptionPersistable>()));
    }

}
