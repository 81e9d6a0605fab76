/*
 * Holds one mapping between a source element and a target element, with its type and the mapped
 * ends that carry the detailed path links. After elements are copied, ReplaceTargetIds rewrites
 * every element id this mapping refers to, so the copy points at the new elements and not the
 * originals.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using Mimedor.Persistence;

namespace Mimedor.BralaVo.Agent.Persistence.Model.Mappings;

public class ElementToElementMappingPersistable : IElementToElementMappingPersistable
{
    [XmlAttribute("type")]
    public string Type { get; set; }

    [XmlAttribute("typeId")]
    public string TypeId { get; set; }

    [XmlElement("source")]
    public ElementSolutionIdentifierPersistable Source { get; set; }

    [XmlElement("target")]
    public ElementSolutionIdentifierPersistable Target { get; set; }

    [XmlArray("mappedEnds")]
    [XmlArrayItem("mappedEnd")]
    public List<ElementToElementMappedEndPersistable> MappedEnds { get; set; } = new();

    IElementSolutionIdentifierPersistable IElementToElementMappingPersistable.Source => Source;
    IElementSolutionIdentifierPersistable IElementToElementMappingPersistable.Target => Target;
    IEnumerable<IElementToElementMappedEndPersistable> IElementToElementMappingPersistable.MappedEnds => MappedEnds;

    /// <summary>
    /// Expects Source and Target to be set, since both are read without a null check. Ids not found
    /// in copyMap stay unchanged; for example, if copyMap maps "a" to an item whose Id is "b", an
    /// ElementId of "a" becomes "b".
    /// </summary>
    public void ReplaceTargetIds(IDictionary<string, IIdentifiablePersistable> copyMap)
    {
        if (copyMap.TryGetValue(Source.ElementId, out var value))
        {
            Source.ElementId = value.Id;
        }

        if (copyMap.TryGetValue(Target.ElementId, out value))
        {
            Target.ElementId = value.Id;
        }

        // Every path target in every mapped end is rewritten the same way, whether it sits on the
        // end's own target path or on one of its sources' paths.
        foreach (var mappedEnd in MappedEnds)
        {
            // A null path is treated as empty, so ends loaded without a path element are skipped,
            // not failed.
            foreach (var target in mappedEnd.TargetPath ?? [])
            {
                if (copyMap.TryGetValue(target.Id, out value))
                {
                    target.Id = value.Id;
                }
                // Each target's type reference, when present, gets the same map, so ids nested
                // inside it are rewritten as well.
                target.TypeReference?.ReplaceTargetIds(copyMap);
            }

            foreach (var source in mappedEnd.Sources ?? [])
            {
                foreach (var target in source.Path ?? [])
                {
                    if (copyMap.TryGetValue(target.Id, out value))
                    {
                        target.Id = value.Id;
                    }
                    target.TypeReference?.ReplaceTargetIds(copyMap);
                }
            }
        }
    }
}
