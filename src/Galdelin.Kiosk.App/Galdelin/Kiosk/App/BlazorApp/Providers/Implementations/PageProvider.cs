/*
 * Picks the start page from the active skin and falls back to fixed routes when no skin or value
 * is set. While the payments receiver is unavailable it returns the UI start page instead. Both
 * dependencies are obtained through LazyResolver rather than the constructor.
 */
using Galdelin.Kiosk.App.BlazorApp.Components.Skins;
using Galdelin.Kiosk.App.BlazorApp.Providers.Interfaces;
using Galdelin.Kiosk.App.BlazorApp.Services.Interfaces;
using Galdelin.Kiosk.Utilities.Common.DI.Resolvers;

namespace Galdelin.Kiosk.App.BlazorApp.Providers.Implementations
{
    public class PageProvider(IServiceProvider serviceProvider) : IPageProvider
    {
        private readonly IServiceProvider _serviceProvider = serviceProvider;
        private readonly LazyResolver<IPaymentsReceiverState> _paymentsReceiverState = new(serviceProvider);
        private readonly LazyResolver<SkinDataProvider> _skinDataProvider = new(serviceProvider);

        protected IPaymentsReceiverState PaymentsReceiverState => _paymentsReceiverState.Value;
        protected SkinDataProvider SkinDataProvider => _skinDataProvider.Value;

        public string StartPage => SkinDataProvider.ActiveSkin?.StartPage ?? "/";

        public string UiStartPage => SkinDataProvider.ActiveSkin?.UiStartPage ?? "UIStart";

        /// <summary>
        /// Example: with no active skin and an unavailable receiver this yields "UIStart"; with a
        /// receiver that is available it yields "/".
        /// </summary>
        public string DefaultPage => PaymentsReceiverState.IsUnavailable ? UiStartPage : StartPage;
    }
}
