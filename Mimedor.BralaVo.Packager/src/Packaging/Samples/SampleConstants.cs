/*
 * Holds the fixed names used for sample archives: the archive extension, the metadata entry name
 * and the legacy and current resource folders.
 */
using System;

namespace Mimedor.BralaVo.Packager.Packaging.Samples
{
    public class SampleConstants
    {
        public static string FileExtension => "ias";

        public static string MetadataFile => "metadata.xml";

        [Obsolete("Rather use ResourcesFolder. This will be removed in v4.0")]
        public static string ContentFolder => "content";
        
        public static string ResourcesFolder => "resources";

        /// <summary>
        /// Builds the sample archive name, e.g. identifier "Demo" and version "2.0" give
        /// "Demo.2.0.ias".
        /// </summary>
        public static string CreateName(string applicationTemplateIdentifier, string applicationTemplateVersion)
        {
            return $"{applicationTemplateIdentifier}.{applicationTemplateVersion}.{FileExtension}";
        }
    }
}
