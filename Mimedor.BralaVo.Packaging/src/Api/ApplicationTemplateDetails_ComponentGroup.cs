/*
 * Holds one named component group of an application template, with its selection mode and its
 * components as public settable properties.
 */
using System.Collections.Generic;
using Mimedor.BralaVo.Agent.Persistence.Model.ApplicationTemplate;
using Mimedor.Metadata.Models;

namespace Mimedor.BralaVo.Packaging.Api
{
    public class ApplicationTemplateDetails_ComponentGroup
    {
        public ApplicationTemplateDetails_ComponentGroup(string name, ComponentGroupSelectionMode selectionMode, List<ApplicationTemplateDetails_Component> components)
        {
            Name = name;
            SelectionMode = selectionMode;
            // A null list becomes an empty list, so Components can be enumerated right after
            // construction without a null check.
            Components = components ?? [];
        }

        public string Name { get; set; }

        public ComponentGroupSelectionMode SelectionMode { get; set; }

        public List<ApplicationTemplateDetails_Component> Components { get; set; }
    }
}
