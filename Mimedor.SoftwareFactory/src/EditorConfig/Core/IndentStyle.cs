/*
 * Indentation style, tab or space, with explicit int values 0 and 1.
 */
namespace EditorConfig.Core
{
    public enum IndentStyle : int
    {
        Tab = 0,
        Space = 1
    }
}
