/*
 * QR popup for the current service. During initialisation it first resolves an optional image and
 * its display mode, then reads the header, URL and label from the service dictionary and sets
 * IsLoaded. Until IsLoaded is set, only the frame and close button render. After that, the image
 * mode decides whether the QR block appears, and whether the image is a background, a banner or
 * sits under the label. Unloading the popup clears the client payments context in the background.
 */
using Galdelin.Kiosk.App.BlazorApp.Components.Buttons;
using Galdelin.Kiosk.App.BlazorApp.Components.MessageBoxes.Base;
using Galdelin.Kiosk.App.BlazorApp.Components.Primitives.QRCode;
using Galdelin.Kiosk.Common.Interfaces.ClientService;
using Galdelin.Kiosk.Data.Repository.Services;
using Interfaces;
using Interfaces.Languages;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Logging;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Pages.PopupPages;

public class ServiceQrPopup : PopupBase<ServiceQrPopupModel>
{
	[Inject]
	public IServiceDictionary ServiceDictionary { get; set; }

	[Inject]
	public IClienveldeNixsContext ClienveldeNixsContext { get; set; }

	[Inject]
	public ContentRepository ContentRepository { get; set; }

	[Inject]
	public ILanguageContext LanguageContext { get; set; }

	/// <summary>
	/// Stays false while OnInitializedAsync awaits, so intermediate renders never show the QR block
	/// with values that are only partly filled.
	/// </summary>
	protected bool IsLoaded { get; private set; }

	protected string QRHeader { get; private set; }

	protected string URL { get; private set; }

	protected string QRLabel { get; private set; }

	protected string PopupImagePath { get; private set; }

	/// <summary>
	/// Режим відображення картинки: None — без картинки, BannerOnly — окрема плашка,
	/// Background — фон контейнера, UnderText — під текстом QR-коду.
	/// </summary>
	protected ServicePopupImageMode PopupImageMode { get; private set; }

	/// <summary>
	/// BannerOnly replaces the whole QR block with the banner, while None, Background and UnderText
	/// keep the QR block visible.
	/// </summary>
	protected bool QrContentVisible => PopupImageMode != ServicePopupImageMode.BannerOnly;
	protected bool UnderTextImageVisible => PopupImageMode == ServicePopupImageMode.UnderText;
	protected bool BannerImageVisible => PopupImageMode == ServicePopupImageMode.BannerOnly;
	protected bool BackgroundImageVisible => PopupImageMode == ServicePopupImageMode.Background;

	public override async Task OnClose()
	{
		await base.OnClose();
	}

	public override async Task OnTimeout()
	{
		await base.OnTimeout();
	}

	protected override void OnUnloaded()
	{
		base.OnUnloaded();

		// The clear runs on an unawaited thread-pool task with CancellationToken.None, so
		// unloading does not wait for it. Exceptions are caught and logged here because nothing
		// else observes the task.
		_ = Task.Run(async () =>
		{
			try
			{
				await ClienveldeNixsContext.ClearAsync(CancellationToken.None);
			}
			catch (Exception ex)
			{
				Logger.Error(ex);
			}
		});
	}

	protected override async Task OnInitializedAsync()
	{
		await base.OnInitializedAsync();
		// LoadPopupImage catches its own exceptions, so a failed image lookup still lets the
		// strings below load and IsLoaded be set.
		await LoadPopupImage();

		// The `is { }` pattern skips null values. The local variable shadows the property, which
		// is why the assignment uses this.
		if (ServiceDictionary.GetValue<string>("HeaderUid") is { } QRHeader)
		{
			this.QRHeader = LanguageContext.Translate(QRHeader);
		}

		// The URL is taken as stored, while the header and label go through
		// LanguageContext.Translate as lookup keys.
		if (ServiceDictionary.GetValue<string>("QrUrl") is { } URL)
		{
			this.URL = URL;
		}

		if (ServiceDictionary.GetValue<string>("QRLabel") is { } QRLabel)
		{
			this.QRLabel = LanguageContext.Translate(QRLabel);
		}

		IsLoaded = true;
	}

	/// <summary>
	/// Path and mode are assigned together only when the resolved mode is not None, and any
	/// exception resets both. A mode is therefore never left without its image path.
	/// </summary>
	private async Task LoadPopupImage()
	{
		try
		{
			var path = await GetPopupImagePath();
			var modeValue = ServiceDictionary.GetValue<string>(ServicePopupImageModeHelper.ModeParamName);
			var mode = ServicePopupImageModeHelper.Resolve(path, modeValue);
			if (mode == ServicePopupImageMode.None)
				return;

			PopupImagePath = path;
			PopupImageMode = mode;
		}
		catch (Exception ex)
		{
			Logger.LogError(ex, "Не вдалося завантажити картинку сервісу");
			PopupImagePath = null;
			PopupImageMode = ServicePopupImageMode.None;
		}
	}

	private async Task<string> GetPopupImagePath()
	{
		// With no current item the lookup uses service id 0, and a missing entry yields no image.
		var serviceId = ClienveldeNixsContext.CurrentItem?.ServiceId ?? 0;
		if (ServiceDictionary.Data == null || !ServiceDictionary.Data.TryGetValue(serviceId, out var serviceParams))
			return null;

		var param = serviceParams.FirstOrDefault(p => !p.IsComplex && p.Name == ServicePopupImageModeHelper.ImageParamName);
		int? contentId = param.GetInt();
		// If GetInt yields nothing, the parameter's StringValue is parsed instead; for example
		// StringValue "42" gives content id 42.
		if (contentId == null && int.TryParse(param?.StringValue, out var parsed))
			contentId = parsed;
		if (contentId == null)
			return null;

		var content = await ContentRepository.GetByIdAsync(contentId.Value, Token);
		// A missing content record or an empty path returns null, which Resolve then turns into
		// None, so the popup shows without an image.
		if (string.IsNullOrEmpty(content?.Path))
		{
			Logger.LogWarning("Картинку сервісу не знайдено (content id {ContentId}), показуємо попап без неї", contentId.Value);
			return null;
		}

		return content.Path;
	}

	protected override void BuildRenderTree(RenderTreeBuilder builder)
	{
		builder.OpenElement(0, "div");
		builder.AddAttribute(1, "class", "message-box-background message-box-typography service-qr-popup");

		if (IsLoaded)
		{
			if (BackgroundImageVisible)
			{
				builder.OpenElement(3, "div");
				builder.AddAttribute(4, "class", "popup-background-image");
				// The image path is placed directly inside an inline CSS url() so the container
				// can draw it as its background.
				builder.AddAttribute(5, "style", "background-image: url('" + PopupImagePath + "')");
				builder.CloseElement();
			}

			if (BannerImageVisible)
			{
				builder.OpenElement(7, "img");
				builder.AddAttribute(8, "class", "popup-banner-image");
				builder.AddAttribute(9, "src", PopupImagePath);
				builder.AddAttribute(10, "draggable", "false");
				builder.CloseElement();
			}

			if (QrContentVisible)
			{
				builder.OpenElement(12, "div");
				builder.AddAttribute(13, "class", "content-host secondary-2-thumb");

				builder.OpenElement(15, "div");
				builder.AddAttribute(16, "class", "header-block");
				if (!string.IsNullOrEmpty(QRHeader))
				{
					builder.OpenElement(18, "p");
					builder.AddAttribute(19, "class", "qr-header white-space-pre-line");
					// Casting to MarkupString renders the translated header as raw HTML, so markup
					// inside the translation is kept.
					builder.AddContent(21, (MarkupString)QRHeader);
					builder.CloseElement();
				}
				builder.CloseElement();

				builder.OpenElement(23, "div");
				builder.AddAttribute(24, "class", "qr-block");
				builder.OpenComponent<QrCode>(26);
				builder.AddComponentParameter(27, "Value", URL);
				builder.AddComponentParameter(28, "Size", 320);
				builder.AddComponentParameter(29, "LightColor", "var(--popup-qr-background-color)");
				builder.AddComponentParameter(30, "DarkColor", "var(--popup-qr-color)");
				builder.CloseComponent();
				builder.CloseElement();

				if (!string.IsNullOrEmpty(QRLabel))
				{
					builder.OpenElement(31, "p");
					builder.AddAttribute(32, "class", "qr-label white-space-pre-line");
					builder.AddContent(34, (MarkupString)QRLabel);
					builder.CloseElement();
				}

				if (UnderTextImageVisible)
				{
					builder.OpenElement(35, "img");
					builder.AddAttribute(36, "class", "popup-under-text-image");
					builder.AddAttribute(37, "src", PopupImagePath);
					builder.AddAttribute(38, "draggable", "false");
					builder.CloseElement();
				}

				builder.CloseElement();
			}
		}

		// The close button is outside the IsLoaded check, so the popup can be dismissed even
		// before loading finishes.
		builder.OpenComponent<ClosePopupButton>(40);
		builder.AddComponentParameter(41, "CssClass", "message-box-close-btn");
		builder.AddComponentParameter(42, "OnClickAction", EventCallback.Factory.Create(this, OnClose));
		builder.CloseComponent();

		builder.CloseElement();
	}
}
