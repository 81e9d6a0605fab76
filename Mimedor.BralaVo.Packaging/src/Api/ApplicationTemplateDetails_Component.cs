/*
 * Mutable description of one component in an application template, holding its identity, display
 * data, inclusion flags, modules, dependencies, incompatibilities, license requirement,
 * documentation link and tags. Every value comes in through the constructor and can be replaced
 * later through public setters.
 */
using System.Collections.Generic;
using Mimedor.BralaVo.Agent.Persistence.Model.ApplicationTemplate;
using Mimedor.Metadata.Models;

namespace Mimedor.BralaVo.Packaging.Api
{
    /// <summary>
    /// Represents the structure of an application template Component.
    /// </summary>
    public class ApplicationTemplateDetails_Component
    {
        public ApplicationTemplateDetails_Component(string id, string name, string description, bool included, bool required, bool isNew, Icon icon, List<ApplicationTemplateDetails_ComponentModule> modules, List<ApplicationTemplate_ComponentDependency> dependencies, List<ApplicationTemplate_ComponentDependency> incompatibilities, string minimumLicenseRequired, string documentationUrl, string tags)
        {
            Id = id;
            Name = name;
            Description = description;
            Included = included;
            Required = required;
            Icon = icon;
            Dependencies = dependencies;
            IsNew = isNew;
            Incompatibilities = incompatibilities;
            MinimumLicenseRequired = minimumLicenseRequired;
            DocumentationUrl = documentationUrl;
            Tags = tags;
            // Only Modules gets a default: a null argument becomes an empty list, so Modules can
            // be enumerated right after construction, while a null Dependencies or
            // Incompatibilities list stays null.
            Modules = modules ?? new List<ApplicationTemplateDetails_ComponentModule>();
        }

        public string Id { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        /// <summary>
        /// Included and Required are independent flags; nothing in this class makes Required imply
        /// Included.
        /// </summary>
        public bool Included { get; set; }
        public bool Required { get; set; }
        public bool IsNew { get; set; }
        public Icon Icon { get; set; }
        public List<ApplicationTemplateDetails_ComponentModule> Modules { get; set; }
        public List<ApplicationTemplate_ComponentDependency> Dependencies { get; set; }
        public List<ApplicationTemplate_ComponentDependency> Incompatibilities { get; set; }
        public string MinimumLicenseRequired { get; set; }
        public string DocumentationUrl { get; set; }
        /// <summary>
        /// Tags is held as one string, and this class does not split it.
        /// </summary>
        public string Tags { get; set; }
    }
}
