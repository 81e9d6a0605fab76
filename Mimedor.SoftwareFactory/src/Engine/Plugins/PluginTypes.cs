using System;
using System.Collections.Generic;

namespace Mimedor.SoftwareFactory.Engine.Plugins;

/// <summary>
/// The plug-in types found in the loaded modules, one list per plug-in interface. A type that
/// implements several interfaces is in each matching list.
/// </summary>
public class PluginTypes
{
    public List<Type> MetadataProviders { get; } = new();
    public List<Type> TemplateRegistrations { get; } = new();
    public List<Type> FactoryExtensions { get; } = new();
    public List<Type> ModuleTasks { get; } = new();
    public List<Type> ModuleMigrations { get; } = new();
    public List<Type> ModuleOnInstallMigrations { get; } = new();
    public List<Type> ModuleOnUninstallMigrations { get; } = new();
}
