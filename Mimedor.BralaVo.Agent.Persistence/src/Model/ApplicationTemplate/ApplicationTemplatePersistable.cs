/*
 * Holds the XML root of an application template spec so it can be read from a file through the
 * shared serialization helper and written back through the base class's change-checking save. Its
 * elements carry the template's identity, display text and images, the components offered in
 * groups, extra settings groups and minimum module versions. Nullable flags are paired with
 * ShouldSerialize methods, so a spec that never set them is written back without those elements.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using Mimedor.BralaVo.Agent.Persistence.Model.Common;
using Mimedor.BralaVo.Agent.Persistence.Model.Module;
using Mimedor.BralaVo.Agent.Persistence.Serialization;
namespace Mimedor.BralaVo.Agent.Persistence.Model.ApplicationTemplate
{
    /// <summary>
    /// Root of an application template or sample spec file (<c>.iatspec</c>). Defaults replaces
    /// the older DefaultName and RelativeOutputLocation, which are still read when it is absent.
    /// </summary>
    [XmlRoot("applicationTemplate")]
    public class ApplicationTemplatePersistable : PersistableBase<ApplicationTemplatePersistable>
    {
        /// <summary>
        /// No migration is passed, so an older spec's DefaultName and RelativeOutputLocation are
        /// read as they stand and are not moved into Defaults.
        /// </summary>
        public static ApplicationTemplatePersistable Load(string filePath)
        {
            return XmlSerializationHelper.LoadFromFile<ApplicationTemplatePersistable>(filePath);
        }

        [XmlElement("id")]
        public string Id { get; set; }

        [XmlElement("version")]
        public string Version { get; set; }

        [XmlElement("supportedClientVersions")]
        public string SupportedClientVersions { get; set; }

        /// <summary>
        /// A spec with no type element reads as an application template, because XmlSerializer
        /// leaves the initializer's value in place when an element is absent.
        /// </summary>
        [XmlElement("type")]
        public TemplateType TemplateType { get; set; } = TemplateType.ApplicationTemplate;

        [XmlElement("displayName")]
        public string DisplayName { get; set; }

        [XmlElement("shortDescription")]
        public string ShortDescription { get; set; }

        [XmlElement("longDescription")]
        public string LongDescription { get; set; }

        [XmlElement("authors")]
        public string Authors { get; set; }

        /// <summary>
        /// An absent priority element reads as 0.
        /// </summary>
        [XmlElement("priority")]
        public int Priority { get; set; }

        [XmlElement("icon")]
        public IconModelPersistable Icon { get; set; }

        [XmlElement("coverImage")]
        public ApplicationTemplate_Image CoverImageUrl { get; set; }

        /// <summary>
        /// The list is created up front, so a spec without the wrapper element yields an empty list
        /// rather than null.
        /// </summary>
        [XmlArray("additionalImages")]
        [XmlArrayItem("image")]
        public List<ApplicationTemplate_Image> AdditionalImages { get; set; } = new();

        /// <summary>
        /// Nullable so that a missing element can be told apart from false. XmlSerializer finds the
        /// ShouldSerialize method below by its name and leaves the element out while the value is
        /// null.
        /// </summary>
        [XmlElement("allowRenameApplication")]
        public bool? AllowRenameApplication { get; set; }

        public bool ShouldSerializeAllowRenameApplication() => AllowRenameApplication.HasValue;

        [XmlElement("includeSourceCode")]
        public bool? IncludeSourceCode { get; set; }

        public bool ShouldSerializeIncludeSourceCode() => IncludeSourceCode.HasValue;

        [XmlElement("defaults")]
        public ApplicationTemplate_Defaults Defaults { get; set; }

        [XmlElement("defaultName")]
        public string DefaultName { get; set; }

        [XmlElement("relativeOutputLocation")]
        public string RelativeOutputLocation { get; set; }

        [XmlArray("componentGroups")]
        [XmlArrayItem("group")]
        public List<ApplicationTemplate_ComponentGroup> ComponentGroups { get; set; } = new();

        [XmlArray("additionalSettings")]
        [XmlArrayItem("group")]
        public List<SettingsGroupPersistable> AdditionalSettings { get; set; } = new();

        [XmlArray("minimumDependencyVersions")]
        [XmlArrayItem("module")]
        public List<MinimumDependencyVersion> MinimumDependencyVersions { get; set; } = new();

        /// <summary>
        /// Writes the spec to <paramref name="absolutePath"/> when its content differs from the
        /// file there.
        /// </summary>
        public void Save(string absolutePath)
        {
            SaveIfChanged(absolutePath);
        }
    }
}
