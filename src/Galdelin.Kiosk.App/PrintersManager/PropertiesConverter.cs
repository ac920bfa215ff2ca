/*
 * Turns the attribute values of a receipt template's font tag into printer settings: the font name
 * ("a", "b" or a number) into the ESC M font number, and the align value into an AlignType.
 */
using Interfaces.Printers.Enum;

namespace PrintersManager
{
    public static class PropertiesConverter
    {
        /// <summary>
        /// "a" is font 0 and "b" font 1, in either case; a number is taken as it is, anything else
        /// is font 0.
        /// </summary>
        public static int ToFont(string value)
        {
            switch (value?.Trim().ToLower())
            {
                case "b":
                    return 1;
                case "a":
                    return 0;
                default:
                    return int.TryParse(value, out var font) ? font : 0;
            }
        }

        /// <summary>
        /// "center" (or "centre") and "right" in any case; every other value aligns left.
        /// </summary>
        public static AlignType ToAlignType(string value)
        {
            switch (value?.Trim().ToLower())
            {
                case "center":
                case "centre":
                    return AlignType.Center;
                case "right":
                    return AlignType.Right;
                default:
                    return AlignType.Left;
            }
        }
    }
}
