/*
 * Holds an XML-serializable reference to an application: its id, name, relative path and optional
 * solution folder, each written as an attribute.
 */
using System.Xml.Serialization;

namespace Mimedor.BralaVo.Agent.Persistence.Model
{
    public class ApplicationReference
    {
        /// <summary>
        /// XmlSerializer needs this parameterless constructor to create instances while reading.
        /// </summary>
        public ApplicationReference()
        {
        }

        public ApplicationReference(string id, string name, string relativePath, string solutionFolder)
        {
            Id = id;
            Name = name;
            RelativePath = relativePath;
            SolutionFolder = solutionFolder;
        }

        [XmlAttribute("id")]
        public string Id { get; set; }

        [XmlAttribute("name")]
        public string Name { get; set; }

        [XmlAttribute("solutionFolder")]
        public string SolutionFolder { get; set; }

        /// <summary>
        /// XmlSerializer's ShouldSerialize convention: the solutionFolder attribute is left out
        /// when the value is null, empty or whitespace.
        /// </summary>
        public bool ShouldSerializeSolutionFolder() => !string.IsNullOrWhiteSpace(SolutionFolder);

        [XmlAttribute("relativePath")]
        public string RelativePath { get; set; }

        public override string ToString()
        {
            return $"{Name} [{Id}] - {RelativePath}";
        }
    }
}
