/*
 * Wraps the NuGet.Versioning range type so that Parse and TryParse return this subclass.
 * ClientVersion.IsCompatible calls TryParse here and then tests the client version with the
 * library's Satisfies.
 */
namespace Mimedor.BralaVo.Common.NuGet.Versioning
{
    /// <summary>
    /// The served NuGet.Versioning type under this namespace, so that parsing gives this type.
    /// </summary>
    public class VersionRange : global::NuGet.Versioning.VersionRange
    {
        /// <summary>
        /// With the defaults, the lower bound is inclusive and the upper bound is exclusive.
        /// </summary>
        public VersionRange(global::NuGet.Versioning.NuGetVersion minVersion = null, bool includeMinVersion = true,
            global::NuGet.Versioning.NuGetVersion maxVersion = null, bool includeMaxVersion = false)
            : base(minVersion, includeMinVersion, maxVersion, includeMaxVersion)
        {
        }

        /// <summary>
        /// Passes on both bounds, their inclusivity, the float setting and the original text, so no
        /// part of the parsed range is dropped.
        /// </summary>
        public VersionRange(global::NuGet.Versioning.VersionRange range)
            : base(range.MinVersion, range.IsMinInclusive, range.MaxVersion, range.IsMaxInclusive, range.Float, range.OriginalString)
        {
        }

        public new static VersionRange Parse(string value)
        {
            return new VersionRange(global::NuGet.Versioning.VersionRange.Parse(value));
        }

        public static bool TryParse(string value, out VersionRange range)
        {
            // A range string that does not parse gives false and a null range, with no exception.
            range = global::NuGet.Versioning.VersionRange.TryParse(value, out var parsed) ? new VersionRange(parsed) : null;
            return range != null;
        }
    }
}
