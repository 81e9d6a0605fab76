/*
 * Upgrades a solution's on-disk model files to the 2.1.0 layout. For each application and each
 * metadata location whose designer file exists, it first adds a packageReferences section to the
 * designer XML. Then, for each package the designer references, it rewrites old-style association
 * XML files. Next it adjusts the loaded package model: the external flag, stereotype script
 * strings and association types. Each package model is saved inside the package loop, and the
 * designer is saved once after all of its packages are done.
 */
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using System.Xml.XPath;
using Mimedor.BralaVo.Agent.Persistence.Model;
using Mimedor.BralaVo.Agent.Persistence.Model.Common;
using Mimedor.BralaVo.Common.NuGet.Versioning;
using Path = Mimedor.BralaVo.CrossPlatform.IO.Path;

namespace Mimedor.BralaVo.Agent.Migrations
{
    public class MigrationTo__2__1__0 : IMigration
    {
        public SemanticVersion MaxSupportedClientVersion { get; }
        public SemanticVersion ToVersion { get; } = SemanticVersion.Parse("2.1.0");

        public void Run(SolutionPersistable solution)
        {
            foreach (var application in solution.GetApplications())
            {
                foreach (var metadataLocation in application.MetadataLocations)
                {
                    // A metadata location with no designer file on disk is skipped entirely, so
                    // neither its designer nor its package models are loaded or saved.
                    if (!File.Exists(application.GetDesignerFile(metadataLocation.Name)))
                    {
                        continue;
                    }

                    // The designer XML is rewritten before GetDesigner is called, so anything read
                    // from that file after this point sees the packageReferences section.
                    UpdateDesignerFile(application.GetDesignerFile(metadataLocation.Name));

                    // Looks the designer up by Id and falls back to Name when Id is null.
                    var designer = application.GetDesigner(metadataLocation.Id ?? metadataLocation.Name);
                    foreach (var package in designer.PackageReferences)
                    {
                        // Takes the directory that holds the package file. For example, a
                        // DirectoryPath of "/app" and a RelativePath of "Pkg/Domain.pkg.config"
                        // give "/app/Pkg", which is then searched for an Associations folder.
                        var location = Path.GetDirectoryName(Path.Combine(designer.DirectoryPath, package.RelativePath));

                        if (Directory.Exists(Path.Combine(location, "Associations")))
                        {
                            // Searches recursively, so XML files in nested folders under
                            // Associations are converted too.
                            var associationFiles = Directory.GetFiles(Path.Combine(location, "Associations"), "*.xml", SearchOption.AllDirectories);
                            foreach (var associationFile in associationFiles)
                            {
                                var doc = XDocument.Load(associationFile);
                                var sourceEnd = doc.XPathSelectElement("association/sourceEnd/typeReference");
                                var targetEnd = doc.XPathSelectElement("association/targetEnd/typeReference");
                                // Only files in which neither end has a typeReference yet are
                                // converted. Files that are already converted are left untouched
                                // on a rerun, and so are files where only one end has one.
                                if (sourceEnd == null && targetEnd == null)
                                {
                                    // Each end must already carry a classId attribute and
                                    // isNavigable, isNullable and isCollection child elements, and
                                    // must not already have an id attribute. Otherwise the lookups
                                    // or the Add calls below throw.
                                    var src = doc.XPathSelectElement("association/sourceEnd");
                                    src.Add(new XAttribute("id", System.Guid.NewGuid().ToString().ToLower()));
                                    var srcTypeReference = new XElement("typeReference");
                                    srcTypeReference.Add(new XAttribute("id", System.Guid.NewGuid().ToString().ToLower()));
                                    // The flag values are copied into the new typeReference before
                                    // the old elements are removed, because the removal calls
                                    // below would otherwise leave nothing to read.
                                    srcTypeReference.Add(new XElement("typeId", src.Attribute("classId").Value));
                                    srcTypeReference.Add(new XElement("isNavigable", src.XPathSelectElement("isNavigable").Value));
                                    srcTypeReference.Add(new XElement("isNullable", src.XPathSelectElement("isNullable").Value));
                                    srcTypeReference.Add(new XElement("isCollection", src.XPathSelectElement("isCollection").Value));
                                    src.Add(srcTypeReference);
                                    src.XPathSelectElement("isNavigable").Remove();
                                    src.XPathSelectElement("isNullable").Remove();
                                    src.XPathSelectElement("isCollection").Remove();
                                    // The target end is converted exactly like the source end,
                                    // with its own fresh lower-case GUIDs for the end and its
                                    // typeReference.
                                    var trg = doc.XPathSelectElement("association/targetEnd");
                                    trg.Add(new XAttribute("id", System.Guid.NewGuid().ToString().ToLower()));
                                    var trgTypeReference = new XElement("typeReference");
                                    trgTypeReference.Add(new XAttribute("id", System.Guid.NewGuid().ToString().ToLower()));
                                    trgTypeReference.Add(new XElement("typeId", trg.Attribute("classId").Value));
                                    trgTypeReference.Add(new XElement("isNavigable", trg.XPathSelectElement("isNavigable").Value));
                                    trgTypeReference.Add(new XElement("isNullable", trg.XPathSelectElement("isNullable").Value));
                                    trgTypeReference.Add(new XElement("isCollection", trg.XPathSelectElement("isCollection").Value));
                                    trg.Add(trgTypeReference);
                                    trg.XPathSelectElement("isNavigable").Remove();
                                    trg.XPathSelectElement("isNullable").Remove();
                                    trg.XPathSelectElement("isCollection").Remove();

                                    // Overwrites the association file in place as indented UTF-8
                                    // without a byte order mark. Only converted files are written.
                                    using (XmlTextWriter xmlTextWriter = new XmlTextWriter(associationFile, new UTF8Encoding(false))
                                    {
                                        Formatting = Formatting.Indented
                                    })
                                    {
                                        doc.Save(xmlTextWriter);
                                    }
                                }
                            }
                        }

                        var packageModel = PackageModelPersistable.Load(Path.Combine(designer.DirectoryPath, package.RelativePath), false);

                        // Only a true old flag is copied, so a package that is already marked
                        // external is never reset to false here.
                        if (packageModel.IsExternalOld)
                        {
                            package.IsExternal = packageModel.IsExternalOld;
                        }

                        foreach (var stereotypeDefinition in packageModel.StereotypeDefinitions)
                        {
                            // Wraps bare display text in backticks and appends a semicolon, so
                            // "Name" becomes "`Name`;". Values that are empty, whitespace, start
                            // with "return" or already start with a backtick are left as they are.
                            if (!string.IsNullOrWhiteSpace(stereotypeDefinition.DisplayTextFunction) && !stereotypeDefinition.DisplayTextFunction.StartsWith("return") && !stereotypeDefinition.DisplayTextFunction.StartsWith("`"))
                            {
                                stereotypeDefinition.DisplayTextFunction = $"`{stereotypeDefinition.DisplayTextFunction}`;";
                            }

                            foreach (var property in stereotypeDefinition.Properties)
                            {
                                // Terminates a bare expression with a semicolon, so "x > 1"
                                // becomes "x > 1;". Values that start with "return" and empty
                                // values are not changed. The same rule applies to
                                // IsRequiredFunction below.
                                if (!string.IsNullOrWhiteSpace(property.IsActiveFunction) && !property.IsActiveFunction.StartsWith("return"))
                                {
                                    property.IsActiveFunction = $"{property.IsActiveFunction};";
                                }
                                if (!string.IsNullOrWhiteSpace(property.IsRequiredFunction) && !property.IsRequiredFunction.StartsWith("return"))
                                {
                                    property.IsRequiredFunction = $"{property.IsRequiredFunction};";
                                }
                            }
                        }
                        foreach (var association in packageModel.Associations)
                        {
                            // The comparisons ignore case. Aggregation and Composition both become
                            // "Association", a Generalization in any casing is rewritten to
                            // exactly "Generalization", and any other type is kept unchanged.
                            if (association.AssociationType.Equals("Aggregation", System.StringComparison.InvariantCultureIgnoreCase))
                            {
                                association.AssociationType = "Association";
                            }
                            if (association.AssociationType.Equals("Composition", System.StringComparison.InvariantCultureIgnoreCase))
                            {
                                association.AssociationType = "Association";
                            }
                            if (association.AssociationType.Equals("Generalization", System.StringComparison.InvariantCultureIgnoreCase))
                            {
                                association.AssociationType = "Generalization";
                            }
                        }

                        // Saves each package model as soon as it is processed, so the packages
                        // handled before a failure in a later package stay saved.
                        packageModel.Save();
                    }
                    designer.Save();
                }
            }
        }

        /// <summary>
        /// Adds a config/packageReferences element only when none exists. Each
        /// config/packages/package entry becomes a packageReference whose include attribute is the
        /// entry's file name and whose path child is the full value. For example,
        /// "../Pkg/Domain.pkg.config" gives include "Domain.pkg.config". The old packages element
        /// is kept, and the file is rewritten only when a section was added.
        /// </summary>
        private static void UpdateDesignerFile(string fileName)
        {
            var doc = XDocument.Load(fileName);
            if (doc.XPathSelectElement("config/packageReferences") == null)
            {
                var packageRefsElement = new XElement("packageReferences");
                var packages = doc.XPathSelectElements("config/packages/package");
                foreach (var package in packages)
                {
                    var packageRefElement = new XElement("packageReference", new XAttribute("include", Path.GetFileName(package.Value)));
                    packageRefElement.Add(new XElement("path", package.Value));
                    packageRefsElement.Add(packageRefElement);
                }
                doc.XPathSelectElement("config").Add(packageRefsElement);

                using (XmlTextWriter xmlTextWriter = new XmlTextWriter(fileName, new UTF8Encoding(false))
                {
                    Formatting = Formatting.Indented
                })
                {
                    doc.Save(xmlTextWriter);
                }
            }
        }
    }
}
