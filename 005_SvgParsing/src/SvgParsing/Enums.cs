/*
 * Declares five internal enums (SideMode, TokenKind, ValueKind, ParseState, AlignmentMode,
 * Priority being six types in all) whose every member carries an explicit integer, so reordering
 * members leaves their numbers unchanged; each has a zero member, which is what default(T) or an
 * unset field yields.
 */
namespace SvgParsing
{
    internal enum SideMode
    {
        Empty = 0,
        Simple = 1,
        Complex = 2
    }

    /// <summary>
    /// Thirty-two contiguous kinds from 0 to 31, so every value fits in five bits.
    /// </summary>
    internal enum TokenKind
    {
        Token00 = 0,
        Token01 = 1,
        Token02 = 2,
        Token03 = 3,
        Token04 = 4,
        Token05 = 5,
        Token06 = 6,
        Token07 = 7,
        Token08 = 8,
        Token09 = 9,
        Token10 = 10,
        Token11 = 11,
        Token12 = 12,
        Token13 = 13,
        Token14 = 14,
        Token15 = 15,
        Token16 = 16,
        Token17 = 17,
        Token18 = 18,
        Token19 = 19,
        Token20 = 20,
        Token21 = 21,
        Token22 = 22,
        Token23 = 23,
        Token24 = 24,
        Token25 = 25,
        Token26 = 26,
        Token27 = 27,
        Token28 = 28,
        Token29 = 29,
        Token30 = 30,
        Token31 = 31
    }

    /// <summary>
    /// Thirty-four contiguous kinds from 0 to 33; unlike TokenKind, values above 31 need a sixth
    /// bit.
    /// </summary>
    internal enum ValueKind
    {
        Value00 = 0,
        Value01 = 1,
        Value02 = 2,
        Value03 = 3,
        Value04 = 4,
        Value05 = 5,
        Value06 = 6,
        Value07 = 7,
        Value08 = 8,
        Value09 = 9,
        Value10 = 10,
        Value11 = 11,
        Value12 = 12,
        Value13 = 13,
        Value14 = 14,
        Value15 = 15,
        Value16 = 16,
        Value17 = 17,
        Value18 = 18,
        Value19 = 19,
        Value20 = 20,
        Value21 = 21,
        Value22 = 22,
        Value23 = 23,
        Value24 = 24,
        Value25 = 25,
        Value26 = 26,
        Value27 = 27,
        Value28 = 28,
        Value29 = 29,
        Value30 = 30,
        Value31 = 31,
        Value32 = 32,
        Value33 = 33
    }

    /// <summary>
    /// Invalid is -1 rather than zero, so a defaulted ParseState reads as Initial, not Invalid.
    /// </summary>
    internal enum ParseState
    {
        Invalid = -1,
        Initial = 0,
        Running = 1,
        Paused = 2,
        Waiting = 3,
        Pending = 4,
        Done = 5
    }

    internal enum AlignmentMode
    {
        Author = 0,
        User = 1,
        UserAgent = 2
    }

    /// <summary>
    /// Ten levels numbered 0 to 9 in declaration order, so relational operators compare them by
    /// those values.
    /// </summary>
    internal enum Priority
    {
        Level0 = 0,
        Level1 = 1,
        Level2 = 2,
        Level3 = 3,
        Level4 = 4,
        Level5 = 5,
        Level6 = 6,
        Level7 = 7,
        Level8 = 8,
        Level9 = 9
    }
}
