/*
 * Default settings attached to each template search result: a name, a relative output location and
 * four switches. Build it directly or through Create, passing the arguments in the declared order.
 */
namespace Mimedor.BralaVo.Packaging.Application.Contracts.ModuleServer.Services.v2.ApplicationTemplates.ApplicationTemplatesSearch;

public class ApplicationTemplateDefaultsDto
{
    public ApplicationTemplateDefaultsDto()
    {
        // Only the two strings get null!; they remain null until assigned.
        Name = null!;
        RelativeOutputLocation = null!;
    }

    public string Name { get; set; }
    public string RelativeOutputLocation { get; set; }
    /// <summary>
    /// The four bools default to false when not set.
    /// </summary>
    public bool PlaceInSameDirectory { get; set; }
    public bool SeparateMimedorFiles { get; set; }
    public bool SetGitIgnoreEntries { get; set; }
    public bool CreateFolderForSolution { get; set; }

    public static ApplicationTemplateDefaultsDto Create(
        string name,
        string relativeOutputLocation,
        bool placeInSameDirectory,
        bool separateMimedorFiles,
        bool setGitIgnoreEntries,
        bool createFolderForSolution)
    {
        return new ApplicationTemplateDefaultsDto
        {
            Name = name,
            RelativeOutputLocation = relativeOutputLocation,
            PlaceInSameDirectory = placeInSameDirectory,
            SeparateMimedorFiles = separateMimedorFiles,
            SetGitIgnoreEntries = setGitIgnoreEntries,
            CreateFolderForSolution = createFolderForSolution
        };
    }
}
