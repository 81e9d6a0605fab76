using System.Collections.Generic;
using Mimedor.Metadata.Models;

namespace Mimedor.Engine;

/// <summary>
/// The models of one designer in one application.
/// </summary>
public interface IDesigner
{
    string ApplicationId { get; }
    string DesignerId { get; }
    IEnumerable<IElement> Elements { get; }
    IEnumerable<IAssociation> Associations { get; }
    IEnumerable<IPackage> Packages { get; }
    IEnumerable<IStereotypeDefinition> StereotypeDefinitions { get; }
    /// <summary>
    /// Matches the specialization type by id or by name.
    /// </summary>
    IEnumerable<IElement> GetElementsOfType(string specializationTypeId);
    IEnumerable<IPackage> GetPackagesOfType(string specializationTypeId);
    IEnumerable<IAssociation> GetAssociationsOfType(string specializationTypeId);
}
