/*
 * Published after the kiosk's stored services, users, languages, playlist, ads or kiosk
 * properties were replaced from the server, so that caches built from them are rebuilt.
 */
using MediatR;

namespace Galdelin.Kiosk.Common.Notifications
{
    public class ServicesUpdated : INotification
    {
    }

    public class UsersUpdated : INotification
    {
    }

    public class LanguagesUpdated : INotification
    {
    }

    public class PlayListUpdated : INotification
    {
    }

    public class AdsUpdated : INotification
    {
    }

    public class KioskPropertiesUpdated : INotification
    {
    }
}
