/*
 * A card reader that reports a read card, or the read error, and the card's removal.
 */
using System;

namespace Interfaces.Device.Readers
{
    public interface ICardReader
    {
        event EventHandler<CommandResult<CardData>> CardInserted;

        event EventHandler CardRemoved;
    }
}
