/*
 * Declares restart options with explicit, non-sequential values, where Suspend, Hibernate and
 * ProcessRestart are negative. It also declares the Win32 privilege structures, packed byte-tight, in which
 * TOKEN_PRIVILEGES holds exactly one privilege.
 */
using System.Management;
using System.Runtime.InteropServices;

namespace Utilities;

public enum RestartOptions
{
    LogOff = 0,
    PowerOff = 8,
    Reboot = 2,
    ShutDown = 1,
    Suspend = -1,
    Hibernate = -2,

    // Added for the names the callers use: another name of ShutDown, and a restart of the kiosk
    // process alone (the operating system keeps running).
    Shutdown = ShutDown,
    ProcessRestart = -3
}

// Структури Windows API
[StructLayout(LayoutKind.Sequential, Pack = 1)]
internal struct TOKEN_PRIVILEGES
{
    public int PrivilegeCount;
    public LUID_AND_ATTRIBUTES Privileges;
}

[StructLayout(LayoutKind.Sequential, Pack = 1)]
internal struct LUID
{
    public int LowPart;
    public int HighPart;
}

[StructLayout(LayoutKind.Sequential, Pack = 1)]
internal struct LUID_AND_ATTRIBUTES
{
    public LUID pLuid;
    public int Attributes;
}
