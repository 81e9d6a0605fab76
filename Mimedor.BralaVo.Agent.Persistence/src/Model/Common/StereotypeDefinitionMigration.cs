/*
 * Upgrades stereotype definition XML that has no version. A document without a version attribute
 * on its root is migrated and stamped 3.1.0. A document that already has any version is left
 * untouched. The migration splits the old targetElements list into the targetTypes and
 * targetReferenceTypes arrays that StereotypeDefinitionPersistable reads.
 */
using System.Xml.Linq;
using System.Xml.XPath;
using Mimedor.BralaVo.Agent.Persistence.Serialization;

#nullable enable
namespace Mimedor.BralaVo.Agent.Persistence.Model.Common
{
    public class StereotypeDefinitionMigration : IXmlFileMigration
    {
        public void UpdateSchema(XDocument doc)
        {
            var versionAttribute = doc.Root.Attribute("version");
            if (versionAttribute == null)
            {
                MigrateFrom_Unversioned_To_3_1_0(doc);
                doc.Root.Add(new XAttribute("version", "3.1.0"));
            }
        }

        private void MigrateFrom_Unversioned_To_3_1_0(XDocument doc)
        {
            var targetModeElement = doc.XPathSelectElement("//stereotypeDefinition/targetMode");
            var targetTypesElement = doc.XPathSelectElement("//stereotypeDefinition/targetElements");
            // In "that-reference" mode the old list becomes the reference targets, and an empty
            // targetTypes is inserted before it. Otherwise it becomes targetTypes and an empty
            // targetReferenceTypes follows it. Either way both arrays exist, targetTypes comes
            // first, and every child is renamed to type.
            if (targetModeElement?.Value == "that-reference")
            {
                targetTypesElement.Name = "targetReferenceTypes";
                foreach (var element in targetTypesElement.Elements())
                {
                    element.Name = "type";
                }

                targetTypesElement.AddBeforeSelf(new XElement("targetTypes"));
            }
            else
            {
                targetTypesElement!.Name = "targetTypes";
                foreach (var element in targetTypesElement.Elements())
                {
                    element.Name = "type";
                }
                
                targetTypesElement.AddAfterSelf(new XElement("targetReferenceTypes"));
            }
        }
    }
}
