/*
 * Immutable set of defaults for an application template: a name, a relative output location and
 * four on/off choices, all fixed in the constructor and exposed through get-only properties.
 */
namespace Mimedor.BralaVo.Packaging.Api
{
    public class ApplicationTemplateDefaults
    {
        public ApplicationTemplateDefaults(
            string name,
            string relativeOutputLocation,
            bool placeInSameDirectory,
            bool separateMimedorFiles,
            bool setGitIgnoreEntries,
            bool createFolderForSolution)
        {
            // No argument is checked, so a null name or location is stored as given.
            Name = name;
            RelativeOutputLocation = relativeOutputLocation;
            PlaceInSameDirectory = placeInSameDirectory;
            SeparateMimedorFiles = separateMimedorFiles;
            SetGitIgnoreEntries = setGitIgnoreEntries;
            CreateFolderForSolution = createFolderForSolution;
        }

        public string Name { get; }
        public string RelativeOutputLocation { get; }
        public bool PlaceInSameDirectory { get; }
        public bool SeparateMimedorFiles { get; }
        public bool SetGitIgnoreEntries { get; }
        public bool CreateFolderForSolution { get; }
    }
}
