/*
 * Holds the fixed names used for application template archives: the archive extension, the
 * metadata entry name and the two resource folder names.
 */
using System;

namespace Mimedor.BralaVo.Packager.Packaging.ApplicationTemplate;

public class ApplicationTemplateConstants
{
    public static string FileExtension => "iat";

    public static string MetadataFile => "metadata.xml";

    [Obsolete("Rather use ResourcesFolder. This will be removed in v4.0")]
    public static string ContentFolder => "content";
    
    public static string ResourcesFolder => "resources";

    /// <summary>
    /// Builds the archive file name from identifier and version, e.g. "Shop" and "1.2.0" give
    /// "Shop.1.2.0.iat".
    /// </summary>
    public static string CreateName(string applicationTemplateIdentifier, string applicationTemplateVersion)
    {
        return $"{applicationTemplateIdentifier}.{applicationTemplateVersion}.{FileExtension}";
    }
}
