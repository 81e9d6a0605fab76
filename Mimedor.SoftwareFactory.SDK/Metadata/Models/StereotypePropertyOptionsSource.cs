namespace Mimedor.Metadata.Models;

/// <summary>
/// Where an option or multi-select stereotype property takes its values from. Values line up with
/// the persisted StereotypePropertyOptionsSource, which is cast to this enum by number.
/// </summary>
public enum StereotypePropertyOptionsSource
{
    UserDefined = 1,
    Elements = 2,
    ElementSelector = 3,
    UserDefinedQuestionSet = 4,
    Stereotypes = 5
}
