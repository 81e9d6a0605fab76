/*
 * Upgrades a designer settings XML document in place when its root has no version attribute.
 * UpdateSchema runs the one migration step for unversioned files and then stamps the root with
 * version 3.1.1. A document that already carries any version is left untouched.
 */
using System.Linq;
using System.Xml.Linq;
using System.Xml.XPath;
using Mimedor.BralaVo.Agent.Persistence.Serialization;
namespace Mimedor.BralaVo.Agent.Persistence.Model.Common
{
    public class DesignerSettingsMigration : IXmlFileMigration
    {
        public void UpdateSchema(XDocument doc)
        {
            var versionAttr = doc.Root!.Attribute("version");
            // start at base version
            if (versionAttr == null)
            {
                MigrateFrom_Unversioned_To_3_1_1(doc);
                // The version is added only after the migration succeeds, so a document is stamped
                // only once it has been converted.
                doc.Root.Add(new XAttribute("version", "3.1.1"));
            }
        }

        /// <summary>
        /// Wrap previously unversioned mappingSetting's in new mappingSettings container,
        /// set the default name, shortcut and change the name.
        /// </summary>
        /// <param name="doc"></param>
        private void MigrateFrom_Unversioned_To_3_1_1(XDocument doc)
        {
            // Gathers elementSetting, childElementSetting and elementExtension elements at any
            // depth; only the first direct mappingSettings child of each is converted.
            foreach (var elementExtensionOrSetting in doc.XPathSelectElements("//elementSetting").Concat(doc.XPathSelectElements("//childElementSetting")).Concat(doc.XPathSelectElements("//elementExtension")))
            {
                var mappingSettingElement = elementExtensionOrSetting.Element("mappingSettings");
                if (mappingSettingElement != null)
                {
                    mappingSettingElement.SetElementValue("name", "Mapping");
                    mappingSettingElement.SetElementValue("shortcut", "ctrl + shift + m");
                    mappingSettingElement.Name = "mappingSetting";
                    // Detaching first makes the following Add move the element under the new
                    // wrapper; LINQ to XML would otherwise copy a parented element and leave the
                    // original in place.
                    mappingSettingElement.Remove();

                    var settings = new XElement("mappingSettings");
                    settings.Add(mappingSettingElement);
                    // The result is mappingSettings containing one mappingSetting with the default
                    // name and shortcut.
                    elementExtensionOrSetting.Add(settings);
                }
            }
        }
    }
}
