/*
 * Flag set of serialization options, where None is zero and WithoutNamespaces is one bit.
 */
using System;

namespace Mimedor.SoftwareFactory.Helpers
{
    [Flags]
    public enum SerializationOptions
    {
        None = 0,
        WithoutNamespaces = 1
    }
}
