/*
 * Names a required module and the version spec it must satisfy.
 */
using Mimedor.BralaVo.Common.NuGet.Versioning;

namespace Mimedor.BralaVo.Packaging.Api
{
    public class ModuleDependency
    {
        public ModuleDependency(string moduleIdentifier, string versionSpec)
        {
            ModuleIdentifier = moduleIdentifier;
            VersionSpec = versionSpec;
        }

        public string ModuleIdentifier { get; set; }
        public string VersionSpec { get; set; }

        /// <summary>
        /// A spec that VersionRange parses is pretty-printed. Any other spec gets "&gt;= " in
        /// front, so "abc" becomes "&gt;= abc".
        /// </summary>
        public string GetVersionDisplay()
        {
            if (VersionRange.TryParse(VersionSpec, out var range))
            {
                return range.PrettyPrint();
            }

            return ">= " + VersionSpec;
        }
    }
}
