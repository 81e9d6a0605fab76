/*
 * Holds one setting's id, title and value, all of which stay writable after construction.
 */
using Mimedor.Configuration;

namespace Mimedor.SoftwareFactory.Configuration;

internal class Setting : ISetting
{
    public Setting(string id, string title, string value)
    {
        Id = id;
        Title = title;
        Value = value;
    }

    public string Id { get; set; }
    public string Title { get; set; }
    public string Value { get; set; }
}
