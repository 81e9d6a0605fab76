/*
 * Copies the id, name, solution folder and relative path of a persisted application reference into
 * read-only properties behind IApplicationReference. Later changes to the source object do not
 * show through.
 */
using Mimedor.Configuration;
using Mimedor.BralaVo.Agent.Persistence.Model;

namespace Mimedor.SoftwareFactory.Configuration
{
    /// <summary>
    /// An Application Reference.
    /// </summary>
    public class ApplicationReferenceReference : IApplicationReference
    {
        public ApplicationReferenceReference(ApplicationReference applicationReference)
        {
            Id = applicationReference.Id;
            Name = applicationReference.Name;
            SolutionFolder = applicationReference.SolutionFolder;
            RelativePath = applicationReference.RelativePath;
        }

        public string Id { get; }
        public string Name { get; }
        public string SolutionFolder { get; }
        public string RelativePath { get; }
    }
}
