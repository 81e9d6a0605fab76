/*
 * Wraps the NuGet.Versioning version type so that Parse and TryParse return this subclass. Each
 * one parses with the library type first, then builds this type through the constructor that takes
 * the library type.
 */
namespace Mimedor.BralaVo.Common.NuGet.Versioning
{
    /// <summary>
    /// The served NuGet.Versioning type under this namespace, so that parsing gives this type.
    /// </summary>
    public class NuGetVersion : global::NuGet.Versioning.NuGetVersion
    {
        public NuGetVersion(string version) : base(version)
        {
        }

        public NuGetVersion(global::NuGet.Versioning.NuGetVersion version) : base(version)
        {
        }

        public new static NuGetVersion Parse(string value)
        {
            // This throws as the library's Parse does when the text is not a version.
            return new NuGetVersion(global::NuGet.Versioning.NuGetVersion.Parse(value));
        }

        public static bool TryParse(string value, out NuGetVersion version)
        {
            // Text that does not parse gives false and a null version instead of an exception.
            version = global::NuGet.Versioning.NuGetVersion.TryParse(value, out var parsed) ? new NuGetVersion(parsed) : null;
            return version != null;
        }
    }
}
