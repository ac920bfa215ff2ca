/*
 * Provides an acceptor that does no device I/O, for running the kiosk without banknote hardware.
 * Its identity properties return fixed values. Its state-changing methods only update a private
 * state field and raise the base class events, so subscribers see the usual event sequence. Its
 * lookup and table methods return defaults, and its polling and table methods do nothing.
 */
using Garvifen.Terminal.Devices.Validators;
using Interfaces.CashValidator;
using Interfaces.CashValidator.Enums;
using Interfaces.CashValidator.Events;
using Galdelin.Kiosk.Interfaces.Exceptions;

namespace Garvifen.Terminal.Devices.Validators.CashValidator
{
    using Validators = global::Interfaces.CashValidator.Enums.Validators;

    /// <summary>
    /// Null - приемник. Используется для работы без приемника.
    /// </summary>
    public class NullValidator : BaseValidator
    {
        /// <summary>
        /// Starts at the default ValidatorState value and changes only through Disable, Enable, the
        /// On… overrides and the bill methods below.
        /// </summary>
        private ValidatorState _currentState;
        /// <summary>
        /// Only ever assigned 0, so every BillStacked event this class raises carries a zero
        /// amount.
        /// </summary>
        private ulong _currentBill;

        #region IValidator Members

        public NullValidator()
        {            
        }

        public override string PartNumber
        {
            get { return "NullValidator v1.0"; }
        }

        public override string SerialNumber
        {
            get { return "1.0.0.1"; }
        }

        public override string PortName
        {
            get { return "NullPort"; }
            set { }
        }

        public override byte[] AssetNumber
        {
            // Returns a new empty array on every call, never null.
            get { return new byte[] { }; }
        }

        public override ValidatorState CurrentState
        {
            get { return _currentState; }
        }

        public override int MaxBillIndex
        {
            get { return 0; }
        }

        public override bool IsOpen
        {
            // Reports open even before Open has been called.
            get { return true; }
        }

        public override Validators ValidatorType
        {
            // Reports both flags at once, so a check for the SmartPayout bit against this value
            // succeeds as well as a check for Null.
            get { return Validators.SmartPayout | Validators.Null; }
        }

        public override void Open()
        {
            // Raises initializing and then disabled through the base class. Neither call is
            // overridden here, so _currentState is left unchanged.
            OnInitializing();
            OnDisabled();
        }

        public override void Reset()
        {
        }

        public override void Disable()
        {
            // Clears the bill before raising the event, so handlers see the disabled state and a
            // zero bill.
            _currentState = ValidatorState.ValidatorDisabled;
            _currentBill = 0;

            OnDisabled();
        }

        public override void Enable(bool bEscrow)
        {
            // The escrow flag is ignored, and enabling only moves the state to idling.
            OnIdling();
        }

        public override void OnIdling()
        {
            _currentState = ValidatorState.ValidatorIdling;
            base.OnIdling();
        }

        public override void OnBusy(BusyEventArgs e)
        {
            _currentState = ValidatorState.ValidatorBusy;
            base.OnBusy(e);
        }

        public override void OnAcceptingBill()
        {
            _currentState = ValidatorState.AcceptingBill;
            base.OnAcceptingBill();
        }

        public override void OnEscrowBill(EscrowBillEventArgs e)
        {
            _currentState = ValidatorState.EscrowPosition;
            base.OnEscrowBill(e);
        }

        public override void OnStackingBill()
        {
            _currentState = ValidatorState.StackingBill;
            base.OnStackingBill();
        }

        public override void StackBill()
        {
            // The stacking state is set and raised first, then the state becomes BillStacked
            // before the stacked event fires, so handlers read BillStacked.
            OnStackingBill();

            _currentState = ValidatorState.BillStacked;
            OnBillStacked(new BillStackedEventArgs(_currentBill, ValidatorCurrency.Rub, Galdelin.Kiosk.Data.Enums.BillType.BankNote, false));
        }

        public override void ReturnBill()
        {
            _currentState = ValidatorState.ReturningBill;
            OnReturningBill();
        }

        public override void HoldBill()
        {
            _currentState = ValidatorState.HoldingBill;
            OnHoldingBill();
        }

        public override bool IsBillSupported(int index)
        {
            // Accepts any index, even though MaxBillIndex is 0.
            return true;
        }

        public override BillInfo GetBillInfo(int index)
        {
            // Both overloads return a fresh default BillInfo whatever is asked for.
            return new BillInfo();
        }

        public override BillInfo GetBillInfo(ulong ulDenom, ValidatorCurrency validatorCurrency)
        {
            return new BillInfo();
        }

        public override string GetRejectCodeDescr(ValidatorRejectCode code)
        {
            return "Unknown error";
        }

        public override string GetFailureCodeDescr(ValidatorFailureCode code)
        {
            return "Unknown error";
        }

        public override int GetBillIndex(ulong ulDenom, ValidatorCurrency validatorCurrency)
        {            
            // Every denomination and currency maps to index 0.
            return 0;
        }

        public override ValidatorCurrency GetCurrency(char[] countryCode)
        {
            return ValidatorCurrency.Rub;
        }

        #endregion

        #region Protected members

        /// <summary>
        /// Leaves both ref arguments exactly as the caller passed them.
        /// </summary>
        public override void Poll(ref ValidatorState validatorState, ref byte data)
        {            
        }

        #endregion

        public override void Detect()
        {            
        }

        public override bool Identify()
        {
            // Identification always succeeds without any device exchange.
            return true;
        }

        #region Unsafe members

        public override void InitializeBillTable()
        {            
        }

        public override void UpdateBillTable()
        {        
        }

        #endregion
    }
}
