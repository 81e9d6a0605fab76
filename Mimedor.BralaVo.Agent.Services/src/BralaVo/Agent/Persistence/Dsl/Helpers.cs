/*
 * Extension helpers for model loading: one merges a dictionary into another and fails on a
 * repeated key, and one resolves a generic parameter id to the type bound to it, or else to a
 * reference to the declared parameter, by searching an element and its ancestors.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Mimedor.BralaVo.Agent.Persistence.Dsl.Modeler;
using Mimedor.Metadata.Models;

namespace Mimedor.BralaVo.Agent.Persistence.Dsl
{
    public static class Helpers
    {
        public static void AddRange<TKey, TValue>(this IDictionary<TKey, TValue> dict, IDictionary<TKey, TValue> range)
        {
            foreach (var element in range)
            {
                // Throws on the first repeated key; entries from range added before it stay in
                // dict.
                if (dict.ContainsKey(element.Key))
                {
                    throw new Exception($"Duplicate element detected with Id: [{element.Key}]. New element: [{element.Value}]. Existing element: [{dict[element.Key]})]");
                }

                dict.Add(element);
            }
        }

        public static ICanBeReferencedType? TryGetGenericType(this IElement element, string genericParameterId)
        {
            // Bound arguments on closed generic elements, the element included, win first;
            // SingleOrDefault throws if two arguments share the id.
            var result = element.GetParentPath()
                .Concat(new[] { element })
                .OfType<ClosedGenericElement>()
                .SelectMany(x => x.GenericTypeArguments)
                .SingleOrDefault(x => x.GenericTypeId == genericParameterId)
                ?.Element;
            if (result is not null)
            {
                return result;
            }

            // Only ancestors are searched for declared parameters here, not the element itself.
            var genericType = element.GetParentPath()
                .SelectMany(x => x.GenericTypes)
                .SingleOrDefault(x => x.Id == genericParameterId);

            if (genericType is not null)
            {
                return new GenericTypeReferenceElement(genericType);
            }

            return null;
        }
    }
}
