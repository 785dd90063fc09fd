/*
 * Four parser error kinds; EndOfFile, declared first, is zero.
 */
namespace ExCSS
{
    public enum ParserError
    {
        EndOfFile,

        UnexpectedLineBreak,

        InvalidCharacter,

        UnexpectedCommentToken
    }
}
