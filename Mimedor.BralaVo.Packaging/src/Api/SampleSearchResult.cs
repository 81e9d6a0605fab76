/*
 * Immutable summary of a sample. Every property is get-only and set in the constructor. Repository
 * search and details calls return it.
 */
namespace Mimedor.BralaVo.Packaging.Api
{
    public class SampleSearchResult
    {
        public SampleSearchResult(string identifier, string version, string name, string shortDescription, string imageUrl, int priority)
        {
            Identifier = identifier;
            Version = version;
            Name = name;
            ShortDescription = shortDescription;
            ImageUrl = imageUrl;
            Priority = priority;
        }

        public string Identifier { get; }
        public string Version { get; }
        public string Name { get; }
        public string ShortDescription { get; }
        public string ImageUrl { get; }
        public int Priority { get; }
    }
}
