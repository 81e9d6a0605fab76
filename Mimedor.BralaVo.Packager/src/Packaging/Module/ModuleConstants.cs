/*
 * Names the module package and spec file extensions and the legacy and current resource folder
 * names that are used when building module archives.
 */
using System;

namespace Mimedor.BralaVo.Packager.Packaging.Module;

public static class ModuleConstants
{
    public const string MODULE_PACKAGE_FILE_EXTENSION = "imod";
    public const string MODULE_SPEC_FILE_EXTENSION = "imodspec";
    [Obsolete("Rather use ResourcesFolder. This will be removed in v4.0")]
    public static string ContentFolder => "content";
    public static string ResourcesFolder => "resources";
}
