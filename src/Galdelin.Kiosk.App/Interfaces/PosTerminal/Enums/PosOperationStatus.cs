/*
 * Card terminal progress codes shown on screen during a payment, from card read through
 * authorization and PIN entry, plus an internal list of card issuers.
 */
namespace Interfaces.PosTerminal.Enums
{
    internal enum CardIssuer { Visa, MasterCard, Other }

    public enum PosOperationStatus
    {
        /// <summary>
        /// None is 0 and the rest follow in order, so CardWasRead is 1 and PinInputKeyPressed is
        /// 14.
        /// </summary>
        None = 0,
        CardWasRead, // SHOW: карта прочитана
        UsedAChipCard, //SHOW: используется карта с микросхемой
        AuthorizationInProgress, //SHOW: в процессе авторизации
        WaitingForCashierAction, //SHOW: ждем кассира
        PrintingReceipt, //SHOW: печатаем квитанцию
        PinEntryIsNeeded, //SHOW: нужно ввести пин код
        CardWasRemoved, //SHOW: карта удалена
        EMVmultiAids, //SHOW: поддерживаются карты нескольких режимов оплаты
        WaitingForCard, //SHOW: ожидайте карту
        InProgress, //SHOW: операция в процессе
        CorrectTransaction, //SHOW: Транзакция корректна
        PinInputWaitKey, //SHOW: шифровалка пин ожидает ввод пин кода
        PinInputBackspacePressed, //SHOW: пин код --
        PinInputKeyPressed //SHOW: пин код ++
    }
}
