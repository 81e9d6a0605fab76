/*
 * Flattens a tree of items into one list by walking each item's children recursively through a
 * caller-supplied accessor, which must return a non-null list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Mimedor.Utils;
using Mimedor.BralaVo.Agent.Persistence.Serialization;
using System.Xml.XPath;
namespace Mimedor.BralaVo.Agent.Persistence.Model.Common
{
    public static class CollectionsHelper
    {
        public static IList<T> GetAllInHierarchy<T>(this IList<T> collection, Func<T, IList<T>> getChildrenFunc)
        {
            // The given items come first, then each item's descendants in order; for roots [A, B],
            // where A has child C and C has child D, the result is [A, B, C, D].
            var results = new List<T>(collection);
            foreach (var item in collection)
            {
                var children = getChildrenFunc(item).ToList();
                results.AddRange(children.GetAllInHierarchy(getChildrenFunc));
            }
            return results;
        }
    }
}
