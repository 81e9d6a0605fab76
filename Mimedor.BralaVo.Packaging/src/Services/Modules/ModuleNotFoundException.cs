/*
 * Exception carrying only a message, for a module that cannot be found.
 */
using System;

namespace Mimedor.BralaVo.Packaging.Services.Modules
{
    public class ModuleNotFoundException : Exception
    {
        public ModuleNotFoundException(string message) : base(message)
        {
        }
    }
}
