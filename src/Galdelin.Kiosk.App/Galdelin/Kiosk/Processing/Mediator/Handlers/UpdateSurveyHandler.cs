/*
 * Handles the update-survey request by always throwing, so the caller gets an exception and
 * nothing is updated.
 */
using Galdelin.Kiosk.Processing.Mediator.Requests;
using MediatR;
using Microsoft.Extensions.Logging;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Galdelin.Kiosk.Processing.Mediator.Handlers;

public class UpdateSurveyHandler : IRequestHandler<UpdateSurveyRequest>
{
    public Task<Unit> Handle(UpdateSurveyRequest request, CancellationToken cancellationToken)
    {
        throw new Exception("Обновление списка вопросов не реализовано.");
    }
}
