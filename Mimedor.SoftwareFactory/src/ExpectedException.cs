using System;
using System.Runtime.Serialization;

namespace Mimedor.SoftwareFactory;

/// <summary>
/// Represents an exception which was caused by mis-configuration on behalf of the user. These exceptions are displayed
/// to the user without having to display a user's call stack.
/// </summary>
public class ExpectedException : Exception
{
    public ExpectedException(string message) : base(message)
    {
    }
    
    public ExpectedException() : base()
    {
    }

    /// <summary>
    /// Serialization constructor, so the exception keeps its message when serialized by the
    /// runtime's formatter path.
    /// </summary>
    protected ExpectedException(SerializationInfo info, StreamingContext context) : base(info, context)
    {
    }
}
