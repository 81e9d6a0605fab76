using System;
using System.Collections.Generic;

namespace Mimedor.Plugins.FactoryExtensions;

/// <summary>
/// A factory extension given every type the loaded modules export.
/// </summary>
public interface IDiscoverTypes
{
    void OnTypesLoaded(ITypeActivator typeActivator, IEnumerable<Type> types);
}
