namespace Mimedor.Metadata.Models;

/// <summary>
/// An open generic element seen with concrete type arguments.
/// </summary>
public interface IClosedGenericElement : IElement
{
}
