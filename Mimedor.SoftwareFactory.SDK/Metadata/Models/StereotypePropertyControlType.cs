namespace Mimedor.Metadata.Models;

/// <summary>
/// Control used to edit a stereotype property. Values line up with the persisted
/// StereotypePropertyControlType, which is cast to this enum by number.
/// </summary>
public enum StereotypePropertyControlType
{
    Text = 0,
    NumericUpDown = 1,
    CheckBox = 2,
    Textarea = 3,
    Option = 4,
    MultiSelect = 5,
    Code = 6,
    Icon = 7,
    List = 9
}
