/*
 * Gives every communal screen a themed page background by setting it through the injected theme
 * service before base initialization runs.
 */
using Galdelin.Kiosk.App.BlazorApp.Components.Pages.Base;
using Galdelin.Kiosk.App.BlazorApp.Helpers;
using Galdelin.Kiosk.Common.Interfaces.Theme;
using Microsoft.AspNetCore.Components;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Pages.Communal.Base
{
	public class BaseCommunal : PageBase
	{
		[Inject]
		public IPageThemeService PageThemeService { get; set; }

		/// <summary>
		/// Subclasses override this to choose a different background class.
		/// </summary>
		protected virtual string BackgroundClass => "communal-active-background";

		protected override async Task OnInitializedAsync()
		{
			// The background is set before the base initialization is awaited, so the theme is
			// applied before any later setup.
			await PageThemeService.SetBackgroundClass(BackgroundClass);
			await base.OnInitializedAsync();
		}
	}
}
