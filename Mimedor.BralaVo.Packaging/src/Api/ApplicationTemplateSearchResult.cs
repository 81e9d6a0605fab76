/*
 * One row of a template search result, carrying display fields, an icon, a priority and the
 * template's defaults.
 */
using Mimedor.Metadata.Models;

namespace Mimedor.BralaVo.Packaging.Api
{
    public class ApplicationTemplateSearchResult
    {
        /// <summary>
        /// Priority is get-only, so this constructor is the only place it is set. Icon is declared
        /// nullable on the property even though the parameter is not.
        /// </summary>
        public ApplicationTemplateSearchResult(string identifier, string version, string name, string coverImageUrl, string shortDescription, Icon icon, int priority, ApplicationTemplateDefaults defaults)
        {
            Identifier = identifier;
            Version = version;
            Name = name;
            CoverImageUrl = coverImageUrl;
            ShortDescription = shortDescription;
            Icon = icon;
            Priority = priority;
            Defaults = defaults;
        }

        public string Identifier { get; set; }
        public string Version { get; set; }
        public string Name { get; set; }
        public string CoverImageUrl { get; set; }
        public string ShortDescription { get; set; }
        public Icon? Icon { get; set; }
        public int Priority { get; }
        public ApplicationTemplateDefaults Defaults { get; set; }
    }
}
