/*
 * Exposes one string key and its string value, used as custom metadata.
 */
namespace Mimedor.SoftwareFactory.Configuration
{
    public interface IConfigValue
    {
        string Key { get; }
        string Value { get; }
    }
}
