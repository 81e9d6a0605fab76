/*
 * Wraps a caught exception, reusing its message and keeping it as the inner exception.
 */
using System;

namespace Mimedor.BralaVo.Common.Exceptions;

public class HandledException : Exception
{
    public HandledException(Exception exception) : base(exception.Message, exception)
    {
    }
}
