/*
 * Read-only view of a sample: identity, display text, image, priority, supported client versions
 * and absolute path.
 */
namespace Mimedor.BralaVo.Packaging.Api
{
    public interface IFullSample
    {
        string Identifier { get; }
        string Version { get; }
        string Name { get; }
        string ShortDescription { get; }
        string AbsolutePath { get; }
        string ImageUrl { get; }
        int Priority { get; }
        string SupportedClientVersions { get; }
    }
}
