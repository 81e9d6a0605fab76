/*
 * Round-trip, migration and merge tests for designer settings and installed-module lists, run
 * against real temporary files. Each test writes objects or raw XML into its own temporary folder,
 * loads them back through the persistence layer, and checks the result by comparing serialized XML
 * or single properties. The merge test builds a full solution, application, installed-module list
 * and module folder on disk, so that reading a designer's Settings has to resolve module
 * references and apply extensions. FileSystem.Instance is set in the constructor, before any
 * persistence call.
 */
using System;
using System.IO;
using System.Linq;
using Mimedor.BralaVo.Agent.Persistence;
using Mimedor.BralaVo.Agent.Persistence.Model;
using Mimedor.BralaVo.Agent.Persistence.Model.Common;
using Mimedor.BralaVo.Agent.Persistence.Model.Module;
using Mimedor.BralaVo.Agent.Persistence.Serialization;
using Xunit;

namespace Mimedor.Persistence.Tests;

using IconType = Mimedor.BralaVo.Common.Types.IconType;
using SortChildrenOptions = Mimedor.BralaVo.Agent.Persistence.Model.Common.SortChildrenOptions;

/// <summary>
/// xUnit builds a new instance for each test and disposes it afterwards, so each test gets its own
/// folder and that folder is deleted when the test ends.
/// </summary>
public class DesignerSettingsTests : IDisposable
{
    /// <summary>
    /// The folder is created when the field is initialized, before the constructor body runs, so
    /// every path from P already has an existing root.
    /// </summary>
    private readonly string _dir = Directory.CreateTempSubdirectory("designer-settings-tests").FullName;

    /// <summary>
    /// Persistence calls read the shared FileSystem.Instance, so it is set to a RealFileSystem
    /// before the test body runs.
    /// </summary>
    public DesignerSettingsTests() => FileSystem.Instance = new RealFileSystem();

    /// <summary>
    /// Recursive delete, because tests leave nested folders such as
    /// .mimedor/modules/Mod.1.0.0/designer behind.
    /// </summary>
    public void Dispose() => Directory.Delete(_dir, true);

    private string P(params string[] parts) => Path.Combine([_dir, .. parts]);

    /// <summary>
    /// Serializing without namespaces gives one text form for any settings object, so two object
    /// graphs can be compared with a single string equality.
    /// </summary>
    private static string Xml<T>(T obj) where T : class => XmlSerializationHelper.Serialize(obj, SerializationOptions.WithoutNamespaces);

    private static void Save<T>(string path, T obj) where T : class
    {
        // The parent folder is created first because paths such as
        // App/Domain/Domain.designer.config point into folders that do not exist yet.
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        XmlSerializationHelper.SaveToFile(path, obj, SerializationOptions.WithoutNamespaces);
    }

    /// <summary>
    /// Builds one Class element setting that covers an icon, a type order, nested child settings, a
    /// typed and a plain context menu option, and mapping settings, so both the round-trip test and
    /// the merge test exercise these parts.
    /// </summary>
    private static ElementSettingPersistable Class() => new()
    {
        SpecializationType = "Class", SpecializationTypeId = "class", AllowAbstract = true,
        Icon = new IconModelPersistable { Type = IconType.FontAwesome, Source = "cube" },
        TypeOrder = [new() { Order = 1, Type = "Attribute", TypeId = "attr" }],
        ChildElementSettings = [new() { SpecializationType = "Attribute", SpecializationTypeId = "attr", SortChildren = SortChildrenOptions.SortByName }],
        ContextMenuOptions = [new ElementCreationOption { Text = "New Attribute", SpecializationTypeId = "attr" }, new() { Text = "Rename" }],
        MappingSettings = [new() { Name = "Map", MappedTypes = [new() { Criteria = { SpecializationTypeId = "class", HasChildren = false } }] }],
        MappingOptions = [new() { Text = "Map", MappingTypeId = "map" }],
    };

    [Fact]
    public void Designer_settings_load_as_saved()
    {
        // Uses option subtypes (RunScriptOption, AssociationCreationOption) and nested mapping
        // settings, so the XML round trip has to keep which subtype each option was.
        var settings = new DesignerSettingsPersistable
        {
            Id = "domain-settings", Name = "Domain",
            DesignerReferences = [DesignerSettingsReference.Create("base", "Base", "Mod.Base")],
            PackageSettings = [new() { SpecializationTypeId = "pkg", ContextMenuOptions = [new RunScriptOption { Text = "Run", Script = "run()", Dependencies = [new() { Id = "lib" }] }] }],
            ElementSettings = [Class()],
            AssociationSettings = [new() { SpecializationTypeId = "assoc", SourceEnd = new() { SpecializationTypeId = "source" }, TargetEnd = new() { SpecializationTypeId = "target", AllowSetValue = false } }],
            DiagramSettings = new() { ContextMenuOptions = [new AssociationCreationOption { SpecializationTypeId = "assoc", SourceEndDefaults = new() }] },
            MappingSettings = [new() { Title = "Advanced", SourcePackages = [new() { Id = "mappables" }], SourceSettings = [new() { Id = "ms", ChildSettings = [new() { Id = "child" }] }] }],
            Scripts = [new() { Id = "lib", Name = "Lib", Script = "function lib() {}" }],
        };
        var path = P("Domain.designer.settings");
        Save(path, settings);

        // The second argument has the same "module version" form that the merge test later reads
        // back as a macro's Source.
        var loaded = DesignerSettingsPersistable.Load(path, "Mod 1.0.0");

        // Equal XML shows that every saved value came back, but it cannot tell a subtype from its
        // base, which the next assertions check.
        Assert.Equal(Xml(settings), Xml(loaded));
        Assert.IsType<RunScriptOption>(loaded.PackageSettings[0].ContextMenuOptions.Single());
        // The first option was saved as an ElementCreationOption and the second as a plain option,
        // so their Type values differ in that order.
        Assert.Equal([ContextMenuOptionType.ElementCreation, ContextMenuOptionType.Default], loaded.ElementSettings[0].ContextMenuOptions.Select(x => x.Type));
        // The lookup also searches nested child settings and returns the instance held in the
        // tree, not a copy.
        Assert.Same(loaded.ElementSettings[0].ChildElementSettings[0], loaded.GetElementSettings("attr"));
    }

    [Fact]
    public void Unversioned_designer_settings_are_migrated_on_load()
    {
        // Raw XML with no version attribute, whose mapping setting carries only a defaultModeler.
        File.WriteAllText(P("Old.designer.settings"), """
            <settings><id>old</id><elementSettings><elementSetting specializationTypeId="class">
            <mappingSettings><defaultModeler>domain</defaultModeler></mappingSettings>
            </elementSetting></elementSettings></settings>
            """);

        var loaded = DesignerSettingsPersistable.Load(P("Old.designer.settings"));

        var mapping = loaded.ElementSettings.Single().MappingSettings.Single();
        // Migration stamps the current version and fills in the mapping name and shortcut that the
        // old file lacked, while keeping its defaultModeler.
        Assert.Equal("3.1.1", loaded.Version);
        Assert.Equal(("Mapping", "ctrl + shift + m", "domain"), (mapping.Name, mapping.Shortcut, mapping.DefaultModeler));
    }

    /// <summary>
    /// A designer referencing a base settings file and an extension to it, both from an installed
    /// module, sees the base settings with the extension merged in.
    /// </summary>
    [Fact]
    public void Designer_settings_merge_extensions_from_installed_modules()
    {
        // Builds the on-disk layout that designer lookup walks: a solution, then an application
        // whose designer config references two settings files, base and ext, from module Mod.
        var solution = SolutionPersistable.Create("Shop", "A shop", "cart", IconType.Url, P("Shop.isln"));
        var application = ApplicationPersistable.Create(P("App", "App.application.config"), "App", "", "App", "cube", IconType.FontAwesome);
        Save(P("App", "Domain", "Domain.designer.config"), new ApplicationDesignerPersistable
        {
            Id = "domain", Name = "Domain",
            DesignerReferences = [DesignerSettingsReference.Create("base", "Base", "Mod"), DesignerSettingsReference.Create("ext", "Ext", "Mod")]
        });
        // The relative location matches the path used for Save just above, so the application can
        // find the designer config.
        application.MetadataLocations.Add(new ApplicationMetadataLocation("domain", "Domain", "Domain/Domain.designer.config", 0, null, null));
        // The application is saved before the solution references it, and the solution is saved
        // last.
        application.SaveAllChanges(false);
        solution.AddApplicationReference(application);
        solution.Save();
        // Marks Mod 1.0.0 as installed for the application, and the module's files are placed in a
        // folder named from that id and version.
        new InstalledModules(P("App", "modules.config")) { Modules = [new InstalledModule { ModuleId = "Mod", Version = "1.0.0" }] }.Save();
        var module = P(".mimedor", "modules", "Mod.1.0.0");
        // The module spec's index entries map each settings id to its file inside the module
        // folder, for example base maps to designer/base.designer.settings.
        Save(Path.Combine(module, "Mod.imodspec"), new ModuleConfigurationPersistable
        {
            Id = "Mod", Version = "1.0.0",
            IndexEntries = new[] { "base", "ext" }.Select(id => new ModuleIndexEntry { Type = ModuleIndexEntryType.DesignerSettings, Id = id, Name = id, Location = $"designer/{id}.designer.settings" }).ToList()
        });
        // The base file defines a package with options A and B, and a mappable package whose one
        // element has the id ms.
        Save(Path.Combine(module, "designer", "base.designer.settings"), new DesignerSettingsPersistable
        {
            Id = "base", ElementSettings = [Class()],
            PackageSettings = [new() { SpecializationTypeId = "pkg", ContextMenuOptions = [new() { Text = "A" }, new() { Text = "B" }] }],
            MappableElementPackages = [new() { Id = "mappables", MappableElements = [new() { Id = "ms" }] }],
            MappingSettings = [new() { Title = "Advanced", SourcePackages = [new() { Id = "mappables" }] }],
        });
        // The extension file only adjusts settings from base: it targets pkg, class, the child
        // attr and the mappables package by their ids.
        Save(Path.Combine(module, "designer", "ext.designer.settings"), new DesignerSettingsPersistable
        {
            Id = "ext",
            PackageExtensions = [new() { SpecializationTypeId = "pkg", ContextMenuOptions = [new() { Text = "First", Order = "0" }] }],
            ElementExtensions = [new()
            {
                // A type order of 0 puts Operation ahead of Attribute, which has order 1 in base,
                // so the merged order is op, attr.
                SpecializationTypeId = "class", TypeOrder = [new() { Order = 0, Type = "Operation", TypeId = "op" }],
                ChildElementExtensions = [new() { SpecializationTypeId = "attr", ValidateFunctions = ["return true;"] }],
                Macros = [new() { Trigger = "on-created", Script = "x();" }],
            }],
            MappableElementPackageExtensions = [new() { ExtendPackageId = "mappables", MappableElementExtensions = [new() { TargetSettings = [new() { TypeId = "ms" }], ValidateFunctions = ["check();"] }] }],
        });

        // Reading Settings through the solution, the application and the designer is what loads
        // both referenced files and merges ext into base.
        var settings = solution.GetApplication(application.Id).GetDesigner("domain").Settings;

        var classSettings = settings.GetElementSettings("class");
        // The option "First" with Order "0" is placed before base's unordered A and B, which keep
        // their own order.
        Assert.Equal(["First", "A", "B"], settings.PackageSettings.Single().ContextMenuOptions.Select(x => x.Text));
        Assert.Equal(["op", "attr"], classSettings.TypeOrder.Select(x => x.TypeId));
        Assert.Equal(["return true;"], settings.GetElementSettings("attr").ValidateFunctions);
        // A macro added by an extension is stamped with the module id and version it came from.
        Assert.Equal("Mod 1.0.0", classSettings.Macros.Single().Source);
        // Base's mapping setting has no SourceSettings of its own; its one entry comes from the
        // mappables package (element ms), with ext's validate function added.
        Assert.Equal(["check();"], settings.MappingSettings.Single().SourceSettings.Single().ValidateFunctions);
    }

    [Fact]
    public void Extension_accepting_an_already_accepted_child_type_throws()
    {
        var classSettings = Class();

        // Class already lists attr in its type order, so listing it again is rejected. xUnit's
        // Assert.Throws requires the exact Exception type, so a derived exception would fail this
        // test.
        Assert.Throws<Exception>(() => classSettings.AdjustFromExtension(new() { TypeOrder = [new() { Type = "Attribute", TypeId = "attr" }] }));
    }

    [Fact]
    public void Legacy_metadata_only_modules_get_include_assets()
    {
        // Module A uses the legacy metadataOnly flag, B gives no asset setting, and C gives an
        // explicit includeAssets list.
        File.WriteAllText(P("modules.config"), """
            <modules><module moduleId="A" version="1" metadataOnly="true" /><module moduleId="B" version="1" />
            <module moduleId="C" version="1" includeAssets="Designers;template-outputs" /></modules>
            """);
        // Loading and saving once rewrites the file in the current format, and the second load
        // reads that rewritten file.
        InstalledModules.Load(P("modules.config")).Save();

        var modules = InstalledModules.Load(P("modules.config")).Modules;

        Assert.DoesNotContain("metadataOnly", File.ReadAllText(P("modules.config")));
        // metadataOnly becomes "none", a missing value stays null, and an explicit list is kept as
        // written.
        Assert.Equal(["none", null, "Designers;template-outputs"], modules.Select(x => x.IncludeAssets));
        // InstallDesigners is derived from IncludeAssets: "none" gives false, null gives true, and
        // C's list names Designers.
        Assert.Equal([false, true, true], modules.Select(x => x.InstallDesigners));
        // C's list does not name factory extensions, so for C only the designers flag is on, while
        // a null list turns everything on.
        Assert.Equal([false, true, false], modules.Select(x => x.EnableFactoryExtensions));
        // When built from flags, every flag set gives "all", and a subset gives the matching
        // lowercase names joined by semicolons.
        Assert.Equal("all", new InstalledModule("D", "1", true, true, true, true, true, null).IncludeAssets);
        Assert.Equal("designers;template-outputs", new ModuleDependency("E", "1", false, true, true, false, false).IncludeAssets);
    }
}
