/*
 * Reads a package file into memory, opens it as a zip archive, and reads its module spec. It looks
 * for the first entry whose name ends in "imodspec", deserializes that entry as
 * ModuleConfigurationPersistable XML and maps it to ExtractedPackageDetailsDTO. It then attaches
 * the whole package's bytes to the result. If no entry matches, it throws.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Serialization;
using Mimedor.BralaVo.Agent.Contracts.LocalPackageManagerService;
using Mimedor.BralaVo.Agent.Mapping;
using Mimedor.BralaVo.Agent.Persistence;
using Mimedor.BralaVo.Agent.Persistence.Model.Module;
using Mimedor.SoftwareFactory.SharedMessaging;
using Path = Mimedor.BralaVo.CrossPlatform.IO.Path;

namespace Mimedor.BralaVo.Agent.Implementation.LocalPackageManagerServiceHandlers;

public class ExtractPackageSCH
{
    public ExtractPackageSCH()
    {
    }

    public async Task<ExtractedPackageDetailsDTO> Handle(string packagePath, CancellationToken cancellationToken = default)
    {
        using var archive = new ZipArchive(new MemoryStream(FileSystem.ReadAllBytes(packagePath)));
        foreach (var entry in archive.Entries)
        {
            // The match is case-sensitive and only checks the end of the name, so both
            // "x.imodspec" and "ximodspec" qualify. Entries are scanned in archive order, and the
            // first match wins.
            if (entry.Name.EndsWith("imodspec"))
            {
                using var streamReader = new XmlTextReader(entry.Open());
                var serializer = new XmlSerializer(typeof(ModuleConfigurationPersistable));
                var result = ((ModuleConfigurationPersistable)serializer.Deserialize(streamReader)).MapToDTO<ExtractedPackageDetailsDTO>();
                // File carries the entire package as read again from packagePath, not just the
                // spec entry.
                result.File = FileSystem.ReadAllBytes(packagePath);
                return result;
            }
        }

        // Reached only when the archive opened but held no matching entry; a file that is not a
        // valid zip fails earlier, in the ZipArchive constructor.
        throw new Exception($"Mimedor Package {Path.GetFileName(packagePath)} was corrupted or missing a .imodspec file");
    }
}
