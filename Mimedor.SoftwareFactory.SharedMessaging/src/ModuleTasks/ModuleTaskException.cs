/*
 * Exception type with the usual constructor set; [Serializable] plus the protected
 * SerializationInfo constructor let runtime serialization rebuild it, keeping message and inner
 * exception.
 */
using System;

namespace Mimedor.SoftwareFactory.SharedMessaging.ModuleTasks;

[Serializable]
public class ModuleTaskException : Exception
{
    public ModuleTaskException() { }
    public ModuleTaskException(string message) : base(message) { }
    public ModuleTaskException(string message, Exception inner) : base(message, inner) { }
    protected ModuleTaskException(
        System.Runtime.Serialization.SerializationInfo info,
        System.Runtime.Serialization.StreamingContext context) : base(info, context) { }
}
