/*
 * Fills a kiosk id member from the injected terminal accessor for kiosk lock and payment mappings,
 * ignoring the source object.
 */
using AutoMapper;
using Galdelin.Kiosk.Data.Model.Payments;
using Interfaces.Certificates;
using Garvifen.BusinessObjects.Kiosk;

namespace Galdelin.Kiosk.Data.Mapper.Mapper.Resolvers
{
    public class KioskIdResolver :
        IValueResolver<KioskLock, KioskLosk, int>,
        IValueResolver<Payment, Garvifen.BusinessObjects.Payments.Payment, int?>
    {
        private readonly ITerminalIdAccessor terminalIdAccessor;

        public KioskIdResolver(ITerminalIdAccessor terminalIdAccessor)
        {
            this.terminalIdAccessor = terminalIdAccessor;
        }

        /// <summary>
        /// An unset terminal number makes Value throw InvalidOperationException, so the lock
        /// mapping fails.
        /// </summary>
        public int Resolve(KioskLock source, KioskLosk destination, int destMember, ResolutionContext context)
        {
            return terminalIdAccessor.TerminalId.Value;
        }

        /// <summary>
        /// Here an unset terminal number simply leaves the payment's kiosk id null.
        /// </summary>
        public int? Resolve(Payment source, Garvifen.BusinessObjects.Payments.Payment destination, int? destMember, ResolutionContext context)
        {
            return terminalIdAccessor.TerminalId;
        }
    }
}
