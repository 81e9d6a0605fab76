/*
 * Describes one selectable component of a template: its text and icon, the modules it installs,
 * and, by id, the components it needs or cannot be used with. Flags are XML attributes, while
 * text, icon and lists are child elements.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using Mimedor.BralaVo.Agent.Persistence.Model.Common;
namespace Mimedor.BralaVo.Agent.Persistence.Model.ApplicationTemplate
{
    /// <summary>
    /// A selectable part of an application template and the modules it installs.
    /// </summary>
    public class ApplicationTemplate_Component
    {
        [XmlAttribute("id")]
        public string Id { get; set; }

        [XmlElement("name")]
        public string Name { get; set; }

        [XmlElement("description")]
        public string Description { get; set; }

        /// <summary>
        /// Plain bools, so a missing included, required or isNew attribute reads as false, unlike
        /// the nullable flags on the module entries.
        /// </summary>
        [XmlAttribute("included")]
        public bool Included { get; set; }

        [XmlAttribute("required")]
        public bool Required { get; set; }

        [XmlAttribute("isNew")]
        public bool IsNew { get; set; }

        [XmlElement("icon")]
        public IconModelPersistable Icon { get; set; }

        [XmlArray("modules")]
        [XmlArrayItem("module")]
        public List<ApplicationTemplate_ComponentModule> Modules { get; set; } = new();

        /// <summary>
        /// Dependencies and incompatibilities use the same reference type and differ only in their
        /// element names.
        /// </summary>
        [XmlArray("dependencies")]
        [XmlArrayItem("dependency")]
        public List<ApplicationTemplate_ComponentDependency> Dependencies { get; set; } = new();

        [XmlArray("incompatibilities")]
        [XmlArrayItem("incompatibility")]
        public List<ApplicationTemplate_ComponentDependency> Incompatibilities { get; set; } = new();

        [XmlElement("minimumLicenseRequired")]
        public string MinimumLicenseRequired { get; set; }

        [XmlElement("documentationUrl")]
        public string DocumentationUrl { get; set; }

        /// <summary>
        /// Kept as a single string; the code here does not split it.
        /// </summary>
        [XmlElement("tags")]
        public string Tags { get; set; }
    }
}
