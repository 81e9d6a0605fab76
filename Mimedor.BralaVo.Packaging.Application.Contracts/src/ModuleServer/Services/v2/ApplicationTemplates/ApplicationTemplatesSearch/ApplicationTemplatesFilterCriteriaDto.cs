/*
 * Filter half of a template search query: free text, an optional template kind, the client version
 * and two include switches.
 */
using Mimedor.BralaVo.Packaging.Application.Contracts.ModuleServer.Domain;

namespace Mimedor.BralaVo.Packaging.Application.Contracts.ModuleServer.Services.v2.ApplicationTemplates.ApplicationTemplatesSearch;

public class ApplicationTemplatesFilterCriteriaDto
{
    public ApplicationTemplatesFilterCriteriaDto()
    {
        ClientVersion = null!;
    }

    public string SearchString { get; set; }
    /// <summary>
    /// Type is nullable, so a query can omit the kind. SearchString is not initialized and is null
    /// until set.
    /// </summary>
    public TemplateType? Type { get; set; }
    public string ClientVersion { get; set; }
    /// <summary>
    /// Both switches are false unless set.
    /// </summary>
    public bool IncludePrerelease { get; set; }
    public bool IncludeIncompatible { get; set; }

    public static ApplicationTemplatesFilterCriteriaDto Create(
        string searchString,
        TemplateType? type,
        string clientVersion,
        bool includePrerelease,
        bool includeIncompatible)
    {
        return new ApplicationTemplatesFilterCriteriaDto
        {
            SearchString = searchString,
            Type = type,
            ClientVersion = clientVersion,
            IncludePrerelease = includePrerelease,
            IncludeIncompatible = includeIncompatible
        };
    }
}
