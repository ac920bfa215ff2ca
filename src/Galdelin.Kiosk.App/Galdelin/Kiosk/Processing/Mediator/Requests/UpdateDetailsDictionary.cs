/*
 * Two constructors: with a KioskCommand, or without one, in which case the inherited Command stays
 * null.
 */
using MediatR;
using Garvifen.BusinessObjects.Kiosk;

namespace Galdelin.Kiosk.Processing.Mediator.Requests
{
    public class UpdateDetailsDictionary : BaseRequest, IRequest<Unit>
    {
        #region Constructors
        public UpdateDetailsDictionary(KioskCommand command) : base(command)
        {
        }

        public UpdateDetailsDictionary()
        {
        }

        #endregion
    }
}
