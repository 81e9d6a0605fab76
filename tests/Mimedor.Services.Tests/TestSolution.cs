/*
 * Writes a solution with one application, one designer and one package to disk in a fresh folder.
 */
using System;
using System.IO;
using Mimedor.BralaVo.Agent.Persistence;
using Mimedor.BralaVo.Agent.Persistence.Model;
using Mimedor.BralaVo.Agent.Persistence.Model.Common;

namespace Mimedor.Services.Tests;

/// <summary>
/// Writes a solution with one application, one designer and one package through the persistence
/// layer, in a fresh temporary folder.
/// </summary>
internal static class TestSolution
{
    public const string DesignerId = "5e1a0c4e-designer";

    public static (SolutionPersistable Solution, ApplicationPersistable Application) Create(Action<PackageModelPersistable> fill = null)
    {
        // Sets the real file system only if no instance has been set yet.
        FileSystem.Instance ??= new RealFileSystem();
        // A new GUID folder for each call, so that repeated calls never share files.
        var root = Path.Combine(Path.GetTempPath(), "mimedor-services-tests", Guid.NewGuid().ToString("N"));
        var solution = SolutionPersistable.Create("Shop", null, null, null, Path.Combine(root, "Shop.isln"));
        var application = ApplicationPersistable.Create(Path.Combine(root, "Shop.Api", "Shop.Api.application.config"), "Shop.Api", null, "Shop.Api", null, null);
        // The relative location is the same designer config path where the package is saved below.
        application.MetadataLocations.Add(new ApplicationMetadataLocation(DesignerId, "Domain", "Mimedor.Metadata/Domain/Domain.designer.config", 0, null, null));

        var package = PackageModelPersistable.CreateEmpty("package-type", "Domain Package", application.Id, DesignerId, Guid.NewGuid().ToString(), "Shop.Domain");
        package.AbsolutePath = Path.Combine(application.DirectoryPath, "Mimedor.Metadata", "Domain", "Shop.Domain", "Shop.Domain.pkg.config");
        // The callback runs before Save, so whatever it adds is written to the package file.
        fill?.Invoke(package);
        package.Save(false);

        // The designer file path comes from the application, for the same DesignerId.
        var designer = new ApplicationDesignerPersistable { Id = DesignerId, Name = "Domain", AbsolutePath = application.GetDesignerFile(DesignerId) };
        designer.PackageReferences.Add(PackageReferenceModel.Create(package, false));
        // The package, the designer, the application and the solution are written in that order,
        // so each file exists before the file that refers to it is written.
        designer.Save(false);
        application.SaveAllChanges(false);

        solution.AddApplicationReference(application);
        solution.Save();
        return (solution, application);
    }
}
