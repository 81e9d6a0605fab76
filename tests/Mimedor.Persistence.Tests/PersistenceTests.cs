/*
 * Round-trip tests for solutions, applications, module settings, packages, designer settings and
 * stereotype definitions, plus version migration and the caching file system. Each test writes
 * through the persistence API into a per-test temporary folder, loads the files back, and compares
 * XML from the Xml helper, which drops self-closing empty elements so that an empty list and a
 * missing list compare equal. Some tests also read through the model's lookup methods to check
 * indexes rebuilt on load, and file names derived while saving. FileSystem.Instance must be set
 * before any save or load, which the constructor does.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Mimedor.BralaVo.Agent.Persistence;
using Mimedor.BralaVo.Agent.Persistence.Model;
using Mimedor.BralaVo.Agent.Persistence.Model.Common;
using Mimedor.BralaVo.Agent.Persistence.Serialization;
using Mimedor.Persistence;
using Xunit;
using IconType = Mimedor.BralaVo.Common.Types.IconType;
using IElementPersistable = Mimedor.Persistence.IElementPersistable;
using ModuleSettingControlType = Mimedor.Persistence.ModuleSettingControlType;
using MetadataNamingConvention = Mimedor.BralaVo.Agent.Persistence.Model.MetadataNamingConvention;

namespace Mimedor.BralaVo.Agent.Persistence.Tests;

/// <summary>
/// xUnit creates one instance for each test, so each test gets its own folder, which Dispose
/// deletes recursively.
/// </summary>
public class PersistenceTests : IDisposable
{
    private readonly string _dir = Directory.CreateTempSubdirectory("persistence-tests").FullName;

    /// <summary>
    /// Persistence reads the shared FileSystem.Instance, so it is pointed at the real disk before
    /// the test runs.
    /// </summary>
    public PersistenceTests() => FileSystem.Instance = new RealFileSystem();

    public void Dispose() => Directory.Delete(_dir, true);

    private string P(params string[] parts) => Path.Combine([_dir, .. parts]);

    // XmlSerializer reads an absent list as an empty one, so empty elements are left out of the comparison.
    private static string Xml<T>(T obj) where T : class =>
        Regex.Replace(XmlSerializationHelper.Serialize(obj, SerializationOptions.WithoutNamespaces), @"\n\s*<\w+ />", "");

    /// <summary>
    /// Gives each application a distinct name, a description of "about " plus the name, and a font
    /// icon, so the two applications serialize differently.
    /// </summary>
    private static ApplicationPersistable NewApplication(string path, string name) =>
        ApplicationPersistable.Create(path, name, "about " + name, name, "cube", IconType.FontAwesome);

    [Fact]
    public void Solution_with_two_applications_loads_as_saved()
    {
        var solution = SolutionPersistable.Create("Shop", "A shop", "cart", IconType.Url, P("Shop.isln"));
        var applications = new[] { "Api", "Web" }.Select(name => NewApplication(P(name, $"{name}.application.config"), name)).ToList();
        foreach (var application in applications)
        {
            // Each application file is written before the solution references it.
            application.SaveAllChanges(false);
            solution.AddApplicationReference(application, "src");
        }
        solution.Save();

        var loaded = SolutionPersistable.Load(P("Shop.isln"));

        Assert.Equal(Xml(solution), Xml(loaded));
        // The stored paths are relative to the folder of Shop.isln, and the "src" argument does
        // not appear in them.
        Assert.Equal(["Api/Api.application.config", "Web/Web.application.config"], loaded.ApplicationReferences.Select(x => x.RelativePath));
        // Applications are loaded through the solution's references, and their XML equals that of
        // the originals, in the same order.
        Assert.Equal(applications.Select(Xml), ((ISolutionPersistable)loaded).GetApplications().Cast<ApplicationPersistable>().Select(Xml));
        // Adding an application that is already referenced is rejected, and the exact Exception
        // type is required.
        Assert.Throws<Exception>(() => loaded.AddApplicationReference(applications[0]));
    }

    [Fact]
    public void Application_module_settings_load_as_saved()
    {
        var application = NewApplication(P("App", "App.application.config"), "App");
        ((IApplicationPersistable)application).ModuleSettingGroups.Add("group", "Group", "Mod.A", group =>
        {
            // A select setting defaulting to "b", whose one option has the value "b".
            group.Settings.Add("style", ModuleSettingControlType.Select, "Style", "Mod.A", "b",
                setting => setting.Options.Add("Option B", "b"));
            group.Settings.Add("name", ModuleSettingControlType.TextBox, "Name", "Mod.A", "x");
        });
        application.SaveAllChanges(false);

        var loaded = ApplicationPersistable.Load(application.AbsolutePath);

        Assert.Equal(Xml(application), Xml(loaded));
        var settings = ((IApplicationPersistable)loaded).ModuleSettingGroups.Get("group").Settings;
        Assert.Equal(ModuleSettingControlType.Select, settings.Get("style").ControlType);
        // Settings keep the order in which they were added.
        Assert.Equal(["style", "name"], application.ModuleSettingGroups[0].Settings.Select(x => x.Id));
        // A missing id throws instead of returning null.
        Assert.Throws<KeyNotFoundException>(() => settings.Get("missing"));
    }

    [Fact]
    public void Package_with_elements_association_and_stereotypes_loads_as_saved()
    {
        // An empty package with an absolute path, which saving needs in order to decide where the
        // package and its element and association files go.
        var package = PackageModelPersistable.CreateEmpty("pkg-type", "Package", "app", "designer", "pkg", "Domain");
        package.AbsolutePath = P("Domain", "Domain.pkg.config");
        package.StereotypeDefinitions.Add(new StereotypeDefinitionPersistable { Id = "table", Name = "Table", PackageId = "pkg",
            TargetTypes = [new() { Id = "class-type", Name = "Class" }], TargetReferenceTypes = [] });
        var customer = ElementPersistable.Create("Class", "class-type", "Customer", "pkg");
        var order = ElementPersistable.Create("Class", "class-type", "Order", "pkg");
        package.AddElement(customer);
        package.AddElement(order);
        ((IElementPersistable)customer).Stereotypes.Add("table", "Table", "pkg", "Domain",
            stereotype => stereotype.Properties.Add("table-name", "Name", "Customers"));
        // Adds a child of customer through the interface; it is later typed as a collection of
        // Order.
        var attribute = ((IPackageModelPersistable)package).Classes.Add("attr", "Attribute", "attr-type", "Name", customer.Id);
        ((ElementPersistable)attribute).TypeReference = new TypeReferencePersistable { TypeId = order.Id, IsCollection = true };
        package.Associations.Add(new AssociationPersistable { Id = "assoc", AssociationType = "Association",
            SourceEnd = new AssociationEndPersistable { TypeReference = new TypeReferencePersistable { TypeId = customer.Id, TypeName = "Customer" } },
            TargetEnd = new AssociationEndPersistable { Name = "orders", TypeReference = new TypeReferencePersistable { TypeId = order.Id, IsCollection = true } } });
        package.Save(false, MetadataNamingConvention.UseElementName);

        var loaded = PackageModelPersistable.Load(package.AbsolutePath);

        Assert.Equal(Xml(package), Xml(loaded));
        // Both class lists are sorted by id so that the comparison does not depend on the order in
        // which elements come back from their files.
        Assert.Equal(package.Classes.OrderBy(x => x.Id).Select(Xml), loaded.Classes.OrderBy(x => x.Id).Select(Xml));
        var association = package.Associations.Single();
        // Loading derives the end ids from the association id.
        (association.SourceEnd.Id, association.TargetEnd.Id) = ("cossa", "assoc");
        // With the derived end ids copied onto the saved object, the association must match in
        // every other field.
        Assert.Equal(Xml(association), Xml(loaded.Associations.Single()));
        Assert.Equal(Xml(package.StereotypeDefinitions.Single()), Xml(loaded.StereotypeDefinitions.Single()));
        // The stereotype property value is found again through the element lookup on the loaded
        // package.
        Assert.Equal("Customers", ((IPackageModelPersistable)loaded).GetElementById(customer.Id).Stereotypes.Get("table").Properties.Get("table-name").Value);
        // With UseElementName, the association file name is built from the source type name
        // Customer, the target end name orders and the id assoc, inside a folder named after the
        // association type.
        Assert.True(File.Exists(P("Domain", "Associations", "Association", "Customer_to_orders__assoc.xml")));
    }

    [Fact]
    public void Designer_settings_load_as_saved()
    {
        // Nests a Note setting inside an association's target end, so that lookup has to search
        // association ends as well as element children.
        var settings = new DesignerSettingsPersistable { Id = "settings", Name = "Domain Settings",
            ElementSettings = [new() { SpecializationType = "Class", SpecializationTypeId = "class-type", SaveAsOwnFile = true,
                ChildElementSettings = [new() { SpecializationType = "Attribute", SpecializationTypeId = "attr-type", SortChildren = Model.Common.SortChildrenOptions.SortByName }] }],
            AssociationSettings = [new() { SpecializationType = "Association", SpecializationTypeId = "assoc-type",
                SourceEnd = new() { SpecializationType = "Source", SpecializationTypeId = "src-type" },
                TargetEnd = new() { SpecializationType = "Target", SpecializationTypeId = "tgt-type",
                    ChildElementSettings = [new() { SpecializationType = "Note", SpecializationTypeId = "note-type" }] } }] };
        // Saved with the default serializer options, unlike the comparison helper, so loading has
        // to accept that form.
        XmlSerializationHelper.SaveToFile(P("Domain.designer.settings"), settings);

        var loaded = DesignerSettingsPersistable.Load(P("Domain.designer.settings"));

        Assert.Equal(Xml(settings), Xml(loaded));
        Assert.Equal("Attribute", loaded.GetElementSettings("attr-type").SpecializationType);
        Assert.Equal("Note", loaded.GetElementSettings("note-type").SpecializationType);
        Assert.Equal("Target", loaded.GetAssociationSettings("assoc-type").TargetEnd.SpecializationType);
        // An unknown type id returns null instead of throwing.
        Assert.Null(loaded.GetElementSettings("missing"));
    }

    [Fact]
    public void Unversioned_stereotype_definitions_are_migrated_on_load()
    {
        Directory.CreateDirectory(P("Stereotypes"));
        // Two legacy files that differ only in targetMode: "of-type" for a and "that-reference"
        // for b.
        foreach (var (id, mode) in new[] { ("a", "of-type"), ("b", "that-reference") })
        {
            File.WriteAllText(P("Stereotypes", id + ".xml"), $"""
                <stereotypeDefinition id="{id}"><name>{id}</name><targetMode>{mode}</targetMode>
                <targetElements><element id="t1">Class</element></targetElements></stereotypeDefinition>
                """);
        }

        // Sorting by id puts a first and b second.
        var loaded = StereotypeDefinitionPersistable.LoadFromDirectory(P("Stereotypes"), "*.xml").OrderBy(x => x.Id).ToList();

        // Migration stamps each file with the version it converts to.
        Assert.All(loaded, x => Assert.Equal("3.1.0", x.Version));
        // For the "of-type" file, the target element lands in TargetTypes, taking its name from
        // the element text.
        Assert.Equal("Class", loaded[0].TargetTypes.Single().Name);
        Assert.Empty(loaded[0].TargetReferenceTypes);
        // For the "that-reference" file, the same target lands in TargetReferenceTypes, taking the
        // id from its attribute.
        Assert.Equal("t1", loaded[1].TargetReferenceTypes.Single().Id);
        Assert.Empty(loaded[1].TargetTypes);
    }

    [Theory]
    [InlineData("3.3.0", 0)]
    [InlineData("3.3", 0)]
    [InlineData("3.1.0", 1)]
    [InlineData(null, 1)]
    [InlineData("4.0.0", -1)]
    [InlineData("4.5.19", 1)]
    [InlineData("4.5.22-a", 1)]
    public void Solution_requires_migration_by_version(string version, int expected)
    {
        // Only the sign of RequiresMigration is checked. A null version counts like an old one,
        // and "3.3" compares equal to "3.3.0".
        Assert.Equal(expected, Math.Sign(new SolutionPersistable { Version = version }.RequiresMigration));
    }

    [Fact]
    public void Caching_file_system_gives_back_what_was_written()
    {
        var fileSystem = new CachingFileSystem();
        // Caching is turned on only for paths under the test folder.
        fileSystem.EnableCachingFor(_dir);
        var file = P("a.txt");

        Assert.False(fileSystem.Exists(file));
        fileSystem.WriteAllText(file, "one");
        fileSystem.WriteAllText(file, "two");

        Assert.Equal("two", fileSystem.ReadAllText(file));
        // Writes go through to disk as well, so the plain File API sees the latest content.
        Assert.Equal("two", File.ReadAllText(file));
        fileSystem.Delete(file);
        // After a delete, the cache no longer reports the file, and the file is gone from disk.
        Assert.False(fileSystem.Exists(file));
        Assert.False(File.Exists(file));

        // A file the cache never read is still deleted from disk.
        var unread = P("b.txt");
        File.WriteAllText(unread, "outside");
        // Delete also works for a file that exists only on disk and was never read through the
        // cache.
        fileSystem.Delete(unread);
        Assert.False(File.Exists(unread));
    }
}
