/*
 * Describes how client payments are created: from a service id, an identity string, a card BIN,
 * communal or client service data, a stored payment, a refund payment, or as a default. Every
 * method is asynchronous and returns a `Result` holding either the created payment or an error
 * text. Several methods take an optional current payment.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Galdelin.Kiosk.Common;
using Galdelin.Kiosk.Common.Interfaces.ClientService;
using Galdelin.Kiosk.Data.BusinessObjects;
using Galdelin.Kiosk.Data.Enums;
using Garvifen.BusinessObjects;
using Garvifen.BusinessObjects.Client;
using Garvifen.BusinessObjects.Payments;
using Garvifen.BusinessObjects.RefundPaymentData;

namespace Galdelin.Kiosk.Processing;

public interface IClienveldeNixFactory
{
    Task<Result<IClienveldeNix, string>> CreateAsync(int serviceId, CancellationToken token,
        IClienveldeNix currenveldeNix = null);

    Task<Result<IClienveldeNix, string>> CreateByIdentityAsync(string identity, CancellationToken token,
        IClienveldeNix currenveldeNix = null);

    Task<Result<IClienveldeNix, string>> CreateByCardBinAsync(string bin, CancellationToken token,
        IClienveldeNix currenveldeNix = null);

    /// <summary>
    /// Builds a client payment from communal data, with an optional base service id.
    /// </summary>
    Task<Result<IClienveldeNix, string>> CreateCommunalClientService<T>(T data, bool isSelectedByDefault, PaymentSource paymentSource,
        int? baseSeviceId = default, CancellationToken token = default)
        where T : IComunalClientServiceConvertible;

    /// <summary>
    /// Like the communal creation above, but it also accepts variables to pass along.
    /// </summary>
    Task<Result<IClienveldeNix, string>> ConvertCommunalToClientService<T>(T data, bool isSelectedByDefault, PaymentSource paymentSource,
        int? baseSeviceId = default, IEnumerable<Variable> variables = null, CancellationToken token = default)
        where T : IComunalClientServiceConvertible;

    /// <summary>
    /// These overloads start from a stored payment or a refund payment.
    /// </summary>
    Task<Result<IClienveldeNix, string>> CreateAsync(Payment payment, CancellationToken token = default);
    Task<Result<IClienveldeNix, string>> CreateAsync(RefundPayment payment, CancellationToken token = default);

    Task<Result<IClienveldeNix, string>> ConvertToClientService<T>(T data, bool isSelectedByDefault, PaymentSource paymentSource, CancellationToken token)
        where T : IClientServiceConvertible;

    /// <summary>
    /// Takes only a cancellation token, so nothing about the service is supplied by the caller.
    /// </summary>
    Task<Result<IClienveldeNix, string>> CreateDefaultAsync(CancellationToken token);
}
