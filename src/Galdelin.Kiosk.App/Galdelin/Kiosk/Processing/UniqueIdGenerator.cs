/*
 * Builds payment ids with the terminal number in the upper 32 bits and seconds since a fixed start
 * date in the lower 32 bits, then records each payment id as a kiosk lock through MediatR.
 */
using Galdelin.Kiosk.Common.Interfaces;
using Galdelin.Kiosk.Data.Handlers.Requests.Kiosks;
using Interfaces.Certificates;
using MediatR;

namespace Galdelin.Kiosk.Processing;

public class UniqueIdGenerator : IUniqueIdGenerator
{
    private readonly ITerminalIdAccessor _terminalIdAccessor;
    private readonly IMediator _mediator;

    private uint _maxGeneratedId;
    private readonly DateTime _startDate = new(2008, 1, 1);

    private readonly object _locker = new();

    public UniqueIdGenerator(ITerminalIdAccessor terminalIdAccessor, IMediator mediator)
    {
        _terminalIdAccessor = terminalIdAccessor;
        _mediator = mediator;
    }

    public async Task<long> GeneratePaymentIdAsync(int serviceId, CancellationToken token)
    {
        var uniqueId = GenerateId();

        await _mediator.Send(new InsertKioskLock(uniqueId, serviceId), token);

        return uniqueId;
    }

    public long GenerateId()
    {
        // Throws before taking the lock when no terminal number is known.
        if(_terminalIdAccessor.TerminalId == null)
            throw new ArgumentNullException(nameof(_terminalIdAccessor.TerminalId));

        var _terminalId = _terminalIdAccessor.TerminalId.Value;

        lock (_locker)
        {
            var span = DateTime.Now - _startDate;
            var uniqueId = Convert.ToUInt32(span.TotalSeconds);

            // Within the same second, or after the clock moves back, the last id plus one is used,
            // keeping ids strictly increasing: two calls at second 500 give 500 and 501.
            if (uniqueId > _maxGeneratedId)
            {
                _maxGeneratedId = uniqueId;
            }
            else
            {
                _maxGeneratedId++;
                uniqueId = _maxGeneratedId;
            }

            // Multiplying by 2^32 shifts the terminal number left, so terminal 7 with 100 seconds
            // gives 30064771172.
            return _terminalId * 4_294_967_296L | uniqueId;
        }
    }
}
