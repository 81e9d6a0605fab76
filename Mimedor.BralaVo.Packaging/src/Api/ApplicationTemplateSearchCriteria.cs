/*
 * Filters for a template search: free text, an optional template type, the client version, and
 * switches for prerelease and incompatible entries.
 */
using Mimedor.BralaVo.Agent.Persistence.Model.ApplicationTemplate;

namespace Mimedor.BralaVo.Packaging.Api
{
    public class ApplicationTemplateSearchCriteria
    {
        /// <summary>
        /// The string parameters are non-nullable but the properties are nullable, so null is
        /// stored unchanged. A null templateType is kept as null.
        /// </summary>
        public ApplicationTemplateSearchCriteria(string searchString, TemplateType? templateType, string clientVersion, bool includePrerelease, bool includeIncompatible)
        {
            SearchString = searchString;
            TemplateType = templateType;
            ClientVersion = clientVersion;
            IncludePrerelease = includePrerelease;
            IncludeIncompatible = includeIncompatible;
        }

        public string? SearchString { get; set; }
        public TemplateType? TemplateType { get; set; }
        public string? ClientVersion { get; set; }
        public bool IncludePrerelease { get; set; }
        public bool IncludeIncompatible { get; set; }
    }
}
