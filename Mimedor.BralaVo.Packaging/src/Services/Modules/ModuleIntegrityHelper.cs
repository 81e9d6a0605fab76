/*
 * Records which files a module folder should contain, and later checks that they are still there.
 * WriteIntegrityFile lists each file entry of a zip archive in a manifest.xml that it writes into
 * the folder. CheckIntegrity reads that manifest back and confirms that every listed path exists
 * under the same folder. Both methods share one XmlSerializer, and listed paths are relative to
 * the folder. The check only detects missing files: extra files on disk, including manifest.xml
 * itself, never make it fail.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;

namespace Mimedor.BralaVo.Packaging.Services.Modules
{
    public static class ModuleIntegrityHelper
    {
        private const string FileName = "manifest.xml";

        private static readonly XmlSerializer Serializer = new XmlSerializer(typeof(Manifest));
        private static readonly XmlSerializerNamespaces XmlSerializerNamespaces = new XmlSerializerNamespaces();

        private static readonly XmlWriterSettings XmlWriterSettings = new XmlWriterSettings
        {
            Encoding = System.Text.Encoding.UTF8,
            Indent = true
        };

        static ModuleIntegrityHelper()
        {
            // Mapping one empty prefix to the empty namespace makes serialization leave out the
            // default xsi and xsd namespace declarations on the root element.
            XmlSerializerNamespaces.Add(string.Empty, string.Empty);
        }

        public static bool CheckIntegrity(string folder)
        {
            try
            {
                // Collects the full path of every file under the folder; the set compares
                // ordinally, so manifest paths must match case exactly.
                var filesOnDisk = Directory
                    .GetFiles(Path.GetFullPath(folder), "*.*", SearchOption.AllDirectories)
                    .ToHashSet();

                using var fileStream = File.OpenRead(Path.Join(folder, FileName));
                if (Serializer.Deserialize(fileStream) is not Manifest manifestFromModule)
                {
                    return false;
                }

                foreach (var item in manifestFromModule.Items)
                {
                    // Manifest paths are zip entry names such as "lib/a.dll"; GetFullPath makes
                    // them absolute and normalizes separators so they compare against the disk
                    // listing.
                    var path = Path.GetFullPath(Path.Join(folder, item.Path));
                    if (!filesOnDisk.Contains(path))
                    {
                        return false;
                    }
                }

                return true;
            }
            catch
            {
                // Any failure, such as a missing folder, a missing manifest or unreadable XML,
                // counts as not intact instead of propagating.
                return false;
            }
        }

        /// <summary>
        /// Lists every zip entry except directory entries whose names end in a slash. Those
        /// entries never match a file on disk, so they are left out of the manifest.
        /// </summary>
        public static void WriteIntegrityFile(
            string folder,
            ZipArchive zipArchive)
        {
            var manifest = new Manifest();

            foreach (var zipArchiveEntry in zipArchive.Entries)
            {
                if (string.IsNullOrEmpty(zipArchiveEntry.Name))
                {
                    continue;
                }

                manifest.Items.Add(new ManifestItem
                {
                    Path = zipArchiveEntry.FullName
                });
            }

            // Create truncates an existing file, so no trailing bytes from an older manifest remain.
            using var manifestFileStream = File.Create(Path.Join(folder, FileName));
            using var xmlWriter = XmlWriter.Create(manifestFileStream, XmlWriterSettings);
            Serializer.Serialize(xmlWriter, manifest, XmlSerializerNamespaces);
        }

        [XmlRoot("Manifest")]
        public class Manifest
        {
            /// <summary>
            /// Serializes as &lt;Manifest&gt;&lt;Files&gt;&lt;File
            /// Path="..."/&gt;&lt;/Files&gt;&lt;/Manifest&gt;.
            /// </summary>
            [XmlArray("Files"), XmlArrayItem("File")]
            public List<ManifestItem> Items { get; set; } = new();
        }

        public class ManifestItem
        {
            [XmlAttribute("Path")]
            public string Path { get; set; } = null!;
        }
    }
}
