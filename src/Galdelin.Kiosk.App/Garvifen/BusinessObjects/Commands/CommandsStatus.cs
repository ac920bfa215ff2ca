/*
 * Bit flags that record which update steps failed, with 0 meaning all succeeded. Flags combine
 * with OR, e.g. software and services failures give 2 | 16 = 18.
 */
namespace Garvifen.BusinessObjects.Commands
{
    using System;

    /// <summary>
    /// Прогресс команды, которая уже выполнилась
    /// </summary>
    [Flags]
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Usage", "CA2217:DoNotMarkEnumsWithFlags", Justification = "<Pending>")]
    public enum CommandsStatus
    {
        AllSuccessful = 0x0,

        UpdateSoftwareError = 1 << 1,

        UpdateServicesError = 1 << 4,

        UpdateUsersError = 1 << 5,

        UpdateTerminalPropertysError = 1 << 6,

        UpdatePlaylistError = 1 << 7,
  
        UpdateLanguagesError = 1 << 12
    }
}
