/*
 * Defines the fixed receipt detail variables that a cash register passes to a payment, each
 * pairing a variable name with its display order, and turns any of them plus a value into a
 * Variable ready for a payment variant.
 */
using Galdelin.Kiosk.Data.Enums;
using Garvifen.BusinessObjects;

namespace Galdelin.Kiosk.Processing.CashDeskGateway;

/// <summary>
/// Імена змінних-реквізитів, у яких каса передає платежу інформацію з чека каси.
/// </summary>
public static class CashDeskDetails
{
    /// <summary>
    /// Sort orders put the receipt number first (1), then the shop address (2), then this one (3).
    /// </summary>
    public static readonly Detail KsoNumber = new("cash_desk_kso_number", 3);
    public static readonly Detail ShopAddress = new("cash_desk_shop_address", 2);
    public static readonly Detail ReceiptNumber = new("cash_desk_receipt_number", 1);

    public sealed class Detail
    {
        public string Name { get; }

        /// <summary>Порядок виведення в чеку (<c>SortOrder</c> реквізиту варіанта).</summary>
        public int SortOrder { get; }

        public Detail(string name, int sortOrder)
        {
            Name = name;
            SortOrder = sortOrder;
        }

        /// <summary>Реквізит зі значенням з чека каси, готовий для підстановки у варіант платежу.</summary>
        public Variable ToVariable(string value) => ToVariable(value, VariableType.String);

        /// <inheritdoc cref="ToVariable(string)"/>
        public Variable ToVariable(string value, VariableType variableType) => new(
            name: Name,
            value: value,
            varType: variableType,
            sortOrder: SortOrder);
    }
}
