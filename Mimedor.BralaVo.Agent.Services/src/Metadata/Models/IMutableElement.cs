namespace Mimedor.Metadata.Models
{
    /// <summary>
    /// Implementers are metadata models which contains mutable content specific to valid Mimedor 
    /// Architect element definitions.
    /// </summary>
    public interface IMutableElement : IElement
    {
        /// <summary>
        /// Adds an association end to this element's associations after the element has been
        /// created.
        /// </summary>
        void AddAssociationEnd(IAssociationEnd associationEnd);
    }
}
