/*
 * One entry in a template search page, with identity, kind, display text, image links, a priority
 * and the template's defaults. PagedResultDto wraps a list of these.
 */
using Mimedor.BralaVo.Packaging.Application.Contracts.ModuleServer.Domain;

namespace Mimedor.BralaVo.Packaging.Application.Contracts.ModuleServer.Services.v2.ApplicationTemplates.ApplicationTemplatesSearch;

public class ApplicationTemplateSearchResultDto
{
    public ApplicationTemplateSearchResultDto()
    {
        // Only Identifier, Version and DisplayName get null!. The URL strings, ShortDescription
        // and Defaults are also left null by this constructor.
        Identifier = null!;
        Version = null!;
        DisplayName = null!;
    }

    public string Identifier { get; set; }
    public string Version { get; set; }
    public TemplateType Type { get; set; }
    public string DisplayName { get; set; }
    public string CoverImageUrl { get; set; }
    public string ShortDescription { get; set; }
    public string IconUrl { get; set; }
    /// <summary>
    /// Priority defaults to 0 when unset.
    /// </summary>
    public int Priority { get; set; }
    public ApplicationTemplateDefaultsDto Defaults { get; set; }

    /// <summary>
    /// Create takes type before version, while the properties declare version first. The object
    /// initializer matches by name, so the order only matters to callers.
    /// </summary>
    public static ApplicationTemplateSearchResultDto Create(
        string identifier,
        TemplateType type,
        string version,
        string displayName,
        string coverImageUrl,
        string shortDescription,
        string iconUrl,
        int priority,
        ApplicationTemplateDefaultsDto defaults)
    {
        return new ApplicationTemplateSearchResultDto
        {
            Identifier = identifier,
            Type = type,
            Version = version,
            DisplayName = displayName,
            CoverImageUrl = coverImageUrl,
            ShortDescription = shortDescription,
            IconUrl = iconUrl,
            Priority = priority,
            Defaults = defaults
        };
    }
}
