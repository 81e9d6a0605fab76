// Stand-in for Unity's registration by convention (not served with Unity 5.11.10): the members the
// engine's ModuleManagerHelper and the agent's UnityConfig call. Classes are picked from the given
// assemblies, each is mapped to its interfaces by a chosen rule and registered in the container.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Unity.Lifetime;

namespace Unity.RegistrationByConvention
{
    /// <summary>
    /// Picks the concrete classes of a set of assemblies.
    /// </summary>
    public static class AllClasses
    {
        /// <summary>
        /// Non-abstract classes that the compiler did not generate. An assembly whose types cannot
        /// all be loaded gives the ones that did load.
        /// </summary>
        public static IEnumerable<Type> FromAssemblies(IEnumerable<Assembly> assemblies)
        {
            return assemblies
                .SelectMany(GetLoadableTypes)
                .Where(t => t.IsClass && !t.IsAbstract && !t.ContainsGenericParameters && !t.Name.Contains('<'));
        }

        private static IEnumerable<Type> GetLoadableTypes(Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                return e.Types.Where(t => t != null);
            }
        }
    }

    /// <summary>
    /// Rules that give the interfaces a class is registered under.
    /// </summary>
    public static class WithMappings
    {
        /// <summary>
        /// The interface named I followed by the class name, e.g. Foo is registered as IFoo.
        /// </summary>
        public static IEnumerable<Type> FromMatchingInterface(Type implementationType)
        {
            return implementationType.GetInterfaces().Where(i => i.Name == "I" + implementationType.Name);
        }
    }

    /// <summary>
    /// Rules that give the registration name of a class.
    /// </summary>
    public static class WithName
    {
        /// <summary>
        /// The default (unnamed) registration.
        /// </summary>
        public static string Default(Type type) => null;
    }

    /// <summary>
    /// Rules that give the lifetime of a registration; each call gives a new manager, as a manager
    /// serves one registration only.
    /// </summary>
    public static class WithLifetime
    {
        public static ITypeLifetimeManager PerResolve(Type type) => new PerResolveLifetimeManager();
    }

    public static class UnityContainerRegistrationByConventionExtensions
    {
        /// <summary>
        /// Registers each type under every interface getFromTypes gives for it; a type with no
        /// mapping is not registered.
        /// </summary>
        public static IUnityContainer RegisterTypes(
            this IUnityContainer container,
            IEnumerable<Type> types,
            Func<Type, IEnumerable<Type>> getFromTypes,
            Func<Type, string> getName,
            Func<Type, ITypeLifetimeManager> getLifetimeManager)
        {
            foreach (var type in types)
            {
                foreach (var fromType in getFromTypes(type))
                {
                    container.RegisterType(fromType, type, getName(type), getLifetimeManager(type));
                }
            }

            return container;
        }
    }
}
