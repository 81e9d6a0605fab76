/*
 * Data carriers for one component module listed in an application template's details, and for the
 * five install flags that go with it. Id, Version and MinimumLicenseRequired can be reassigned
 * after construction. InstallationSettings and the three inclusion flags are get-only, so only the
 * constructor sets them. The nested settings object exposes every flag with a public setter.
 */
using System.Collections.Generic;
using Mimedor.BralaVo.Agent.Persistence.Model.ApplicationTemplate;
using Mimedor.Metadata.Models;

namespace Mimedor.BralaVo.Packaging.Api
{
    public class ApplicationTemplateDetails_ComponentModule
    {
        /// <summary>
        /// Every value is copied straight into its property with no checks, so null strings and a
        /// null settings object are stored as given.
        /// </summary>
        public ApplicationTemplateDetails_ComponentModule(string id, string version, ApplicationTemplateDetails_ComponentModule_InstallationSettings installationSettings, bool isIncludedByDefault, bool isRequired, bool isNew, string minimumLicenseRequired)
        {
            Id = id;
            Version = version;
            InstallationSettings = installationSettings;
            IsIncludedByDefault = isIncludedByDefault;
            IsRequired = isRequired;
            IsNew = isNew;
            MinimumLicenseRequired = minimumLicenseRequired;
        }

        public string Id { get; set; }
        public string Version { get; set; }
        /// <summary>
        /// Only the reference is fixed here; callers can still change each flag through the
        /// settings object's setters.
        /// </summary>
        public ApplicationTemplateDetails_ComponentModule_InstallationSettings InstallationSettings { get; }
        public bool IsIncludedByDefault { get; }
        public bool IsRequired { get; }
        public bool IsNew { get; }
        public string MinimumLicenseRequired { get; set;}
    }

    
    /// <summary>
    /// Five independent booleans; the constructor sets each one positionally, so the argument order
    /// must match the parameter list.
    /// </summary>
    public class ApplicationTemplateDetails_ComponentModule_InstallationSettings
    {
        public ApplicationTemplateDetails_ComponentModule_InstallationSettings(bool enableFactoryExtensions, bool installDesigners, bool installTemplateOutputs, bool installDesignerMetadata, bool installApplicationSettings)
        {
            EnableFactoryExtensions = enableFactoryExtensions;
            InstallDesigners = installDesigners;
            InstallTemplateOutputs = installTemplateOutputs;
            InstallDesignerMetadata = installDesignerMetadata;
            InstallApplicationSettings = installApplicationSettings;
        }

        public bool EnableFactoryExtensions { get; set; }
        public bool InstallDesigners { get; set; }
        public bool InstallTemplateOutputs { get; set; }
        public bool InstallDesignerMetadata { get; set; }
        public bool InstallApplicationSettings { get; set; }
    }
}
