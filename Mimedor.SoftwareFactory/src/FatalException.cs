/*
 * Exception type that the task wrappers let pass unlogged and unwrapped.
 */
using System;

namespace Mimedor.SoftwareFactory;

public class FatalException : Exception
{
    public FatalException(string message) : base(message)
    {
    }
}
