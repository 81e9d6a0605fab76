/*
 * Carries a module's id and version as plain settable strings, with no checks on either.
 */
namespace Mimedor.BralaVo.Packaging.Api
{
    public class ApplicationTemplateDetails_Module
    {
        public ApplicationTemplateDetails_Module(string id, string version)
        {
            Id = id;
            Version = version;
        }

        public string Id { get; set; }
        public string Version { get; set; }
    }
}
