namespace Mimedor.Metadata.Models;

/// <summary>
/// One end of an association, usable wherever an element is.
/// </summary>
public interface IAssociationEnd : IElement
{
    IAssociation Association { get; }
}
