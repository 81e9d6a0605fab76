/*
 * Identifies a module by id and version, with equality and hashing based on the id alone.
 */
using System;
using Mimedor.Configuration;

namespace Mimedor.SoftwareFactory.Modules
{
    public class MimedorModule : IMimedorModule, IEquatable<MimedorModule>
    {
        public string ModuleId { get; }
        public string Version { get; }

        /// <summary>
        /// A null version becomes 1.0.0.
        /// </summary>
        public MimedorModule(string packageId, string version = null)
        {
            ModuleId = packageId;
            Version = version ?? "1.0.0";
        }

        /// <summary>
        /// Uses the runtime type's name as the id, so a subclass named FooModule gets id FooModule
        /// and version 1.0.0.
        /// </summary>
        public MimedorModule()
        {
            ModuleId = GetType().Name;
            Version = "1.0.0";
        }

        /// <summary>
        /// Version is ignored, so A 1.0.0 equals A 2.0.0. GetHashCode also uses only the id, which
        /// keeps it consistent with this.
        /// </summary>
        public bool Equals(MimedorModule other)
        {
            if (other == null) 
                return false;
            return ModuleId == other.ModuleId;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as MimedorModule);
        }

        public override int GetHashCode()
        {
            return ModuleId.GetHashCode();
        }

        public override string ToString()
        {
            return $"{ModuleId} {Version}";
        }
    }
}
