/*
 * Represents one package reference as stored in XML and resolves it to a loaded package. A
 * reference points either at a module or at a file. For a module, the package is fetched by
 * publishing a request through DomainPublisher. For a file, AbsolutePath is loaded from disk.
 * AbsolutePath is not serialized, so after deserialization it stays null until a caller sets it.
 * Two references are equal when their PackageId strings match, whatever their paths or modules.
 */
using System;
using System.Text;
using System.Xml.Serialization;
using Mimedor.BralaVo.Common.Publishing;
using Mimedor.BralaVo.CrossPlatform.IO;
using Mimedor.Utils;
using PackageReference = Mimedor.BralaVo.Agent.Persistence.Model.Common.PackageReferenceModel;

#nullable enable
namespace Mimedor.BralaVo.Agent.Persistence.Model.Common
{
    public class PackageReferenceModel : IEquatable<PackageReference>, Mimedor.Persistence.IPackageReferenceModelPersistable
    {
        private string _absolutePath;
        private string _relativePath;

        /// <summary>
        /// Copies the id, name and absolute path from the package. RelativePath is left unset.
        /// </summary>
        public static PackageReference Create(PackageModelPersistable package, bool isExternal, string sourceModule = null)
        {
            return new PackageReference
            {
                PackageId = package.Id,
                Name = package.Name,
                IsExternal = isExternal,
                AbsolutePath = package.AbsolutePath,
                Module = sourceModule
            };
        }

        /// <summary>
        /// Returns the path when no module is set and the package id otherwise. An empty Module
        /// string counts as set here, while ToString and TryLoadPackage treat a blank module as
        /// absent.
        /// </summary>
        public string GetIdentifier()
        {
            if (Module == null)
            {
                return AbsolutePath;
            }
            else
            {
                return PackageId;
            }
        }
        [XmlAttribute("packageId")]
        public string PackageId { get; set; }
        [XmlAttribute("include")]
        public string Name { get; set; }
        [XmlAttribute("isExternal")]
        public bool IsExternal { get; set; }
        [XmlElement("module")]
        public string Module { get; set; }
        [XmlElement("addedByUser")]
        public bool AddedByUser { get; set; }

        /// <summary>
        /// By XmlSerializer convention, the addedByUser element is written only when the flag is
        /// true.
        /// </summary>
        public bool ShouldSerializeAddedByUser()
        {
            return AddedByUser;
        }

        [XmlElement("path")]
        public string RelativePath
        {
            get => _relativePath;
            // Every assignment, including those made by XmlSerializer while reading, passes
            // through PathHelper.EnsureUsesForwardSlashPathSeparator before it is stored.
            set => _relativePath = PathHelper.EnsureUsesForwardSlashPathSeparator(value, true);
        }

        [XmlIgnore]
        public string AbsolutePath
        {
            get => _absolutePath;
            set => _absolutePath = PathHelper.EnsureUsesForwardSlashPathSeparator(value, true);
        }

        /// <summary>
        /// Example: Name "Core" with Module "m1" gives Core - {m1}. With a blank module it gives
        /// Core - "a/core.pkg", quoting the absolute path.
        /// </summary>
        public override string ToString()
        {
            var sb = new StringBuilder();
            if (!string.IsNullOrWhiteSpace(Module))
            {
                sb.Append($@"{Name} - {{{Module}}}");
            }
            else
            {
                sb.Append($@"{Name} - ""{AbsolutePath}""");
            }

            return sb.ToString();
        }

        #region Equality
        public bool Equals(PackageReference? other)
        {
            if (ReferenceEquals(null, other)) return false;
            if (ReferenceEquals(this, other)) return true;
            return string.Equals(PackageId, other.PackageId);
        }

        public override bool Equals(object? obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != this.GetType()) return false;
            return Equals((PackageReference)obj);
        }

        /// <summary>
        /// Hashes only PackageId so that it stays consistent with Equals. A null id hashes to 0.
        /// </summary>
        public override int GetHashCode()
        {
            return PackageId?.GetHashCode() ?? 0;
        }
        #endregion
        /// <summary>
        /// Returns null when a file reference's AbsolutePath does not exist. The module branch
        /// blocks on the request's Result until the publisher answers.
        /// </summary>
        public PackageModelPersistable? TryLoadPackage(string? applicationId = null)
        {
            if (!string.IsNullOrWhiteSpace(Module))
            {
                return DomainPublisher.Instance.Request(new GetPackageModelFromReferenceRequest(applicationId, this)).Result;
            }

            return FileSystem.Exists(AbsolutePath) ? PackageModelPersistable.Load(AbsolutePath, false) : null;
        }
    }
}
