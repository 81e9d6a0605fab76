/*
 * Wraps a persisted diagram and exposes its elements, element visuals and associations. Each is
 * built from the model's visual entries on first access, either resolved through the loader or
 * wrapped with it, and then cached as a list. Later reads return that same list even if the loader
 * changes.
 */
using System.Collections.Generic;
using System.Linq;
using Mimedor.BralaVo.Agent.Persistence.Dsl.Modeler;
using Mimedor.BralaVo.Agent.Persistence.Model;
using Mimedor.BralaVo.Agent.Persistence.Model.Visual;

namespace Mimedor.Metadata.Models;

public class Diagram : IDiagram
{
    private readonly DiagramPersistable _model;
    private readonly PackageLoader _loader;
    private IEnumerable<IElement> _elements;
    private IEnumerable<IElementVisual> _elementVisual;
    private IEnumerable<IAssociation> _associations;

    public Diagram(DiagramPersistable model, PackageLoader loader)
    {
        _model = model;
        _loader = loader;
    }

    /// <summary>
    /// Each class visual's Id is resolved to an element through the loader, so the order follows
    /// the model's ClassVisuals.
    /// </summary>
    public IEnumerable<IElement> Elements => _elements ?? (_elements = _model.ClassVisuals.Select(x => _loader.LookupElement(x.Id)).ToList());
    public IEnumerable<IElementVisual> ElementVisuals => _elementVisual ?? (_elementVisual = _model.ClassVisuals.Select(x => new ElementVisual(x, _loader)).ToList());
    /// <summary>
    /// Each association visual's Id is resolved through the loader, passing true as the second
    /// argument.
    /// </summary>
    public IEnumerable<IAssociation> Associations => _associations ?? (_associations = _model.AssociationVisuals.Select(x => _loader.LookupAssociation(x.Id, true)).ToList());
}
