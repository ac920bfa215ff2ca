/*
 * Key identifiers for text keyboards, valued by declaration order. D0 is 0, D9 is 9 and A is 10,
 * so inserting a member shifts all later values.
 */
namespace Galdelin.Kiosk.App.BlazorApp.Components.Keyboards.TextKeyboards
{
    public enum Key
    {
        D0 = 0,
        D1, D2, D3, D4, D5, D6, D7, D8, D9,
        A, B, C, D, E, F, G, H, I, J, K, L, M,
        N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        OemComma, OemPeriod, OemOpenBrackets, OemCloseBrackets,
        OemSemicolon, OemSemicolonExt, OemQuotes, OemBackslash, OemSlash,
        OemBracketLeft, OemBracketRight, Caret, Slash, Underscore,
    }
}
