/*
 * Filter half of a module search: free text, the client version and two include switches. It
 * mirrors the template filter but has no kind.
 */
namespace Mimedor.BralaVo.Packaging.Application.Contracts.ModuleServer.Services.v2.Modules.ModulesSearch;

public class ModulesFilterCriteriaDto
{
    public ModulesFilterCriteriaDto()
    {
        ClientVersion = null!;
    }

    /// <summary>
    /// SearchString is not initialized and stays null until set; both switches default to false.
    /// </summary>
    public string SearchString { get; set; }
    public string ClientVersion { get; set; }
    public bool IncludePrerelease { get; set; }
    public bool IncludeIncompatible { get; set; }

    public static ModulesFilterCriteriaDto Create(
        string searchString,
        string clientVersion,
        bool includePrerelease,
        bool includeIncompatible)
    {
        return new ModulesFilterCriteriaDto
        {
            SearchString = searchString,
            ClientVersion = clientVersion,
            IncludePrerelease = includePrerelease,
            IncludeIncompatible = includeIncompatible
        };
    }
}
