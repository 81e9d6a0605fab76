/*
 * Returns the module for any given object.
 */
using Mimedor.Configuration;

namespace Mimedor.SoftwareFactory.Modules
{
    public interface IMimedorModuleResolver
    {
        IMimedorModule GetModule(object @object);
    }
}
