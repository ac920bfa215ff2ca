/*
 * Declares the contract for a banknote validator that may also pay notes out. Each device
 * condition is published as an event and paired with an On method taking the same args; most
 * conditions also have an On...Callback that takes one object. Open, Close, Reset, Enable and
 * Disable drive the device, and Poll reads its ValidatorState. The bill table methods map indexes,
 * denominations and currencies to BillInfo. Payout, float and empty calls report through a bool
 * and a PayoutAmountErrorCode, and their currency defaults to ValidatorCurrency.UAH.
 */
using System;
using System.Collections.Generic;
using Interfaces.CashValidator.Enums;
using Interfaces.CashValidator.Events;
using Interfaces.CashValidator.Objects;
using Garvifen.BusinessObjects;

namespace Interfaces.CashValidator
{
	/// <summary>
	/// Adds events, device state and cash operations on top of IBaseCashValidator.
	/// </summary>
	public interface ICashValidator : IBaseCashValidator
	{
		#region Events

		/// <summary>
		/// Events typed as plain EventHandler carry only EventArgs; the others carry the args type
		/// they name, and the matching On method below takes that same type.
		/// </summary>
		event EventHandler<PowerUpEventArgs> PowerUp;
		event EventHandler Initializing;
		event EventHandler Idling;
		event EventHandler AcceptingBill;
		event EventHandler StackingBill;
		event EventHandler ReturningBill;
		event EventHandler HoldingBill;
		event EventHandler Disabled;
		event EventHandler<BusyEventArgs> Busy;
		event EventHandler<RejectingBillEventArgs> RejectingBill;
		event EventHandler CassetteFull;
		event EventHandler CassetteRemoved;
		event EventHandler<BillJammedEventArgs> BillJammed;
		event EventHandler Cheated;
		event EventHandler Pause;
		event EventHandler<FailureEventArgs> Failure;
		event EventHandler<EscrowBillEventArgs> EscrowBill;
		event EventHandler<BillStackedEventArgs> BillStacked;
		event EventHandler BillReturned;
		event EventHandler<ValidatorErrorEventArgs> ValidatorError;
		/// <summary>
		/// BillDispensed, BillDispensing, Floated, Floating, the smart-empty, reset, hopper-jam and
		/// halt events all share DispensingBillEventArgs, so one handler method can serve several
		/// of them.
		/// </summary>
		event EventHandler<DispensingBillEventArgs> BillDispensed;
		event EventHandler<DispensingBillEventArgs> BillDispensing;
		event EventHandler<DispensingBillEventArgs> Floated;
		event EventHandler<DispensingBillEventArgs> Floating;
		event EventHandler Emptying;
		event EventHandler Emptied;
		event EventHandler<DispensingBillEventArgs> SmartEmptying;
		event EventHandler<DispensingBillEventArgs> SmartEmptied;
		/// <summary>
		/// IncompleteFloat and IncompletePayout share IncompleteEventArgs.
		/// </summary>
		event EventHandler<IncompleteEventArgs> IncompleteFloat;
		event EventHandler<IncompleteEventArgs> IncompletePayout;
		event EventHandler<NoteHeldInBezelEventArgs> NoteHeldInBezel;
		event EventHandler NoteStored;
		event EventHandler JamRecovery;
		event EventHandler<ErrorDuringPayoutEventArgs> ErrorDuringPayout;
		event EventHandler<DispensingBillEventArgs> NoteIntoStoreAtReset;
		event EventHandler<DispensingBillEventArgs> NoteIntoStackerAtReset;
		event EventHandler<DispensingBillEventArgs> NoteDispensedAtReset;
		event EventHandler<BillTransferedToStackerEventArgs> BillTransferedToStacker;
		event EventHandler OnResetedEvent;
		event EventHandler<DispensingBillEventArgs> HopperJammed;
		event EventHandler<DispensingBillEventArgs> PayoutHalted;
		event EventHandler<VlaidatorBlockedEventArgs> VlaidatorBlocked;

		#endregion Events

		// properties
		string PartNumber { get; }

		string SerialNumber { get; }

		string ExtraParams { get; }

		/// <summary>
		/// Unlike PartNumber and SerialNumber, AssetNumber comes back as raw bytes.
		/// </summary>
		byte[] AssetNumber { get; }

		ValidatorState CurrentState { get; }

		int MaxBillIndex { get; }

		bool IsOpen { get; }

		// payout device
		bool IsPayout { get; }

		int PayoutChannels { get; }

		Validators ValidatorType { get; }

		string PortName { get; set; }

		// additionally	states
		bool InHoldingState { get; }

		ValidatorBNFState BNFState { get; }

		bool HasBNF { get; }

		bool IsBlocked { get; }

		/// <summary>
		/// Being nullable, it can hold no state at all, which is distinct from
		/// ValidatorState.Undefined (0); with PortName it is one of only two settable properties
		/// here.
		/// </summary>
		ValidatorState? BlockedState { get; set; }

		string DispalayInfo { get; }

		void OnPowerUp(PowerUpEventArgs e);

		void OnInitializing();

		void OnIdling();

		void OnAcceptingBill();

		void OnStackingBill();

		void OnReturningBill();

		void OnHoldingBill();

		void OnDisabled();

		void OnBusy(BusyEventArgs e);

		void OnRejectingBill(RejectingBillEventArgs e);

		void OnCassetteFull();

		void OnCassetteRemoved();

		void OnBillJammed(BillJammedEventArgs e);

		void OnCheated();

		void OnPause();

		void OnFailure(FailureEventArgs e);

		void OnEscrowBill(EscrowBillEventArgs e);

		void OnBillStacked(BillStackedEventArgs e);

		void OnBillReturned();

		void OnValidatorError(ValidatorErrorEventArgs e);

		void OnBillDispensed(DispensingBillEventArgs e);

		void OnBillDispensing(DispensingBillEventArgs e);

		void OnFloating(DispensingBillEventArgs e);

		void OnFloated(DispensingBillEventArgs e);

		void OnEmptying();

		void OnEmptied();

		void OnSmartEmptying(DispensingBillEventArgs e);

		void OnSmartEmptied(DispensingBillEventArgs e);

		void OnHopperJammed(DispensingBillEventArgs e);

		void OnIncompleteFloat(IncompleteEventArgs e);

		void OnIncompletePayout(IncompleteEventArgs e);

		void OnNoteHeldInBezel(NoteHeldInBezelEventArgs e);

		void OnNoteStored();

		void OnJamRecovery();

		void OnErrorDuringPayout(ErrorDuringPayoutEventArgs e);

		void OnNoteIntoStoreAtReset(DispensingBillEventArgs e);

		void OnNoteIntoStackerAtReset(DispensingBillEventArgs e);

		void OnNoteDispensedAtReset(DispensingBillEventArgs e);

		// validator behavior
		void OnBillDispensedCallback(object arg);

		void OnFloatingCallback(object arg);

		void OnFloatedCallback(object arg);

		void OnHopperJammedCallback(object arg);

		void OnIncompleteFloatCallback(object arg);

		void OnIncompletePatoutCallback(object arg);

		void OnNoteHeldInBezelCallback(object arg);

		void OnNoteStoredCallback(object arg);

		void OnPowerUpCallback(object arg);

		void OnInitializingCallback(object arg);

		void OnIdlingCallback(object arg);

		void OnAcceptingBillCallback(object arg);

		void OnStackingBillCallback(object arg);

		void OnReturningBillCallback(object arg);

		void OnHoldingBillCallback(object arg);

		void OnDisabledCallback(object arg);

		void OnBusyCallback(object arg);

		void OnRejectingBillCallback(object arg);

		void OnCassetteFullCallback(object arg);

		void OnCassetteRemovedCallback(object arg);

		void OnBillJammedCallback(object arg);

		void OnCheatedCallback(object arg);

		void OnPauseCallback(object arg);

		void OnFailureCallback(object arg);

		void OnEscrowBillCallback(object arg);

		void OnBillStackedCallback(object arg);

		void OnBillReturnedCallback(object arg);

		void OnValidatorErrorCallback(object arg);

		void OnNoteDispensedAtResetCallback(object arg);

		void OnNoteIntoStackerAtResetCallback(object arg);

		void OnNoteIntoStoreAtResetCallback(object arg);

		void OnErrorDuringPayoutCallback(object arg);

		void OnJamRecoveryCallback(object arg);

		void OnEmptyingCallback(object arg);

		void OnEmptiedCallback(object arg);

		void OnSmartEmptiedCallback(object arg);

		void OnBillDispensingCallback(object arg);

		void Open();

		void Close();

		void Reset();

		void Disable();

		void Enable(bool bEscrow);

		void HoldBill();

		bool IsBillSupported(int index);

		BillInfo GetBillInfo(int index);

		/// <summary>
		/// This overload and GetBillIndex key a bill by ulong denomination plus currency, while
		/// GetBillInfo(int) and IsBillSupported key it by index.
		/// </summary>
		BillInfo GetBillInfo(ulong ulDenom, ValidatorCurrency validatorCurrency);

		string GetRejectCodeDescr(ValidatorRejectCode code);

		string GetFailureCodeDescr(ValidatorFailureCode code);
		int GetBillIndex(ulong ulDenom, ValidatorCurrency validatorCurrency);
		/// <summary>
		/// The currency is looked up from a char array country code.
		/// </summary>
		ValidatorCurrency GetCurrency(char[] countryCode);

		/// <summary>
		/// Both Poll overloads return through ref parameters, so the caller's variables hold the
		/// results after the call.
		/// </summary>
		void Poll(ref ValidatorState validatorState, ref byte data);

		/// <summary>
		/// This form also fills a List&lt;PollResponse&gt;, so one poll can report several
		/// responses along with an untyped data object.
		/// </summary>
		void Poll(ref ValidatorState validatorState, ref object data, ref List<PollResponse> states);

		void Detect();

		bool Identify();

		void InitializeBillTable();

		void UpdateBillTable();

		string GetDatasetVersion();

		bool EnablePayout();

		bool DisablePayout();

		void DisplayOn();

		void DisplayOff();

		/// <summary>
		/// Each colour channel is a byte, 0 to 255; set defaults to false.
		/// </summary>
		void ConfigureBezel(byte red, byte green, byte blue, bool set = false);

		/// <summary>
		/// The note-level, routing, payout and float calls all default currency to UAH (1), not UNK
		/// (0).
		/// </summary>
		int GetNoteAmount(int denom, ValidatorCurrency currency = ValidatorCurrency.UAH);

		void SetRouting(int denom, bool set, ValidatorCurrency currency = ValidatorCurrency.UAH);

		bool GetRouting(int denom, ValidatorCurrency currency = ValidatorCurrency.UAH);

		/// <summary>
		/// Payout and float calls return a bool plus a PayoutAmountErrorCode out value, and
		/// isRealPay defaults to false.
		/// </summary>
		bool PayoutAmount(int sum, out PayoutAmountErrorCode errorCode, bool isRealPay = false, ValidatorCurrency currency = ValidatorCurrency.UAH);

		bool PayoutByDenomination(Dictionary<int, int> denominations, out PayoutAmountErrorCode errorCode, bool isRealPay = false, ValidatorCurrency currency = ValidatorCurrency.UAH);

		/// <summary>
		/// FloatAmount alone takes minPayout in addition to the sum.
		/// </summary>
		bool FloatAmount(int sum, int minPayout, out PayoutAmountErrorCode errorCode, bool isRealPay = false, ValidatorCurrency currency = ValidatorCurrency.UAH);

		/// <summary>
		/// Denomination maps use the same Dictionary&lt;int, int&gt; shape that GetAllLevelsNote
		/// returns.
		/// </summary>
		bool FloatByDenomination(Dictionary<int, int> denominations, out PayoutAmountErrorCode errorCode, bool isRealPay = false, ValidatorCurrency currency = ValidatorCurrency.UAH);

		Dictionary<int, int> GetAllLevelsNote();

		bool EmptyAll();

		bool SmartEmpty();

		bool HaltPayout();

		/// <summary>
		/// Returns the same List&lt;BillsInfo&gt; type as IDBCassetteManager.GetCassetteBillsInfo.
		/// </summary>
		List<BillsInfo> CashboxPayoutOperationData();

		bool ReInitialization();

		void OnBillTransferedToStackerCllback(object arg);

		void OnVlaidatorBlockedCallback(object arg);

		void OnVlaidatorBlocked();

		bool UnlockValidator();
	}
}
