/*
 * Bundles template metadata with its full description and absolute path, all of them settable.
 */
using Mimedor.BralaVo.Agent.Persistence.Model.ApplicationTemplate;

namespace Mimedor.BralaVo.Packaging.Api
{
    public interface IFullApplicationTemplate
    {
        ApplicationTemplatePersistable Metadata { get; set; }
        string FullDescription { get; set; }
        string AbsolutePath { get; set; }
    }
}
