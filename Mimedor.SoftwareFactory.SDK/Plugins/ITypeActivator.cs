using System;

namespace Mimedor.Plugins;

/// <summary>
/// Builds instances of types with their dependencies injected.
/// </summary>
public interface ITypeActivator
{
    object Activate(Type t);
    T Activate<T>(Type t);
}
