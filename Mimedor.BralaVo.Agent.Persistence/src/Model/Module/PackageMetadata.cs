/*
 * Holds a package metadata entry: a source path and a semicolon-separated target list that
 * GetTargets expands into target objects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using Mimedor.BralaVo.CrossPlatform.IO;

namespace Mimedor.BralaVo.Agent.Persistence.Model.Module
{
    public class PackageMetadata
    {
        private string _src;

        [XmlAttribute("target")]
        public string Target { get; set; }
        [XmlAttribute("src")]
        public string Src
        {
            get => _src;
            // Applied on every assignment, including loading, so the stored value always uses
            // forward slashes.
            set => _src = value.EnsureUsesForwardSlashPathSeparator();
        }

        /// <summary>
        /// Each piece becomes both the Id and the Name of a target; for example, "web;api" gives
        /// two targets. Pieces are not trimmed and empty ones are kept. A null Target gives an
        /// empty sequence.
        /// </summary>
        public IEnumerable<ModuleIncludeTarget> GetTargets()
        {
            return Target?.Split(';').Select(x => new ModuleIncludeTarget()
            {
                Id = x,
                Name = x,
            }) ?? Array.Empty<ModuleIncludeTarget>();
        }
    }
}
