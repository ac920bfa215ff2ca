/*
 * Shared labels for the three kinds of message both processes exchange.
 */
namespace Galdelin.Kiosk.Ipc.Consts;

public static class IpcMessageTypes
{
    public const string Request = "Request";
    public const string Response = "Response";
    public const string Event = "Event";
}
