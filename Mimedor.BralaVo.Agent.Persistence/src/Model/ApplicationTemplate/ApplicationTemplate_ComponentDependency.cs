using System.Xml.Serialization;
namespace Mimedor.BralaVo.Agent.Persistence.Model.ApplicationTemplate
{
    /// <summary>
    /// Another component of the template, by id, that a component needs or cannot be used with.
    /// </summary>
    public class ApplicationTemplate_ComponentDependency
    {
        [XmlAttribute("id")]
        public string Id { get; set; }

        [XmlAttribute("name")]
        public string Name { get; set; }
    }
}
