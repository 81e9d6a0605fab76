/*
 * One module search hit. It has no constructor and every property is nullable, so callers fill it
 * with an object initializer.
 */
namespace Mimedor.BralaVo.Packaging.Api
{
    public class ModuleSearchResult
    {
        public string? Id { get; set; }
        public string? Summary { get; set; }
        public string? Authors { get; set; }
        public string? IconUrl { get; set; }
        public string? Version { get; set; }
        public string? SupportedClientVersions { get; set; }
        public string? MinimumLicenseRequired { get; set; }
    }
}
