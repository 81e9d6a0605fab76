/*
 * Adapts a ModelLoader for one metadata identifier to IMetadataProvider, returning elements,
 * associations, stereotype definitions or packages in a stable sorted order. GetMetadata picks its
 * source by testing which of four interfaces TModel is assignable to, in a fixed order, so the
 * first match wins and any other type gives an empty sequence. The typed Get methods forward to
 * GetMetadata with or without an application id, and Dispose releases the loader.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Mimedor.BralaVo.Agent.Services.Api;
using Mimedor.Metadata;
using Mimedor.Metadata.Models;

namespace Mimedor.BralaVo.Agent.Persistence.Dsl.Modeler;

public class VelsaNorMetadataProvider : IMetadataProvider, IDisposable
{
    /// <summary>
    /// Created once in the constructor and owned by this provider; Dispose releases it.
    /// </summary>
    private readonly ModelLoader _loader;

    public VelsaNorMetadataProvider(ISolutionContext solutionContext, string metadataIdentifier, string metadataName)
    {
        MetadataId = metadataIdentifier;
        MetadataName = metadataName;
        _loader = new ModelLoader(solutionContext, metadataIdentifier);
    }

    public void Process()
    {
    }

    public string MetadataId { get; }

    public string MetadataName { get; }

    public IEnumerable<TModel> GetMetadata<TModel>()
    {
        // True when TModel is IElement or a type implementing it, e.g. GetMetadata<IElement>();
        // GetMetadata<object>() matches no branch and falls to the empty result.
        if (typeof(IElement).IsAssignableFrom(typeof(TModel)))
        {
            // OrderBy is deferred, so the loader is queried on enumeration; ordering by name then
            // id keeps repeated names deterministic, e.g. two elements named "A" come out in id
            // order.
            return _loader.GetElements()
                .OrderBy(x => x.Name)
                .ThenBy(x => x.Id)
                .Cast<TModel>();
        }

        if (typeof(IAssociation).IsAssignableFrom(typeof(TModel)))
        {
            // A missing end sorts as an empty name, so associations lacking a source end come
            // before those that have one.
            return _loader.GetAssociations()
                .OrderBy(x => x.SourceEnd?.Name ?? string.Empty)
                .ThenBy(x => x.TargetEnd?.Name ?? string.Empty)
                .ThenBy(x => x.Id)
                .Cast<TModel>();
        }
        
        if (typeof(IStereotypeDefinition).IsAssignableFrom(typeof(TModel)))
        {
            return _loader.GetStereotypeDefinitions()
                .OrderBy(x => x.Name)
                .ThenBy(x => x.Id)
                .Cast<TModel>();
        }

        if (typeof(IPackage).IsAssignableFrom(typeof(TModel)))
        {
            return _loader.GetPackages()
                .OrderBy(x => x.Name)
                .ThenBy(x => x.Id)
                .Cast<TModel>();
        }

        // Empty sequence for any TModel matching none of the four interfaces.
        return [];
    }

    /// <summary>
    /// Same dispatch and ordering as the parameterless overload, with the loader limited to the
    /// given application.
    /// </summary>
    public IEnumerable<TModel> GetMetadata<TModel>(string applicationId)
    {
        if (typeof(IElement).IsAssignableFrom(typeof(TModel)))
        {
            return _loader.GetElements(applicationId)
                .OrderBy(x => x.Name)
                .ThenBy(x => x.Id)
                .Cast<TModel>();
        }

        if (typeof(IAssociation).IsAssignableFrom(typeof(TModel)))
        {
            return _loader.GetAssociations(applicationId)
                .OrderBy(x => x.SourceEnd?.Name ?? string.Empty)
                .ThenBy(x => x.TargetEnd?.Name ?? string.Empty)
                .ThenBy(x => x.Id)
                .Cast<TModel>();
        }
        
        if (typeof(IStereotypeDefinition).IsAssignableFrom(typeof(TModel)))
        {
            return _loader.GetStereotypeDefinitions(applicationId)
                .OrderBy(x => x.Name)
                .ThenBy(x => x.Id)
                .Cast<TModel>();
        }

        if (typeof(IPackage).IsAssignableFrom(typeof(TModel)))
        {
            return _loader.GetPackages(applicationId)
                .OrderBy(x => x.Name)
                .ThenBy(x => x.Id)
                .Cast<TModel>();
        }

        return [];
    }

    /// <summary>
    /// Each typed getter below is a thin call to GetMetadata, so it shares that sorting and
    /// laziness.
    /// </summary>
    public IEnumerable<IElement> GetElements()
    {
        return GetMetadata<IElement>();
    }

    public IEnumerable<IElement> GetElements(string applicationId)
    {
        return GetMetadata<IElement>(applicationId);
    }

    public IEnumerable<IStereotypeDefinition> GetStereotypeDefinitions()
    {
        return GetMetadata<IStereotypeDefinition>();
    }

    public IEnumerable<IStereotypeDefinition> GetStereotypeDefinitions(string applicationId)
    {
        return GetMetadata<IStereotypeDefinition>(applicationId);
    }
    
    public IEnumerable<IPackage> GetPackages()
    {
        return GetMetadata<IPackage>();
    }

    public IEnumerable<IPackage> GetPackages(string applicationId)
    {
        return GetMetadata<IPackage>(applicationId);
    }

    public void Dispose()
    {
        _loader?.Dispose();
    }
}
