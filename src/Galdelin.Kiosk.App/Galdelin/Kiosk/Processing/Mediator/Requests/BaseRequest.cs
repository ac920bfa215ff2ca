/*
 * Holds the KioskCommand for derived requests. It is set only by the constructor, so the
 * parameterless form leaves Command null.
 */
using Garvifen.BusinessObjects.Kiosk;

namespace Galdelin.Kiosk.Processing.Mediator.Requests
{
    public class BaseRequest
    {
        public KioskCommand Command { get; }

        public BaseRequest()
        {
        }

        public BaseRequest(KioskCommand command)
        {
            Command = command;
        }
    }
}
