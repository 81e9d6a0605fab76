/*
 * Character set choices for files, with explicit int values 0 through 4.
 */
namespace EditorConfig.Core
{
    public enum Charset : int
    {
        Latin1 = 0,
        UTF8 = 1,
        UTF8BOM = 2,
        UTF16BE = 3,
        UTF16LE = 4
    }
}
