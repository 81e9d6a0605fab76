/*
 * Points a module to a package by id, name and source path, with its targets. DirectoryPath is not
 * read from XML and must be set before any path method is called, since every path is built from
 * it. The installed file lives at packages/{Id}/{Id}.pkg.config under that directory, while Src
 * locates the source file.
 */
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using Mimedor.BralaVo.Agent.Persistence.Model.Common;
using Mimedor.BralaVo.CrossPlatform.IO;
using Path = Mimedor.BralaVo.CrossPlatform.IO.Path;

namespace Mimedor.BralaVo.Agent.Persistence.Model.Module
{
    public class ModulePackageIncludeReference
    {
        [XmlAttribute("id")]
        public string Id { get; set; }

        [XmlAttribute("name")]
        public string Name { get; set; }
        
        [XmlAttribute("src")]
        public string Src { get; set; }

        [XmlArray("targets")]
        [XmlArrayItem("target")]
        public ModuleIncludeTarget[] Targets { get; set; }
        
        [XmlIgnore]
        public string DirectoryPath { get; set; }
        
        /// <summary>
        /// Loads the installed copy found through the id-based path, not the file named by Src.
        /// </summary>
        public PackageModelPersistable GetPackage()
        {
            return PackageModelPersistable.Load(GetAbsolutePath(), false);
        }

        public string GetAbsolutePath()
        {
            return Path.Combine(DirectoryPath, GetRelativePath());
        }

        public string GetRelativePath()
        {
            return Path.Combine("packages", Id, GetFileName());
        }

        public string GetFileName()
        {
            return $@"{Id}.pkg.config";
        }

        /// <summary>
        /// Lists every file, recursively, in the folder that holds the source file.
        /// </summary>
        public IEnumerable<string> GetSourcePackageFiles()
        {
            return Directory.EnumerateFiles(Path.GetDirectoryName(GetSourceFile()), "*", SearchOption.AllDirectories);
        }
        
        public string GetSourceFile()
        {
            return Path.Combine(DirectoryPath, Src);
        }
    }
}
