/*
 * Turns an IFullApplicationTemplate's metadata into the details object returned for a template.
 * The factory reads simple fields straight from the metadata, falling back from cover image to
 * icon source and from long to short description. It sends the nested parts through private
 * helpers that copy metadata records into the API types. The With methods call the same helpers to
 * refresh one part of an existing instance in place. The factory enumerates AdditionalImages
 * without a null check, so the metadata must supply that list.
 */
using System.Collections.Generic;
using System.Linq;
using Mimedor.BralaVo.Agent.Persistence.Model.ApplicationTemplate;
using Mimedor.BralaVo.Agent.Persistence.Model.Module;
using Mimedor.Metadata.Models;

namespace Mimedor.BralaVo.Packaging.Api
{
    /// <summary>
    /// The template details shown when creating a new application, built from the template
    /// metadata.
    /// </summary>
    public class ApplicationTemplateDetails
    {
        /// <summary>
        /// Stores each argument as given, with no validation; lists are kept by reference, so later
        /// changes to a list the caller passed show up here.
        /// </summary>
        public ApplicationTemplateDetails(
            TemplateType type,
            string identifier,
            string version,
            string displayName,
            string coverImageUrl,
            List<string> additionalImages,
            string longDescription,
            bool? allowRenameApplication,
            bool? includeSourceCode,
            Icon icon,
            ApplicationTemplateDefaults defaults,
            List<ApplicationTemplateDetails_ComponentGroup> componentGroups,
            List<SettingsGroupPersistable> additionalSettings,
            List<ApplicationTemplateDetails_Module> minimumDependencyVersions)
        {
            Type = type;
            Identifier = identifier;
            Version = version;
            DisplayName = displayName;
            CoverImageUrl = coverImageUrl;
            AdditionalImages = additionalImages;
            LongDescription = longDescription;
            AllowRenameApplication = allowRenameApplication;
            IncludeSourceCode = includeSourceCode;
            Icon = icon;
            // ComponentGroups and AdditionalSettings are never null after construction;
            // MinimumDependencyVersions and AdditionalImages may be.
            ComponentGroups = componentGroups ?? new List<ApplicationTemplateDetails_ComponentGroup>();
            AdditionalSettings = additionalSettings ?? new List<SettingsGroupPersistable>();
            // Through the factory this is never null, since GetMinimumDependencyVersions
            // substitutes an empty list.
            MinimumDependencyVersions = minimumDependencyVersions;
            Defaults = defaults;
        }

        /// <summary>
        /// The Metadata.Icon value is read without a null check, both here for the cover image
        /// fallback and in GetIcon, so the template must define an icon.
        /// </summary>
        public static ApplicationTemplateDetails FromFullApplicationTemplate(IFullApplicationTemplate template) =>
            new ApplicationTemplateDetails(
                type: template.Metadata.TemplateType,
                identifier: template.Metadata.Id,
                version: template.Metadata.Version,
                displayName: template.Metadata.DisplayName,
                coverImageUrl: template.Metadata.CoverImageUrl?.Src ?? template.Metadata.Icon.Source,
                additionalImages: template.Metadata.AdditionalImages
                    .Select(x => x.Src)
                    .ToList(),
                longDescription: template.Metadata.LongDescription ?? template.Metadata.ShortDescription,
                allowRenameApplication: template.Metadata.AllowRenameApplication,
                includeSourceCode: template.Metadata.IncludeSourceCode,
                icon: GetIcon(template),
                defaults: GetDefaults(template),
                componentGroups: GetComponentGroups(template),
                additionalSettings: template.Metadata.AdditionalSettings,
                minimumDependencyVersions: GetMinimumDependencyVersions(template));

        /// <summary>
        /// Each With method rebuilds one part from the template and returns this same instance, so
        /// calls can be chained.
        /// </summary>
        public ApplicationTemplateDetails WithDefaults(IFullApplicationTemplate template)
        {
            // Replaces the whole defaults object, taking the metadata defaults block when present
            // and otherwise the legacy fields.
            Defaults = GetDefaults(template);
            return this;
        }

        public ApplicationTemplateDetails WithComponentGroups(IFullApplicationTemplate template)
        {
            // A template with no component groups gives an empty list here, so ComponentGroups
            // stays non-null after this call.
            ComponentGroups = GetComponentGroups(template);
            return this;
        }

        public ApplicationTemplateDetails WithAdditionalSettings(IFullApplicationTemplate template)
        {
            // Unlike the constructor, this assigns the metadata list with no empty-list fallback,
            // so a template without additional settings leaves AdditionalSettings null.
            AdditionalSettings = template.Metadata.AdditionalSettings;
            return this;
        }

        public ApplicationTemplateDetails WithMinimumDependencyVersions(IFullApplicationTemplate template)
        {
            MinimumDependencyVersions = GetMinimumDependencyVersions(template);
            return this;
        }

        /// <summary>
        /// The cast converts by underlying value, so a metadata icon type becomes the IconType
        /// member with the same number; Source is copied unchanged.
        /// </summary>
        private static Icon GetIcon(IFullApplicationTemplate entry) =>
            new Icon
            {
                Source = entry.Metadata.Icon.Source,
                Type = (IconType)entry.Metadata.Icon.Type,
            };

        /// <summary>
        /// Copies only each entry's Id and Version; a null list in the metadata gives an empty
        /// list, never null.
        /// </summary>
        private static List<ApplicationTemplateDetails_Module> GetMinimumDependencyVersions(IFullApplicationTemplate entry) =>
            entry.Metadata.MinimumDependencyVersions?.Select(x => new ApplicationTemplateDetails_Module(x.Id, x.Version)).ToList() ?? new();

        /// <summary>
        /// A null group list gives an empty list; a group's Components list and each component's
        /// Icon must not be null.
        /// </summary>
        private static List<ApplicationTemplateDetails_ComponentGroup> GetComponentGroups(IFullApplicationTemplate entry) =>
            entry.Metadata.ComponentGroups?.Select(x => new ApplicationTemplateDetails_ComponentGroup(x.Name, x.SelectionMode, x.Components.Select(c =>
            {
                // Each metadata component is copied field for field. A component whose Modules is
                // null gets a null module list, because the null-conditional Select yields null
                // and has no empty-list fallback.
                return new ApplicationTemplateDetails_Component(
                        id: c.Id,
                        name: c.Name,
                        description: c.Description,
                        included: c.Included,
                        required: c.Required,
                        isNew: c.IsNew,
                        icon: new Icon
                        {
                            Source = c.Icon.Source,
                            Type = (IconType)c.Icon.Type
                        },
                        modules: c.Modules?.Select(m =>
                        {
                            // Unset IsIncludedByDefault and IsRequired both become true, so a
                            // module entry that gives neither flag is included by default and
                            // required; the five install flags are grouped into one settings
                            // object as given.
                            return new ApplicationTemplateDetails_ComponentModule(
                                id: m.Id,
                                version: m.Version,
                                installationSettings: new ApplicationTemplateDetails_ComponentModule_InstallationSettings(
                                    enableFactoryExtensions: m.EnableFactoryExtensions,
                                    installDesigners: m.InstallDesigners,
                                    installTemplateOutputs: m.InstallTemplateOutputs,
                                    installDesignerMetadata: m.InstallDesignerMetadata,
                                    installApplicationSettings: m.InstallApplicationSettings),
                                isIncludedByDefault: m.IsIncludedByDefault ?? true,
                                isRequired: m.IsRequired ?? true,
                                isNew: m.IsNew,
                                minimumLicenseRequired: m.MinimumLicenseRequired);
                        }).ToList(),
                        dependencies: c.Dependencies,
                        incompatibilities: c.Incompatibilities,
                        minimumLicenseRequired: c.MinimumLicenseRequired,
                        documentationUrl: c.DocumentationUrl,
                        tags: c.Tags);
            }).ToList()))?.ToList() ?? new List<ApplicationTemplateDetails_ComponentGroup>();

        /// <summary>
        /// Reads the defaults either from the metadata's defaults block or, for templates without
        /// one, from the older top-level name and output location fields; only the legacy path
        /// rewrites the output location.
        /// </summary>
        private static ApplicationTemplateDefaults GetDefaults(IFullApplicationTemplate entry)
        {
            // Turns an old output location, relative to a folder two levels down, into a path
            // starting at "${application.name}".
            string ConvertFromLegacyRelativeOutputLocation(string outputLocation)
            {
                // Null, empty or whitespace-only input means the application's own folder.
                if (string.IsNullOrWhiteSpace(outputLocation))
                {
                    return "${application.name}";
                }

                // Backslashes become "/" so that Windows-style paths such as "..\..\src" match the
                // checks below.
                outputLocation = outputLocation.Replace("\\", "/");

                // After normalization, both "../.." and "..\.." land here; the check is exact, so
                // "../../" with a trailing slash falls to the prefix case and gives
                // "${application.name}/".
                if (outputLocation == "../..")
                {
                    return "${application.name}";
                }

                // Only the first two levels are replaced and the rest is kept, so "../../../out"
                // becomes "${application.name}/../out".
                if (outputLocation.StartsWith("../../"))
                {
                    // Example: "../../src" becomes "${application.name}/src".
                    return "${application.name}" + outputLocation.Substring("../..".Length);
                }

                // Anything else, such as "src" or "../out", is returned unchanged apart from the
                // slash replacement.
                return outputLocation;
            }

            // The defaults block takes priority; the separate legacy fields are read only when it
            // is missing.
            if (entry.Metadata.Defaults is not null)
            {
                // Values are copied as they stand: a null name stays null instead of becoming
                // "NewApplication", and the output location is not run through the legacy
                // conversion.
                return new ApplicationTemplateDefaults(
                    name: entry.Metadata.Defaults.Name,
                    relativeOutputLocation: entry.Metadata.Defaults.RelativeOutputLocation,
                    placeInSameDirectory: entry.Metadata.Defaults.PlaceInSameDirectory,
                    separateMimedorFiles: entry.Metadata.Defaults.SeparateMimedorFiles,
                    setGitIgnoreEntries: entry.Metadata.Defaults.SetGitIgnoreEntries,
                    createFolderForSolution: entry.Metadata.Defaults.CreateFolderForSolution);
            }

            // Legacy templates get fixed values for every flag; only the name and output location
            // come from the metadata.
            return new ApplicationTemplateDefaults(
                name: entry.Metadata.DefaultName ?? "NewApplication",
                relativeOutputLocation: ConvertFromLegacyRelativeOutputLocation(entry.Metadata.RelativeOutputLocation),
                placeInSameDirectory: false,
                separateMimedorFiles: true,
                setGitIgnoreEntries: true,
                createFolderForSolution: true);
        }

        public TemplateType Type { get; set; }
        public string Identifier { get; set; }
        public string Version { get; set; }
        public string DisplayName { get; set; }
        public string CoverImageUrl { get; set; }
        /// <summary>
        /// Null when the constructor is called with null; the factory fills it with the Src of each
        /// additional image.
        /// </summary>
        public List<string> AdditionalImages { get; set; }
        public string LongDescription { get; set; }
        public bool? AllowRenameApplication { get; set; }
        public bool? IncludeSourceCode { get; set; }
        public Icon Icon { get; set; }
        public ApplicationTemplateDefaults Defaults { get; set; }
        public List<ApplicationTemplateDetails_ComponentGroup> ComponentGroups { get; set; }
        public List<SettingsGroupPersistable> AdditionalSettings { get; set; }
        /// <summary>
        /// May be null when built directly with a null argument; the factory and
        /// WithMinimumDependencyVersions always give a list.
        /// </summary>
        public List<ApplicationTemplateDetails_Module> MinimumDependencyVersions { get; set; }
    }
}
