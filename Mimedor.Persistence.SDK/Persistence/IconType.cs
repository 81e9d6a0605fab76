namespace Mimedor.Persistence;

/// <summary>
/// The kind of icon source. Values match Mimedor.BralaVo.Common.Types.IconType.
/// </summary>
public enum IconType
{
    UrlImagePath,
    RelativeImagePath,
    FontAwesome,
    CharacterBox,
    Url,
    Fluent,
    File,
    TypeFile
}
