/*
 * Records a solution folder's id, name and parent folder id as XML attributes; the empty
 * constructor lets XmlSerializer create instances when reading.
 */
using System.Xml.Serialization;

namespace Mimedor.BralaVo.Agent.Persistence.Model
{
    public class SolutionFolderPersistable
    {
        public SolutionFolderPersistable()
        {
        }

        public SolutionFolderPersistable(string id, string name, string parentFolderId)
        {
            Id = id;
            Name = name;
            ParentFolderId = parentFolderId;
        }

        [XmlAttribute("id")]
        public string Id { get; set; }
        [XmlAttribute("name")]
        public string Name { get; set; }
        [XmlAttribute("parentId")]
        public string ParentFolderId { get; set; }

        /// <summary>
        /// Gives, for example, "Api [f1]" for Name "Api" and Id "f1".
        /// </summary>
        public override string ToString()
        {
            return $"{Name} [{Id}]";
        }
    }
}
