/*
 * Compares a base collection with a changed one using a caller-supplied matcher and sorts the
 * items into three groups: added, removed, and matched pairs for possible edits. The result holds
 * these as materialised lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Mimedor.BralaVo.Agent.Utils
{
    public static class CollectionsHelper
    {
        public static ComparisonResult<TChanged, TOriginal> CompareCollections<TChanged, TOriginal>(
            this IEnumerable<TOriginal> baseCollection, IEnumerable<TChanged> changedCollection, Func<TChanged, TOriginal, bool> equality)
        {
            // Both passes compare every item with every other item. For example, with base
            // {"a","b"}, changed {"b","c"} and string equality, toRemove is ["a"] and toAdd is
            // ["c"].
            var toRemove = baseCollection.Where(domain => changedCollection.All(dto => !equality(dto, domain))).ToList();
            var toAdd = changedCollection.Where(dto => baseCollection.All(domain => !equality(dto, domain))).ToList();
            var possibleEdits = new List<Match<TChanged, TOriginal>>();
            foreach (var changedItem in changedCollection)
            {
                // Only the first matching original is paired with each changed item. For reference
                // types, an item with no match yields null and is left out, so the example above
                // gives one pair, ("b","b").
                var originalItem = baseCollection.FirstOrDefault(domain => equality(changedItem, domain));
                if (originalItem != null)
                {
                    possibleEdits.Add(new Match<TChanged, TOriginal>(changedItem, originalItem));
                }
            }

            return new ComparisonResult<TChanged, TOriginal>(toAdd, toRemove, possibleEdits);
        }
    }

    public class ComparisonResult<TChanged, TOriginal>
    {
        public ComparisonResult(IEnumerable<TChanged> toAdd, IEnumerable<TOriginal> toRemove,
            IEnumerable<Match<TChanged, TOriginal>> possibleEdits)
        {
            ToAdd = toAdd;
            ToRemove = toRemove;
            PossibleEdits = possibleEdits;
        }

        public IEnumerable<TChanged> ToAdd { get; }
        public IEnumerable<TOriginal> ToRemove { get; }
        public IEnumerable<Match<TChanged, TOriginal>> PossibleEdits { get; }

        /// <summary>
        /// This returns true whenever any pair matched, even an unchanged one, so two equal
        /// non-empty collections still count as having changes.
        /// </summary>
        public bool HasChanges() => ToAdd.Any() || ToRemove.Any() || PossibleEdits.Any();
    }

    public class Match<TChanged, TOriginal>
    {
        public Match(TChanged changed, TOriginal original)
        {
            Changed = changed;
            Original = original;
        }

        public TChanged Changed { get; private set; }
        public TOriginal Original { get; private set; }
    }
}
