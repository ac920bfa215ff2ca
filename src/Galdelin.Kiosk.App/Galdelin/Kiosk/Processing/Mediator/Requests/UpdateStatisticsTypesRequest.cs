/*
 * A BaseRequest subtype with a parameterless constructor besides the command one; built that way,
 * it carries a null Command.
 */
using MediatR;
using Garvifen.BusinessObjects.Kiosk;

namespace Galdelin.Kiosk.Processing.Mediator.Requests
{
    public class UpdateStatisticsTypesRequest : BaseRequest, IRequest<Unit>
    {
        #region Constructors
        public UpdateStatisticsTypesRequest(KioskCommand command) : base(command)
        {
        }

        public UpdateStatisticsTypesRequest()
        {
        }

        #endregion

    }
}
