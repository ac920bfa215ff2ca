/*
 * Routes payment-method pages forward and backward from a current page name, asynchronously and
 * cancellably.
 */
namespace Galdelin.Kiosk.App.PageRouter
{
    public interface IPaymentMethodNavigationRouter
    {
        /// <summary>
        /// The forward counterpart of LoadPrevPageAsync, with the same parameters.
        /// </summary>
        Task LoadNextPageAsync(string currentPage, CancellationToken token = default);

        /// <summary>
        /// Loads the prev page in the navigation sequence after current page
        /// and loads the page.
        /// </summary>
        Task LoadPrevPageAsync(string currentPage, CancellationToken token = default);
    }
}
