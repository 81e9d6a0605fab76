using System;

namespace Mimedor.Engine;

/// <summary>
/// The former name of an output target.
/// </summary>
[Obsolete("Obsolete. This will be removed in Mimedor Architect version 4.0.0, please see the XML documentation comments for additional information.")]
public interface IProject : IOutputTarget
{
}
