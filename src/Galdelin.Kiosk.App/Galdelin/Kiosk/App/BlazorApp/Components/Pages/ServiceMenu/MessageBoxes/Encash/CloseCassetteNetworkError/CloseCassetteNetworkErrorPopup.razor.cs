/*
 * Shows the message box for a reconciliation with the server that failed for lack of a connection.
 * It renders a translated header and subtitle, an error image, the model's Message as raw markup,
 * and an OK button that closes the popup through OnClose. The translate helper reserves four
 * sequence numbers per call, so the calls land at 3 and 7, and the image markup follows at 11.
 */
using Galdelin.Kiosk.App.BlazorApp.Components.Buttons;
using Galdelin.Kiosk.App.BlazorApp.Components.GlobalComponents.Translator;
using Galdelin.Kiosk.App.BlazorApp.Components.MessageBoxes.Base;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Pages.ServiceMenu.MessageBoxes.Encash.CloseCassetteNetworkError;

public class CloseCassetteNetworkErrorModel : BasePopupModel
{
	/// <summary>
	/// Rendered below the image as markup, not as encoded text.
	/// </summary>
	public string Message { get; set; }
}

public class CloseCassetteNetworkErrorPopup : PopupBase<CloseCassetteNetworkErrorModel>
{
	private const string CssScope = "b-cdt1zq87vm";

	private async Task OnOkClcickAsync()
	{
		await OnClose();
	}

	protected override void BuildRenderTree(RenderTreeBuilder builder)
	{
		builder.OpenElement(0, "div");
		builder.AddAttribute(1, "class", "message-box-background message-box-typography message-box");
		builder.AddAttribute(2, CssScope);
		AddTranslate(builder, 3, "header-text", 3018, "ЗВІРКА З СЕРВЕРОМ НЕ ПРОЙШЛА");
		AddTranslate(builder, 7, "message-text", 3019, "Відсутній зв’язок");
		builder.AddMarkupContent(11, $"<div class=\"base-logo-image close-cassette-network-error-image encash-image\" {CssScope}></div>");
		builder.OpenElement(12, "p");
		builder.AddAttribute(13, "class", "message-text");
		builder.AddAttribute(14, CssScope);
		// Casting to MarkupString makes any HTML tags in Message render as elements rather than
		// appear as literal text.
		builder.AddContent(15, (MarkupString)Model.Message);
		builder.CloseElement();
		builder.OpenComponent<GreenSolidButton>(16);
		builder.AddComponentParameter(17, "OnClickAction", EventCallback.Factory.Create(this, OnOkClcickAsync));
		// Inside the button's own fragment, the sequence numbers restart at 0.
		builder.AddComponentParameter(18, "ChildContent", (RenderFragment)(content => AddTranslate(content, 0, null, 3023, "OK")));
		builder.CloseComponent();
		builder.CloseElement();
	}

	private static void AddTranslate(RenderTreeBuilder builder, int sequence, string cssClass, int uid, string defaultValue)
	{
		builder.OpenComponent<Translate>(sequence);
		if (cssClass != null)
		{
			builder.AddComponentParameter(sequence + 1, "CssClass", cssClass);
		}
		builder.AddComponentParameter(sequence + 2, "Uid", uid);
		builder.AddComponentParameter(sequence + 3, "DefaultValue", defaultValue);
		builder.CloseComponent();
	}
}
