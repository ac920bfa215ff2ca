/*
 * One message shape for both directions: Type, Command name, optional string payload.
 */
namespace Galdelin.Kiosk.Ipc.Data;

public record IpcMessage(string Type, string Command, string Data);
