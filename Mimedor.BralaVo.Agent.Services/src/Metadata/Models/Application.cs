/*
 * Holds an application's identifier and name as settable properties and formats them as "[Name -
 * Id]" for display.
 */
namespace Mimedor.Metadata.Models
{
    public class Application : IElementApplication
    {
        public Application(string id, string name)
        {
            Id = id;
            Name = name;
        }

        public string Id { get; set; }
        public string Name { get; set; }

        public override string ToString()
        {
            return $"[{Name} - {Id}]";
        }
    }
}
