/*
 * One event of a poll reply, for drivers whose single poll can report several: the state it maps
 * to and the data that came with it (a channel, a reject reason, event args), if any. The poll loop
 * may overwrite the state of the first event with the state it settles on.
 */
using Interfaces.CashValidator.Enums;

namespace Interfaces.CashValidator.Objects
{
    public class PollResponse
    {
        public PollResponse(ValidatorState validatorState, object data = null)
        {
            ValidatorState = validatorState;
            Data = data;
        }

        public ValidatorState ValidatorState { get; set; }

        public object Data { get; }
    }
}
