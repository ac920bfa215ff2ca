/*
 * Turns text into Base64 of its UTF-8 bytes and back; the URL-safe pair wraps these, swapping '+'
 * and '/' for '-' and '_' and dropping or restoring '=' padding.
 */
namespace Utilities.Base64Helper;
public static class Base64Helper
{ 
    private static readonly char[] _padding = { '=' };
    public static string Base64URLEncode(this string text) =>
           Base64Encode(text).TrimEnd(_padding).Replace('+', '-').Replace('/', '_');
    
    public static string Base64URLDecode(this string base64Text)
    {
        var codedString = base64Text.Replace('_', '/').Replace('-', '+');

        // Restores the stripped padding: "a" encodes to "YQ", which has length 2, so "==" is
        // added; a remainder of 1 is left as is for the decoder to reject.
        switch (codedString.Length % 4)
        {
            case 2: codedString += "=="; break;
            case 3: codedString += "="; break;
        }


        return Base64Decode(codedString);
    }

    public static string Base64Encode(this string text)
    {
        var textBytes = System.Text.Encoding.UTF8.GetBytes(text);
        return System.Convert.ToBase64String(textBytes);
    }

    public static string Base64Decode(this string base64Text)
    {
        byte[] textBytes = System.Convert.FromBase64String(base64Text);
        return System.Text.Encoding.UTF8.GetString(textBytes);
    }
}
