/*
 * Shows a service popup with a QR code that sends a technician's phone to a messenger bot for
 * logging scheduled maintenance, beside three numbered instruction steps. OnInitialized builds the
 * QR text once, by putting the terminal id into a format string read from kiosk settings.
 * OverrideComponentParams switches the shared popup parameters to a text header. BuildRenderTree
 * places everything inside PopupServicePageLayout: a back button in its footer section, a
 * translated title in its header section, and a card in its body. Both close paths run OnClose.
 */
using Galdelin.Kiosk.App.BlazorApp.Components.Buttons;
using Galdelin.Kiosk.App.BlazorApp.Components.GlobalComponents.Translator;
using Galdelin.Kiosk.App.BlazorApp.Components.Layout.Popup;
using Galdelin.Kiosk.App.BlazorApp.Components.MessageBoxes.Base;
using Galdelin.Kiosk.App.BlazorApp.Components.Primitives.QRCode;
using Galdelin.Kiosk.Data.Enums;
using Galdelin.Kiosk.Interfaces.Providers;
using Interfaces.Certificates;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Sections;
using static Galdelin.Kiosk.App.BlazorApp.Components.Layout.Popup.Headers.PopupServiceHeader;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Pages.ServiceMenu.MessageBoxes.TelegramTO;

public class TelegramTOPopup : PopupBase<TelegramTOModel>
{
	/// <summary>
	/// Added to every element as a value-less attribute so that scoped CSS rules matching this
	/// attribute style the popup's markup.
	/// </summary>
	private const string CssScope = "b-8bxs3xvm3x";

	[Inject]
	public IKioskPropertyProvider KioskPropertyProvider { get; set; }
	[Inject]
	public ITerminalIdAccessor TerminalIdAccessor { get; set; }
	public string QR { get; set; }
	/// <summary>
	/// Reads the setting on every access and falls back to a built-in format string when it is not
	/// configured. The {0} placeholder takes the terminal id.
	/// </summary>
	public string TelegramBotTOQrUrl => KioskPropertyProvider.GetString(KioskPropertyKeys.TelegramBotTOQrUrl, "https://t.me/KioskToBot?start=kioskId={0}");

	protected override void OnInitialized()
	{
		base.OnInitialized();
		// Runs once, so the QR text is fixed for the life of the component and is not rebuilt on
		// later renders.
		MakeQR();
	}

	private void MakeQR()
	{
		// With a terminal id of 42, the default format ends in kioskId=42. If a configured string
		// has no {0}, the id is left out. If its braces are malformed, string.Format throws a
		// FormatException.
		QR = string.Format(TelegramBotTOQrUrl, TerminalIdAccessor.TerminalId);
	}
	protected override void OverrideComponentParams()
	{
		// The flag is set and OnNeedChanges is called only when the flag actually changes, so
		// later passes leave the parameters untouched.
		if(!ComponentParams.UseTextHeader)
		{
			ComponentParams.UseTextHeader = true;
			ComponentParams.OnNeedChanges();
		}
	}

	protected override void BuildRenderTree(RenderTreeBuilder builder)
	{
		builder.OpenComponent<PopupServicePageLayout>(0);
		// The layout's own close action and the footer back button (below) both go to OnClose.
		builder.AddComponentParameter(1, "OnCloseAction", EventCallback.Factory.Create(this, OnClose));
		builder.AddComponentParameter(2, "Body", (RenderFragment)BuildBody);
		builder.CloseComponent();
	}

	private void BuildBody(RenderTreeBuilder builder)
	{
		// Sends the back button into the layout's footer-buttons section rather than rendering it
		// in the body.
		builder.OpenComponent<SectionContent>(0);
		builder.AddComponentParameter(1, "SectionId", PopupServicePageLayout.FooterButtonsSection);
		builder.AddComponentParameter(2, "ChildContent", (RenderFragment)(footer =>
		{
			footer.OpenComponent<BackButton>(0);
			footer.AddComponentParameter(1, "OnClickAction", EventCallback.Factory.Create(this, OnClose));
			footer.CloseComponent();
		}));
		builder.CloseComponent();

		builder.OpenComponent<SectionContent>(3);
		// Gives the header icon section no ChildContent, so this popup supplies nothing for the
		// icon.
		builder.AddComponentParameter(4, "SectionId", HeaderServiceIconSection);
		builder.CloseComponent();

		builder.OpenComponent<SectionContent>(5);
		builder.AddComponentParameter(6, "SectionId", HeaderTextBlockSection);
		// The lambda is its own render fragment, so its sequence numbers restart at 0.
		builder.AddComponentParameter(7, "ChildContent", (RenderFragment)(header => AddTranslate(header, 0, 3069, "СКАНУЙТЕ QR-КОД")));
		builder.CloseComponent();

		// OpenScopedElement uses three sequence numbers (element, class, scope), so consecutive
		// calls step by 3: 8, 11, 14 and so on.
		OpenScopedElement(builder, 8, "div", "card-block");
		OpenScopedElement(builder, 11, "div", "stack-panel-horizontal card-content");
		// The only wrapper here without a class. It carries just the scope attribute.
		builder.OpenElement(14, "div");
		builder.AddAttribute(15, CssScope);
		OpenScopedElement(builder, 16, "div", "borderd-content");
		OpenScopedElement(builder, 19, "div", "title");
		AddTranslate(builder, 22, 3069, "Скануйте QR код");
		builder.CloseElement();
		OpenScopedElement(builder, 25, "div", "content");
		OpenScopedElement(builder, 28, "div", "tg-to-qr");
		builder.OpenComponent<QrCode>(31);
		builder.AddComponentParameter(32, "Value", QR);
		builder.AddComponentParameter(33, "LightColor", "var(--popup-qr-background-color)");
		builder.AddComponentParameter(34, "DarkColor", "var(--popup-qr-color)");
		builder.CloseComponent();
		// These four closes end tg-to-qr, content, borderd-content and the wrapper opened at 14.
		// The instruction column that follows is then a sibling of the QR panel inside the
		// horizontal card-content.
		builder.CloseElement();
		builder.CloseElement();
		builder.CloseElement();
		builder.CloseElement();

		OpenScopedElement(builder, 35, "div", "qr-descript");
		// Each instruction row takes sequence numbers start through start+9, so rows sit 20 apart
		// with the divider markup in between. The row at 40 uses 40–49 and the divider uses 50.
		AddInstructionRow(builder, 40, 1, "bold", 3052, "Відскануйте QR код\\nза допомогою вашого смартфону.");
		builder.AddMarkupContent(50, $"<div class=\"line\" {CssScope}></div>");
		AddInstructionRow(builder, 60, 2, null, 3053, "Авторизуйтесь в telegram боті");
		builder.AddMarkupContent(70, $"<div class=\"line\" {CssScope}></div>");
		AddInstructionRow(builder, 80, 3, null, 3054, "Завершіть ТО в telegram боті");
		// Closes qr-descript, then card-content, then card-block.
		builder.CloseElement();
		builder.CloseElement();
		builder.CloseElement();
	}

	private static void OpenScopedElement(RenderTreeBuilder builder, int sequence, string elementName, string cssClass)
	{
		builder.OpenElement(sequence, elementName);
		builder.AddAttribute(sequence + 1, "class", cssClass);
		builder.AddAttribute(sequence + 2, CssScope);
	}

	private static void AddTranslate(RenderTreeBuilder builder, int sequence, int uid, string defaultValue)
	{
		builder.OpenComponent<Translate>(sequence);
		builder.AddComponentParameter(sequence + 1, "Uid", uid);
		builder.AddComponentParameter(sequence + 2, "DefaultValue", defaultValue);
		builder.CloseComponent();
	}

	/// <summary>
	/// Renders the step number as raw markup (an int, so nothing needs escaping) next to a
	/// paragraph holding the translated text.
	/// </summary>
	private static void AddInstructionRow(RenderTreeBuilder builder, int sequence, int number, string textClass, int uid, string defaultValue)
	{
		OpenScopedElement(builder, sequence, "div", "stack-panel-horizontal qr-descript-row ");
		builder.AddMarkupContent(sequence + 3, $"<div class=\"number\" {CssScope}><span {CssScope}>{number}</span></div>");
		builder.OpenElement(sequence + 4, "p");
		// Only the first row passes a class ("bold"). Skipping sequence+5 when there is none is
		// allowed, because numbers only need to stay in ascending order.
		if (textClass != null)
		{
			builder.AddAttribute(sequence + 5, "class", textClass);
		}
		builder.AddAttribute(sequence + 6, CssScope);
		AddTranslate(builder, sequence + 7, uid, defaultValue);
		builder.CloseElement();
		builder.CloseElement();
	}
}
