/*
 * Contract for identifiable element nodes. Each has a mutable list of child elements, a method
 * that adds one child, and a nullable setting for how children are sorted.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using Mimedor.BralaVo.Agent.Persistence.Model.Common;
namespace Mimedor.BralaVo.Agent.Persistence.Model
{
    public interface IElementPersistable : IIdentifiablePersistable
    {
        string Id { get; }
        void AddElement(ElementPersistable element);
    
        List<ElementPersistable> ChildElements { get; }
        SortChildrenOptions? SortChildren { get; set; }
    }
}
