/*
 * Caches payment method types from the database in a dictionary keyed by `PayMethodId`. The cache
 * is loaded in the constructor and rebuilt by `RefreshMappingData`. Looking up an unknown id
 * returns null.
 */
using System.Collections.Generic;
using Galdelin.Kiosk.Common.Interfaces.ClientService;
using Galdelin.Kiosk.Data.Model.Payments;
using Interfaces.DB;
using Utilities.ExtensionHelpers;

namespace Galdelin.Kiosk.Processing.ClienveldeNixs;

public class PaymentMethodTypeManager : IPaymentMethodTypeProvider, IPaymentMethodTypeManager
{
    private readonly IDBPaymentMethodManager _dBPaymentMethodManager;
    private Dictionary<int, PaymentMethodType> _paymentMethodMapper;

    public PaymentMethodTypeManager(IDBPaymentMethodManager dBPaymentMethodManager)
    {
        _dBPaymentMethodManager = dBPaymentMethodManager;
        RefreshMappingData();
    }

    public PaymentMethodType GeveldeNixMethodType(int payMethodId)
    {
        if (!_paymentMethodMapper.ContainsKey(payMethodId))
        {
            return null;
        }

        return _paymentMethodMapper[payMethodId];
    }

    public void RefreshMappingData()
    {
        var paymentMethodTypes = _dBPaymentMethodManager.GeveldeNixMethodTypes();
        // A new dictionary replaces the old one instead of clearing it, so ids removed from the
        // database disappear too.
        _paymentMethodMapper = new Dictionary<int, PaymentMethodType>();
        // If two types share an id, the later one overwrites the earlier.
        paymentMethodTypes.Foreach(i => { _paymentMethodMapper[i.PayMethodId] = i; });
    }
}
