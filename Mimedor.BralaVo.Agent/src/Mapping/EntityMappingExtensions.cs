/*
 * Extension methods that turn persistence items or sequences into DTOs, resolving AutoMapper's
 * IMapper from the Unity container on every call. The overloads differ only in how the source type
 * reaches the mapper: a cast to a named type, the item's runtime type, a sequence mapped to a
 * list, or the static generic type.
 */
using System.Collections.Generic;
using AutoMapper;
using Unity;
using Mimedor.BralaVo.Agent.Persistence;
using Mimedor.BralaVo.Agent.Unity;

namespace Mimedor.BralaVo.Agent.Mapping
{
    public static class EntityMappingExtensions
    {
        public static TDTO MapToDTO<TEntity, TDTO>(this IPersistable item)
            where TEntity : IPersistable
            where TDTO : class, new()
        {
            var mapper = UnityConfig.GetConfiguredContainer().Resolve<IMapper>();
            // The cast throws InvalidCastException when item is not a TEntity.
            return mapper.Map<TEntity, TDTO>((TEntity)item);
        }

        public static TDTO MapToDTO<TDTO>(this IPersistable item)
            where TDTO : class, new()
        {
            var mapper = UnityConfig.GetConfiguredContainer().Resolve<IMapper>();
            // The non-generic source lets AutoMapper pick the map by the item's runtime type.
            return mapper.Map<TDTO>(item);
        }

        public static List<TDTO> MapToDTO<TDomain, TDTO>(this IEnumerable<TDomain> list)
            where TDTO : class, new()
        {
            var mapper = UnityConfig.GetConfiguredContainer().Resolve<IMapper>();
            // AutoMapper maps each element through the registered TDomain-to-TDTO map.
            return mapper.Map<IEnumerable<TDomain>, List<TDTO>>(list);
        }

        public static TDTO MapToDTOExplicit<TEntity, TDTO>(this TEntity item)
            where TEntity : class
            where TDTO : class, new()
        {
            var mapper = UnityConfig.GetConfiguredContainer().Resolve<IMapper>();
            return mapper.Map<TEntity, TDTO>(item);
        }
    }
}
