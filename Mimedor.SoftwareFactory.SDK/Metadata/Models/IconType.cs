namespace Mimedor.Metadata.Models;

/// <summary>
/// Kind of icon source. Values line up with Mimedor.BralaVo.Common.Types.IconType, which is cast
/// to this enum by number.
/// </summary>
public enum IconType
{
    Url = 0,
    ClientEmbedded = 1,
    FontAwesome = 2,
    CharacterBox = 3
}
