/*
 * Describes a context-menu option that creates an element of a chosen specialization, mapped to
 * XML element names for XmlSerializer.
 */
using System.Xml.Serialization;
using Mimedor.BralaVo.Agent.Persistence.Model.Common;
namespace Mimedor.BralaVo.Agent.Persistence.Model.Common
{
    public class ElementCreationOption : ContextMenuOption
    {
        [XmlElement("specializationType")]
        public string SpecializationType { get; set; }
        [XmlElement("specializationTypeId")]
        public string SpecializationTypeId { get; set; }
        [XmlElement("allowMultiple")]
        public bool AllowMultiple { get; set; } = true;
        [XmlElement("defaultName")]
        public string DefaultName { get; set; }

        /// <summary>
        /// Shows the specialization type together with the inherited Text.
        /// </summary>
        public override string ToString()
        {
            return $"{nameof(SpecializationType)} = '{SpecializationType}', {nameof(Text)} = '{Text}'";
        }
    }
}
