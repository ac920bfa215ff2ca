/*
 * Manages CSS classes on the page body and background. OnChangeAsync lets listeners react
 * asynchronously, and the service is IAsyncDisposable.
 */
namespace Galdelin.Kiosk.Common.Interfaces.Theme;

public interface IPageThemeService : IAsyncDisposable
{
    string BodyCssClass { get; }
    event Func<Task> OnChangeAsync;
    Task ClearBodyCssClasses();
    Task ClearBackgroundClass();
    Task RemoveBodyCssClasses(params string[] cssClasses);
    Task SetBackgroundClass(string cssClass);
    Task SetBodyCssClass(string cssClass);
}
