/*
 * Maps an object to the module registered for the assembly that defines the object's runtime type.
 */
using System.Collections.Generic;
using System.Reflection;
using Mimedor.Configuration;

namespace Mimedor.SoftwareFactory.Modules
{
    public class MimedorModuleResolver : IMimedorModuleResolver
    {
        private readonly IReadOnlyDictionary<Assembly, IMimedorModule> _assemblyModuleMap;
        
        public MimedorModuleResolver(IReadOnlyDictionary<Assembly, IMimedorModule> assemblyModuleMap)
        {
            _assemblyModuleMap = assemblyModuleMap;
        }

        /// <summary>
        /// The dictionary indexer throws KeyNotFoundException when that assembly is not in the map.
        /// </summary>
        public IMimedorModule GetModule(object @object)
        {
            return _assemblyModuleMap[@object.GetType().Assembly];
        }
    }
}
