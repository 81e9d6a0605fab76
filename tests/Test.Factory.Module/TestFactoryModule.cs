using System.Collections.Generic;
using System.IO;
using Mimedor.Configuration;
using Mimedor.Engine;
using Mimedor.Plugins;
using Mimedor.Registrations;
using Mimedor.Templates;

namespace Test.Factory;

/// <summary>
/// Registers a template that writes greeting.txt under the application's output root.
/// </summary>
public class GreetingRegistration : IApplicationTemplateRegistration
{
    public string TemplateId => GreetingTemplate.TemplateId;

    public void DoRegistration(IApplicationTemplateInstanceRegistry registry, IApplication application)
    {
        registry.RegisterApplicationTemplate(TemplateId, () => new GreetingTemplate(application.Name));
    }
}

public class GreetingTemplate(string applicationName) : ITemplate, IConfigurableTemplate, ITemplateFileConfig
{
    public const string TemplateId = "Test.Factory.Greeting";
    private IFileMetadata _fileMetadata;

    public string Id => TemplateId;
    public IFileMetadata GetMetadata() => _fileMetadata;
    public bool CanRunTemplate() => true;
    public string RunTemplate() => $"Hello from {applicationName}";

    public ITemplateFileConfig GetTemplateFileConfig() => this;
    public ITemplateBindingContext BindingContext => null;
    public void ConfigureFileMetadata(IFileMetadata fileMetadata) => _fileMetadata = fileMetadata;

    public string FileName => "greeting";
    public string LocationInProject => "";
    public OverwriteBehaviour OverwriteBehaviour => OverwriteBehaviour.Always;
    public string CodeGenType => "Basic";
    public string FileExtension => "txt";
    public IDictionary<string, string> CustomMetadata { get; } = new Dictionary<string, string> { ["CorrelationId"] = TemplateId };
}

/// <summary>
/// Returns its arguments joined by commas.
/// </summary>
public class EchoTask : IModuleTask
{
    public string TaskTypeId => "Test.Factory.Echo";
    public string TaskTypeName => "Echo";
    public string Execute(params string[] args) => string.Join(",", args);
}

/// <summary>
/// Registers the file named by its first argument with its second as content, for the engine to
/// stage, confirm and write; returns the file's path.
/// </summary>
public class WriteFileTask(IOutputRegistry registry) : IModuleTask
{
    public string TaskTypeId => "Test.Factory.WriteFile";
    public string TaskTypeName => "Write file";

    public string Execute(params string[] args)
    {
        registry.Register(args[0], args[1]);
        return args[0];
    }
}

/// <summary>
/// Up writes migrated.txt beside the application file and Down removes it; OnInstall writes
/// installed.txt and OnUninstall uninstalled.txt.
/// </summary>
public class Migration110(IApplicationConfig application) : IModuleMigration, IModuleOnInstallMigration, IModuleOnUninstallMigration
{
    private string MarkerPath => Path.Combine(application.DirectoryPath, "migrated.txt");

    public string ModuleId => "Test.Factory";
    public string ModuleVersion => "1.1.0";
    public void Up() => File.WriteAllText(MarkerPath, ModuleVersion);
    public void Down() => File.Delete(MarkerPath);
    public void OnInstall() => File.WriteAllText(Path.Combine(application.DirectoryPath, "installed.txt"), ModuleId);
    public void OnUninstall() => File.WriteAllText(Path.Combine(application.DirectoryPath, "uninstalled.txt"), ModuleId);
}
