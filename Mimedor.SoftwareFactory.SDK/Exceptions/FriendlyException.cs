using System;

namespace Mimedor.Exceptions;

/// <summary>
/// An error whose message is meant for the user as it stands.
/// </summary>
public class FriendlyException : Exception
{
    public FriendlyException(string message) : base(message)
    {
    }
}
