/*
 * Kinds of icon source, ranging from image paths and URLs to font icons and files.
 */
namespace Mimedor.BralaVo.Common.Types
{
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
}
