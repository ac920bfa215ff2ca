/*
 * Kinds of destination address that query results can be sent to.
 */
namespace Galdelin.Kiosk.Processing;

public enum UrlType
{
    Unknown = 0,
    Mail = 1,
    Ftp = 2,
}
