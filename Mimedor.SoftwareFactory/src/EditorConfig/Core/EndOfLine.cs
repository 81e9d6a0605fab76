/*
 * Line ending styles LF, CR and CRLF, with explicit int values 0 to 2.
 */
namespace EditorConfig.Core
{
    public enum EndOfLine : int
    {
        LF = 0,
        CR = 1,
        CRLF = 2
    }
}
