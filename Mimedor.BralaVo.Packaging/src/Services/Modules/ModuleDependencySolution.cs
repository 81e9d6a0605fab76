/*
 * Pairs the ordered list of modules to install with the dependency graph they were resolved from,
 * and formats that list as a readable report.
 */
using System.Collections.Generic;
using System.Text;

namespace Mimedor.BralaVo.Packaging.Services.Modules;

internal class ModuleDependencySolution
{
    public ModuleDependencySolution(
        IReadOnlyList<ModuleToInstall> toInstall,
        ModuleDependencyGraph graph)
    {
        ToInstall = toInstall;
        Graph = graph;
    }

    public IReadOnlyList<ModuleToInstall> ToInstall { get; }
    public ModuleDependencyGraph Graph { get; }

    /// <summary>
    /// Writes a header line, then one entry per module in ToInstall order. Each entry is "- id
    /// version" followed by four indented lines showing the settings flags as True or False. An
    /// empty list yields only the header.
    /// </summary>
    public string GenerateReport()
    {
        var builder = new StringBuilder();

        builder.AppendLine("The following modules will be installed in the following order:");
        foreach (var module in ToInstall)
        {
            builder.Append("- ");
            builder.Append(module.Id);
            builder.Append(' ');
            builder.AppendLine(module.Version.ToString());
            builder.Append("    Enable extensions: ");
            builder.AppendLine(module.Settings.EnableFactoryExtensions.ToString());
            builder.Append("    Install designers: ");
            builder.AppendLine(module.Settings.InstallDesigners.ToString());
            builder.Append("    Install template outputs: ");
            builder.AppendLine(module.Settings.InstallTemplateOutputs.ToString());
            builder.Append("    Install metadata: ");
            builder.AppendLine(module.Settings.InstallDesignerMetadata.ToString());
        }

        return builder.ToString();
    }
}
