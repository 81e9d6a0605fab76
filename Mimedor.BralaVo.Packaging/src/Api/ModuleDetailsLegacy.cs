/*
 * Legacy module details: summary fields plus a list of per-version records, each with its own
 * dependencies and supported client versions.
 */
using System;
using System.Collections.Generic;
using Mimedor.BralaVo.Common.NuGet.Versioning;

namespace Mimedor.BralaVo.Packaging.Api
{
    public class ModuleDetailsLegacy
    {
        public string Id { get; set; }
        public string Summary { get; set; }
        public string Authors { get; set; }
        public string IconUrl { get; set; }
        public string Version { get; set; }
        public string SupportedClientVersions { get; set; }
        public IList<ModuleDetailsVersion> Versions { get; set; }
    }

    public class ModuleDetailsVersion
    {
        public string Version { get; set; }
        public string Description { get; set; }
        public string Authors { get; set; }
        public string ProjectUrl { get; set; }
        public DateTime PublishedDate { get; set; }
        public string Tags { get; set; }
        public string SupportedClientVersions { get; set; }
        public string ReleaseNotes { get; set; }
        public IList<ModuleDependency> Dependencies { get; set; }

        /// <summary>
        /// A range that parses is pretty-printed. Unlike ModuleDependency.GetVersionDisplay, a
        /// value that does not parse comes back unchanged with no "&gt;= " prefix, and a null value
        /// stays null when TryParse fails.
        /// </summary>
        public string GetSupportedClientVersionsDisplay()
        {
            if (VersionRange.TryParse(SupportedClientVersions, out var range))
            {
                return range.PrettyPrint();
            }

            return SupportedClientVersions;
        }
    }
}
