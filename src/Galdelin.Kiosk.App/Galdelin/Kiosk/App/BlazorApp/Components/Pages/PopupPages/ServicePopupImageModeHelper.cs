/*
 * Turns the stored PopupImageMode text into a ServicePopupImageMode. It returns None unless an
 * image path exists and the text parses to one of the three image modes.
 */
namespace Galdelin.Kiosk.App.BlazorApp.Components.Pages.PopupPages;

public static class ServicePopupImageModeHelper
{
	public const string ImageParamName = "PopupImage";
	public const string ModeParamName = "PopupImageMode";

	/// <summary>
	/// Визначає режим із рядкового значення параметра PopupImageMode.
	/// Якщо відбиток/картинка не задані або значення некоректне — повертає <see cref="ServicePopupImageMode.None"/>.
	/// </summary>
	public static ServicePopupImageMode Resolve(string imagePath, string modeValue)
	{
		if (string.IsNullOrEmpty(imagePath) || string.IsNullOrEmpty(modeValue))
			return ServicePopupImageMode.None;

		if (!int.TryParse(modeValue.Trim(), out var raw))
			return ServicePopupImageMode.None;

		// A cast from int succeeds even for undefined enum values, so the switch admits only the
		// three listed modes; for example " 2 " is trimmed, parsed as 2, and kept only if 2 is one
		// of them.
		var mode = (ServicePopupImageMode)raw;
		return mode switch
		{
			ServicePopupImageMode.BannerOnly or ServicePopupImageMode.Background or ServicePopupImageMode.UnderText => mode,
			_ => ServicePopupImageMode.None
		};
	}
}
