namespace Mimedor.Metadata.Models;

/// <summary>
/// Kind of icon source. Values line up with Mimedor.BralaVo.Common.Types.IconType, which is cast
/// to this enum by number; a client-embedded image takes the relative image path's value.
/// </summary>
public enum IconType
{
    ClientEmbedded = 1,
    FontAwesome = 2,
    CharacterBox = 3,
    Url = 4
}
