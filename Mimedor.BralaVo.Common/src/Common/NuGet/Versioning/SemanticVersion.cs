/*
 * Wraps NuGet's SemanticVersion in a subclass so that Parse and TryParse return this type. Each
 * one parses with the NuGet base type and copies the result through the base copy constructor.
 */
namespace Mimedor.BralaVo.Common.NuGet.Versioning
{
    /// <summary>
    /// The served NuGet.Versioning type under this namespace, so that parsing gives this type.
    /// </summary>
    public class SemanticVersion : global::NuGet.Versioning.SemanticVersion
    {
        public SemanticVersion(global::NuGet.Versioning.SemanticVersion version) : base(version)
        {
        }

        public new static SemanticVersion Parse(string value)
        {
            return new SemanticVersion(global::NuGet.Versioning.SemanticVersion.Parse(value));
        }

        public static bool TryParse(string value, out SemanticVersion version)
        {
            // Invalid input gives null and false instead of throwing, unlike Parse.
            version = global::NuGet.Versioning.SemanticVersion.TryParse(value, out var parsed) ? new SemanticVersion(parsed) : null;
            return version != null;
        }
    }
}
