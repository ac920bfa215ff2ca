/*
 * Builds ClienveldeNix objects for IClienveldeNixFactory and returns every failure as a string
 * inside Result instead of throwing. Services are looked up through MediatR requests by id, card
 * BIN or identity. Every path ends in CraateClienveldeNix, so each payment gets the same injected
 * mapper, logger, details manager, dictionary and providers. Service-based creation checks the
 * entry page and expiry before it generates a payment id. The conversion paths take limits,
 * commission overrides and fixed prices from incoming variables, and communal conversion builds on
 * them and then appends selected source variables.
 */
using AutoMapper;
using Interfaces;
using Interfaces.DB;
using MediatR;
using Microsoft.Extensions.Logging;
using Garvifen.BusinessObjects;
using Garvifen.BusinessObjects.Client;
using Garvifen.BusinessObjects.KioskApi.Data.Receipt;
using Garvifen.BusinessObjects.Payments;
using Garvifen.BusinessObjects.RefundPaymentData;
using Galdelin.Kiosk.CommonExtentions;
using Galdelin.Kiosk.CommonExtentions.ExtensionHelpers;
using Galdelin.Kiosk.Common;
using Galdelin.Kiosk.Common.Interfaces;
using Galdelin.Kiosk.Common.Interfaces.ClientService;
using Galdelin.Kiosk.Common.Interfaces.Providers;
using Galdelin.Kiosk.Data.BusinessObjects;
using Galdelin.Kiosk.Data.Enums;
using Galdelin.Kiosk.Data.Handlers.Requests.Services;
using Galdelin.Kiosk.Data.Model.Services;
using Galdelin.Kiosk.Interfaces;
using Galdelin.Kiosk.Interfaces.Providers;
using Utilities.ExtensionHelpers;

namespace Galdelin.Kiosk.Processing;

/// <summary>
/// Keeps no per-payment state: the fields are assigned only in the constructor and are shared by
/// every payment it creates.
/// </summary>
public class ClienveldeNixFactory : IClienveldeNixFactory
{
	private readonly IUniqueIdGenerator _uniqueIdGenerator;
	private readonly IMediator _mediator;
	private readonly IMapper _mapper;
	private readonly ILogger<ClienveldeNixFactory> _logger;
	private readonly IDBDetailsManager _detailsManager;
	private readonly IServiceDictionary _serviceDictionary;
	private readonly IServicePageImplementationChecker _servicePageImplementationChecker;
	private readonly IKioskPropertyProvider _kioskPropertyProvider;
	private readonly IPaymentTimeProvider _paymentTimeProvider;

	public ClienveldeNixFactory(
		IUniqueIdGenerator uniqueIdGenerator,
		IMediator mediator,
		IMapper mapper,
		ILogger<ClienveldeNixFactory> logger,
		IDBDetailsManager detailsManager,
		IServiceDictionary serviceDictionary,
		IServicePageImplementationChecker servicePageImplementationChecker,
		IKioskPropertyProvider kioskPropertyProvider,
		IPaymentTimeProvider paymentTimeProvider)
	{
		_uniqueIdGenerator = uniqueIdGenerator;
		_mediator = mediator;
		_mapper = mapper;
		_logger = logger;
		_detailsManager = detailsManager;
		_serviceDictionary = serviceDictionary;
		_servicePageImplementationChecker = servicePageImplementationChecker;
		_kioskPropertyProvider = kioskPropertyProvider;
		_paymentTimeProvider = paymentTimeProvider;
	}

	/// <summary>
	/// Makes a placeholder with payment id 0 and an empty Service, with no lookup, and awaits
	/// RefreshState before returning it.
	/// </summary>
	public async Task<Result<IClienveldeNix, string>> CreateDefaultAsync(CancellationToken token)
	{
		ClienveldeNix clienveldeNix = this.CraateClienveldeNix(0L, new Service());

		await clienveldeNix.RefreshState().ConfigureAwait(true);

		return clienveldeNix;
	}

	public async Task<Result<IClienveldeNix, string>> CreateAsync(Payment payment, CancellationToken token = default)
	{
		// A failed lookup does not stop the rebuild: a blank Service is used instead, so the
		// stored sums and receipt can still be restored.
		Service? service = await _mediator.Send(new GetServiceById(payment.ServiceID), token);

		Service serviceOrBlank = service ?? new Service();
		ClienveldeNix clienveldeNix = this.CraateClienveldeNix(payment.PayID, serviceOrBlank);

		// The receipt is attached only when stored text exists, and print permission is taken from
		// the stored payment.
		if (!string.IsNullOrEmpty(payment.Receipt))
		{
			clienveldeNix.SetReceipt(new PaymentReceipt
			{
				PayId = payment.PayID,
				Receipt = payment.Receipt,
				AllowPrint = payment.ReceiptPrintingAllowed
			});
		}

		// Totals are copied as stored and are not recalculated from commissions.
		clienveldeNix.SetTotalPaySum(payment.PayAmount);
		clienveldeNix.SetTotalCommSum(payment.CommAmount);
		clienveldeNix.SetTotalCashSum(payment.CashAmount);
		clienveldeNix.AllowRefund = payment.AllowRefund;

		// Stored properties are replayed as user input, and keys in ValidationDataKey.PhoneKeys go
		// through CanonizePhone first.
		var dict = payment.Properties.GetDictionary();
		foreach (KeyValuePair<string, string> item in dict)
		{
			if (ValidationDataKey.PhoneKeys.Contains(item.Key))
			{
				clienveldeNix.UpdateUserInput(item.Key, item.Value.CanonizePhone());
			}
			else
			{
				clienveldeNix.UpdateUserInput(item.Key, item.Value);
			}
		}

		return clienveldeNix;
	}

	/// <summary>
	/// Never looks up the service and always forbids receipt printing; sums and user input are not
	/// restored.
	/// </summary>
	public async Task<Result<IClienveldeNix, string>> CreateAsync(RefundPayment payment, CancellationToken token = default)
	{
		ClienveldeNix clienveldeNix = this.CraateClienveldeNix(payment.PayId, new Service());

		if (!string.IsNullOrEmpty(payment.Receipt))
		{
			clienveldeNix.SetReceipt(new PaymentReceipt
			{
				PayId = payment.PayId,
				Receipt = payment.Receipt,
				AllowPrint = false
			});
		}

		return clienveldeNix;
	}

	/// <summary>
	/// A null lookup result is passed on, and the private CreateAsync turns it into its own error
	/// message.
	/// </summary>
	public async Task<Result<IClienveldeNix, string>> CreateAsync(int serviceId, CancellationToken token, IClienveldeNix? currenveldeNix = null)
	{
		Service? service = await _mediator.Send(new GetServiceById(serviceId), token);

		return await this.CreateAsync(service, token, currenveldeNix);
	}

	/// <summary>
	/// Unlike the id overload, a missing service is reported here with the BIN in the message; the
	/// identity overload below does the same.
	/// </summary>
	public async Task<Result<IClienveldeNix, string>> CreateByCardBinAsync(string bin, CancellationToken token, IClienveldeNix? currenveldeNix = null)
	{
		Service? service = await _mediator.Send(new GetServiceByCardBin(bin), token);

		if (service == null)
		{
			return $"Сервис для CardBIN = {bin} не найден";
		}

		return await this.CreateAsync(service, token, currenveldeNix);
	}

	public async Task<Result<IClienveldeNix, string>> CreateByIdentityAsync(string identity, CancellationToken token, IClienveldeNix? currenveldeNix = null)
	{
		Service? service = await _mediator.Send(new GetServiceByIdentity(identity), token);

		if (service == null)
		{
			return $"Cервис с Identity = {identity} не найден";
		}

		return await this.CreateAsync(service, token, currenveldeNix);
	}

	public async Task<Result<IClienveldeNix, string>> ConvertToClientService<T>(
	   T data,
	   bool isSelectedByDefault,
	   PaymentSource paymentSource,
	   CancellationToken token)
	   where T : IClientServiceConvertible
	{
		// Null data is rejected before any service lookup.
		if (data == null)
		{
			return "Сервіс для конвертації не заданий";
		}

		Service? service = await _mediator.Send(new GetServiceById(data.ServiceId), token);

		if (service == null)
		{
			string message = $"Не знайдено сервіс {data.ServiceId} для конвертації.";
			// The missing service is logged as a warning and also returned as the error.
			_logger.LogWarning(message);
			return message;
		}

		return await this.CreateClientServiceVariable(data, isSelectedByDefault, paymentSource, service, token);
	}

	private async Task<Result<IClienveldeNix, string>> CreateClientServiceVariable<T>(
		T data,
		bool isSelectedByDefault,
		PaymentSource paymentSource,
		Service service,
		CancellationToken token)
		where T : IClientServiceConvertible
	{
		try
		{
			// PayId 0 means no id yet, so a new one is generated for this service; any other value
			// is kept, e.g. PayId 123 stays 123.
			long paymentId = data.PayId == 0L ? await _uniqueIdGenerator.GeneratePaymentIdAsync(service.Id, token) : data.PayId;
			ClienveldeNix clienveldeNix = this.CraateClienveldeNix(paymentId, service);
			// Variables are added first because the override and fixed-price lookups below read
			// from data.Variables.
			clienveldeNix.Variables.AddRange(data.Variables);
			clienveldeNix.FillServiceVariable(data.PropsStr);

			// Overrides are mapped to the model Commission type only when the source has items;
			// otherwise CommissionsOverride is left as constructed.
			if (data.CommissionsOverride.HasItems())
			{
				clienveldeNix.CommissionsOverride = _mapper.Map<List<Galdelin.Kiosk.Data.Model.Services.Commission>>(data.CommissionsOverride);
			}

			var payMinOverride = data.Variables.GetFirst("pay_min_override");

			// The maximum comes from the first variable present: pay_max_override, then
			// gateway_pay_max_override, then client_pay_max_balance. For example, with only
			// client_pay_max_balance set to 500, PayMax becomes 500.
			Variable? payMaxOverride = data.Variables.GetFirst("pay_max_override");

			if (payMaxOverride == null)
			{
				payMaxOverride = data.Variables.GetFirst("gateway_pay_max_override");
			}

			var paymentMaxOverride = payMaxOverride ?? data.Variables.GetFirst("client_pay_max_balance");

			// A limit changes only when the chosen variable exists and has a value, so an empty
			// override keeps the service's own limit.
			if (payMinOverride != null && payMinOverride.HasValue)
			{
				clienveldeNix.ServiceData.PayMin = payMinOverride.ToNullableDecimal();
			}

			if (paymentMaxOverride != null && paymentMaxOverride.HasValue)
			{
				clienveldeNix.ServiceData.PayMax = paymentMaxOverride.ToNullableDecimal();
			}

			// For a real fixed price the sum is PayMin, including any override above. Otherwise
			// the requested amount becomes user input, and cash is that amount plus commission
			// with its fixed part, e.g. 100 with commission 2 gives 102. A null amount leaves both
			// values null.
			if (clienveldeNix.IsFixedPriceReal)
			{
				if (clienveldeNix.ServiceData.PayMin != null)
				{
					clienveldeNix.SetFixedPrice(clienveldeNix.ServiceData.PayMin.Value);
				}
			}
			else
			{
				clienveldeNix.UserMoneyInput = data.PayAmount;
				clienveldeNix.UserMoneyCash = data.PayAmount + clienveldeNix.GetCommissionByPaySum(data.PayAmount ?? 0, true);
			}

			// An explicit fixed-price variable is applied last, so it replaces a PayMin-based
			// price set above.
			var fixedPrice = data.Variables?.GetFirst(ValidationDataKey.FixedPrice)?.ToNullableDecimal();
			if (fixedPrice != null)
			{
				clienveldeNix.SetFixedPrice(fixedPrice.Value);
			}

			clienveldeNix.IsUserSelected = isSelectedByDefault;
			clienveldeNix.PaymentSource = paymentSource;

			// INFO: Тут определяется валидность реквизитов для выполнения запросов executecalcblock и executeanycalcblock.
			// Реквизиты, установленные через SetRequisitesValidationStatus(true), считаются валидными и используются при вызове 
			// метода Clone(), который нужен для получения информации о комиссиях. Поэтому обязательно нужно указать, 
			// что клонированные реквизиты являются валидными перед созданием клона.
			clienveldeNix.SetRequisitesValidationStatus(true);

			// INFO: Принудительное указание маппингу, что цена сервиса фиксированная
			clienveldeNix.ProhibitEditingOnMultipleServicesPage = data.ProhibitEditingOnMultipleServicesPage;
			// IsFixedPrice is only ever set here, never cleared, so a false flag keeps whatever
			// value the payment already had.
			if (clienveldeNix.ProhibitEditingOnMultipleServicesPage)
			{
				clienveldeNix.IsFixedPrice = true;
			}

			return clienveldeNix;
		}
		catch (Exception ex)
		{
			return $"Конвертация в сервис-переменную не удалась для сервиса {data.ServiceId}. Ошибка: {ex.Message} стек ошибки {ex.StackTrace}";
		}
	}

	/// <summary>
	/// Конвертирует сервис с коммунальной логикой в сервис-переменную
	/// </summary>
	public async Task<Result<IClienveldeNix, string>> ConvertCommunalToClientService<T>(
		T data,
		bool isSelectedByDefault,
		PaymentSource paymentSource,
		int? baseSeviceId = null,
		IEnumerable<Variable>? variables = null,
		CancellationToken token = default)
		where T : IComunalClientServiceConvertible
	{
		// Any failure of the base creation is replaced by one generic message, and the inner error
		// text is not passed on.
		Result<IClienveldeNix, string> clientServiceResult = await this.CreateCommunalClientService<T>(
			data,
			isSelectedByDefault,
			paymentSource,
			baseSeviceId,
			token);
		if (!clientServiceResult.TryGetSuccess(out var success))
		{
			return "Ошибка создания базового сервиса";
		}

		// The cast holds because every successful creation path here returns an instance built by
		// CraateClienveldeNix.
		ClienveldeNix v = (ClienveldeNix)success!;

		// Only source variables named in ParentServiceVariables that carry a value are copied,
		// then the caller's extra variables are added; a null list adds nothing.
		IEnumerable<Variable> extractedVariables = data.Variables.Where(x => ParentServiceVariables.Contains(x.Name) && x.HasValue);
		v.Variables.AddRange(extractedVariables);
		variables ??= Enumerable.Empty<Variable>();
		v.Variables.AddRange(variables);

		return v;
	}

	/// <summary>
	/// Создает варбиндинг для коммунальной услуги на основе данных сервиса
	/// </summary>
	public async Task<Result<IClienveldeNix, string>> CreateCommunalClientService<T>(
		T data,
		bool isSelectedByDefault,
		PaymentSource paymentSource,
		int? baseSeviceId = null,
		CancellationToken token = default)
		where T : IComunalClientServiceConvertible
	{
		Service? service = await _mediator.Send(new GetServiceById(data.ServiceId), token);
		Result<IClienveldeNix, string> parentServiceResult;

		// With baseSeviceId given, the payment comes from that service through the checked
		// CreateAsync path, and the looked-up service is not used. Otherwise the data is converted
		// against the looked-up service.
		if (baseSeviceId != null)
		{
			parentServiceResult = await this.CreateAsync(baseSeviceId.Value, token);
		}
		else
		{
			parentServiceResult = await this.CreateClientServiceVariable(data, isSelectedByDefault, paymentSource, service, token);
		}

		if (parentServiceResult.TryGetSuccess(out var success))
		{
			ClienveldeNix v = (ClienveldeNix)success!;

			// Props are filled again so the communal data also reaches a payment built from the
			// base service.
			v.FillServiceVariable(data.PropsStr);

			// The amount is applied only when PayAmount is not null, since a null value gives a
			// null string. Cash then adds the commission with its fixed part, as in the non-fixed
			// branch above.
			if (!string.IsNullOrWhiteSpace(data.PayAmount?.ToString()))
			{
				v.UserMoneyInput = data.PayAmount;
				v.UserMoneyCash = data.PayAmount + v.GetCommissionByPaySum(data.PayAmount ?? 0, true);
			}

			return parentServiceResult;
		}
		else
		{
			return "Ошибка создания базового сервиса";
		}
	}

	/// <summary>
	/// Names of source variables that are carried over to a converted communal payment.
	/// </summary>
	private static readonly HashSet<string> ParentServiceVariables = new()
	{
		"need_confirm_client"
	};

	/// <summary>
	/// Checks run in order and the first failure returns its message: null service, missing entry
	/// page, page not implemented, then expired.
	/// </summary>
	private async Task<Result<IClienveldeNix, string>> CreateAsync(Service? service, CancellationToken token, IClienveldeNix? currenveldeNix = null)
	{
		try
		{
			if (service == null)
			{
				return "Сервис не найден";
			}

			if (service.EntryPage == null)
			{
				return "Страница сервиса не найдена";
			}

			if (!_servicePageImplementationChecker.CheckPage(service.EntryPage))
			{
				return $"Сторінка ({service.EntryPage}) не реалізована!";
			}

			if (IsActive(service) == false)
			{
				return "Сервис не активен";
			}

			long paymentId;

			// The current id is reused only when the current payment has no service yet but
			// already has an id. For example, ServiceId 0 with PaymentId 55 keeps 55; otherwise a
			// new id is generated for this service.
			if (currenveldeNix is { ServiceId: 0, PaymentId: not 0 })
			{
				paymentId = currenveldeNix.PaymentId;
			}
			else
			{
				paymentId = await _uniqueIdGenerator.GeneratePaymentIdAsync(service.Id, token);
			}

			ClienveldeNix clienveldeNix = this.CraateClienveldeNix(paymentId, service);

			this.FillClienveldeNix(clienveldeNix, currenveldeNix);
			// The payment is returned only after its state refresh completes.
			await clienveldeNix.RefreshState();
			return clienveldeNix;
		}
		catch (Exception ex)
		{
			return $"Не удалось создать клиентскую оплату. Ошибка: {ex.Message} Стек ошибки {ex.StackTrace}";
		}
	}

	private void FillClienveldeNix(IClienveldeNix newPayment, IClienveldeNix? defaulveldeNix)
	{
		if (defaulveldeNix != null)
		{
			int serwiceId = defaulveldeNix.ServiceId;
		}
	}

	/// <summary>
	/// A service is inactive only when ExpirationDate parses as a date earlier than local now. A
	/// missing or unparsable value keeps it active.
	/// </summary>
	private bool IsActive(Service service)
	{
		string expirationDate = service
		   .ServiceParams
		   .FirstOrDefault(x => x.Name == "ExpirationDate")?.StringValue;
		var activeFlag = true;

		if (DateTime.TryParse(expirationDate, out DateTime expiratonDate))
		{
			if (expiratonDate < DateTime.Now)
			{
				activeFlag = false;
			}
		}

		return activeFlag;
	}

	/// <summary>
	/// The single construction point, so every payment gets the factory's injected services in the
	/// same order.
	/// </summary>
	private ClienveldeNix CraateClienveldeNix(long paymentId, Service service)
		=> new(paymentId, service, _mapper, _logger, _detailsManager, _serviceDictionary, _kioskPropertyProvider, _paymentTimeProvider);
}
