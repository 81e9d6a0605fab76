/*
 * Plain settings object for the create-application dialog, read from the template's defaults
 * element.
 */
using System.Xml.Serialization;
namespace Mimedor.BralaVo.Agent.Persistence.Model.ApplicationTemplate
{
    /// <summary>
    /// The values the create-application dialog starts with.
    /// </summary>
    public class ApplicationTemplate_Defaults
    {
        [XmlElement("name")]
        public string Name { get; set; }

        [XmlElement("relativeOutputLocation")]
        public string RelativeOutputLocation { get; set; }

        /// <summary>
        /// Each of these flags reads as false when its element is missing.
        /// </summary>
        [XmlElement("placeInSameDirectory")]
        public bool PlaceInSameDirectory { get; set; }

        [XmlElement("separateMimedorFiles")]
        public bool SeparateMimedorFiles { get; set; }

        [XmlElement("setGitIgnoreEntries")]
        public bool SetGitIgnoreEntries { get; set; }

        [XmlElement("createFolderForSolution")]
        public bool CreateFolderForSolution { get; set; }
    }
}
