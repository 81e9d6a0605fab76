/*
 * XML shape whose single "src" attribute maps to Src.
 */
using System.Xml.Serialization;
namespace Mimedor.BralaVo.Agent.Persistence.Model.ApplicationTemplate
{
    public class ApplicationTemplate_Image
    {
        [XmlAttribute("src")]
        public string Src { get; set; }
    }
}
