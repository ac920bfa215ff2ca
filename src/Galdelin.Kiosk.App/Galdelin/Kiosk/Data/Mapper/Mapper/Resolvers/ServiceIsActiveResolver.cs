/*
 * Decides whether a service is shown by running checks in order and stopping at the first one that
 * fails: the activation flag, the app version bounds, a known entry page, and then, for non-popup
 * pages, a supported payment method. The injected selector supplies the supported method ids and
 * types.
 */
using System;
using System.Linq;
using System.Reflection;
using AutoMapper;
using Galdelin.Kiosk.Data.Enums;
using Galdelin.Kiosk.Data.Model.Services;
using Galdelin.Kiosk.Interfaces.KioskServices;
using Galdelin.Kiosk.Processing.ClientServices;
using System.Collections.Generic;
using Utilities.ExtensionHelpers;

namespace Galdelin.Kiosk.Data.Mapper.Mapper.Resolvers
{
    public class ServiceIsActiveResolver : IValueResolver<Service, ClientService, bool>
    {
        public IReadOnlyCollection<PaymentMethodTypes> ImplemetedPaymentMethodTypes => _paymentMethodSelector.ImplemetedPaymentMethodTypes;
        public IReadOnlyCollection<int> ImplemetedPaymentMethod => _paymentMethodSelector.ImplemetedPaymentMethod;
        /// <summary>
        /// Null when there is no entry assembly, and then no version bounds are checked.
        /// </summary>
        private readonly Version _appVersion;
        private readonly IPaymentMethodSelector _paymentMethodSelector;

        public ServiceIsActiveResolver(IPaymentMethodSelector paymentMethodSelector)
        {
            _appVersion = Assembly.GetEntryAssembly()?.GetName().Version;
            _paymentMethodSelector = paymentMethodSelector;
        }

        public bool Resolve(Service source, ClientService destination, bool destMember, ResolutionContext context)
        {
            if (!source.Activated)
                return false;

            if (_appVersion != null)
            {
                if (Version.TryParse(source.MinAppVersion, out var minAppVersion) && _appVersion < minAppVersion)
                    return false;

                if (Version.TryParse(source.MaxAppVersion, out var maxAppVersion) && _appVersion > maxAppVersion)
                    return false;
            }

            if (!Controls.Consts.Pages.BlazorPages.Contains(source.EntryPage))
                return false;

            // Popup pages are shown without any payment method check.
            if (!Controls.Consts.Pages.IsPopupPage(source.EntryPage) && !IsPayMethodAvilable(source))
                return false;

            return true;
        }

        private bool IsPayMethodAvilable(Service service)
        {
            // Це послуга з кнопкою
            if (service.Button is not null)
                return true;

            // Це звичайна послуга, перевіряємо комісії
            var commissionsList = service.Commissions;
            // A plain service with no commissions has nothing to pay by, so it is hidden.
            if (commissionsList is null || commissionsList.Count == 0)
                return false;

            bool hasImplementedMethod = commissionsList.Any(x =>
            {
                // A commission passes if its method id is implemented, or else if its method maps
                // to a type that is implemented. One passing commission is enough.
                if (!ImplemetedPaymentMethod.Any(m => m == x.PaymentMethod))
                {
                    var paymentMethodType = x.PaymentMethod.GeveldeNixMethodType();
                    return paymentMethodType.HasValue && ImplemetedPaymentMethodTypes.Contains(paymentMethodType.GetValueOrDefault());
                }
                return true;
            });

            if (!hasImplementedMethod)
                return false;

            return true;
        }
    }
}
