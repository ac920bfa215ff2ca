/*
 * Entry point for fee calculation. It picks the tax-inclusive processor for fixed-price or
 * non-cash payments and the standard one otherwise. Optionally it adds a fixed SMS fee of 1.00 on
 * top. Both processors are shared static instances and keep no per-call fields in the shown code.
 */
using Galdelin.Kiosk.Common.Interfaces.Commissions;
using Galdelin.Kiosk.Data.Enums;
using Galdelin.Kiosk.Data.Model.Services;
using System;
using System.Collections.Generic;
using Utilities.ExtensionHelpers;


namespace Galdelin.Kiosk.Processing.Commissions;

public class CommissionProcessor : ICommissionProcessor
{
    private static readonly CommissionProcessorStandart StandardCommissionProcessor = new();
    private static readonly CommissionProcessorVat VatCommissionProcessor = new();

    public decimal CalculateCommissionByCashSum(int paymentMethod, List<Commission> commissions, 
        DateTime paymentDate, decimal cashSum, bool includeCommissionForSms,
        bool isFixedPrice, bool useLastHighestCommission, out Commission commission)
    {
        var commissionProcessor = GetCommissionProcessor(paymentMethod, isFixedPrice);
        var com = includeCommissionForSms ? GetCommissionForSms() : 0;
        // The SMS fee is taken out of the inserted money before the calculation and added back
        // after, e.g. cash 101 with SMS gives a calculation on 100 plus 1.
        decimal result = commissionProcessor.CommissionByCashSum(commissions, cashSum - com, paymentDate, out commission, useLastHighestCommission);
        return result + com;
    }

    public decimal CalculateCommissionByPaySum(int paymentMethod, List<Commission> commissions,
        DateTime paymentDate, decimal paySum, bool includeCommissionForSms,
        bool isFixedPrice, bool useLastHighestCommission, out Commission commission)
    {
        var commissionProcessor = GetCommissionProcessor(paymentMethod, isFixedPrice);
        var com = includeCommissionForSms ? GetCommissionForSms() : 0;
        // By pay sum the amount is passed as is, and the SMS fee is only added to the result.
        decimal result = commissionProcessor.CommissionByPaySum(commissions, paySum, paymentDate, out commission, useLastHighestCommission);
        return result + com;
    }

    private CommissionProcessorBase GetCommissionProcessor(int paymentMethod, bool isFixedPrice)
    {
        // A fixed price always uses the tax-inclusive rules; otherwise both the method's type and
        // its id must differ from cash.
        if (isFixedPrice
            || (paymentMethod.GeveldeNixMethodType() != PaymentMethodTypes.Cash && paymentMethod != PaymentMethod.Cash.GetId()))
        {
            return VatCommissionProcessor;
        }

        return StandardCommissionProcessor;
    }

    private decimal GetCommissionForSms() => 1.00m;
}
