/*
 * Shows the message box for a reconciliation with the server that failed with an error. It renders
 * a translated header, the model's ErrorText, an error image and, when one is present, the
 * ErrorDescription, followed by an OK button that calls OnClose. Both texts are inserted as raw
 * markup through AddMessageText.
 */
using Galdelin.Kiosk.App.BlazorApp.Components.Buttons;
using Galdelin.Kiosk.App.BlazorApp.Components.GlobalComponents.Translator;
using Galdelin.Kiosk.App.BlazorApp.Components.MessageBoxes.Base;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Pages.ServiceMenu.MessageBoxes.Encash.CloseCassetteError;

public class CloseCassetteErrorModel : BasePopupModel
{
	/// <summary>
	/// Always rendered, even when it is empty.
	/// </summary>
	public string ErrorText { get; set; }
	/// <summary>
	/// Shown only when it contains something other than whitespace.
	/// </summary>
	public string ErrorDescription { get; set; }
}

public class CloseCassetteErrorPopup : PopupBase<CloseCassetteErrorModel>
{
	private const string CssScope = "b-iqkk7ganih";

	private async Task OnOkClcickAsync()
	{
		await OnClose();
	}

	protected override void BuildRenderTree(RenderTreeBuilder builder)
	{
		builder.OpenElement(0, "div");
		builder.AddAttribute(1, "class", "message-box-background message-box-typography message-box");
		builder.AddAttribute(2, CssScope);
		AddTranslate(builder, 3, "header-text", 3017, "ЗВІРКА З СЕРВЕРОМ НЕ ПРОЙШЛА");
		AddMessageText(builder, 7, Model.ErrorText);
		builder.AddMarkupContent(10, $"<div class=\"base-logo-image close-cassette-error-image encash-image\" {CssScope}></div>");
		// A null, empty or whitespace-only description leaves out the whole div, so no empty block
		// appears under the image.
		if (!string.IsNullOrWhiteSpace(Model.ErrorDescription))
		{
			AddMessageText(builder, 11, Model.ErrorDescription);
		}
		builder.OpenComponent<GreenSolidButton>(14);
		builder.AddComponentParameter(15, "OnClickAction", EventCallback.Factory.Create(this, OnOkClcickAsync));
		builder.AddComponentParameter(16, "ChildContent", (RenderFragment)(content => AddTranslate(content, 0, null, 3023, "OK")));
		builder.CloseComponent();
		builder.CloseElement();
	}

	/// <summary>
	/// Wraps the text in a scoped message-text div. Casting to MarkupString makes any tags in the
	/// text render as HTML.
	/// </summary>
	private static void AddMessageText(RenderTreeBuilder builder, int sequence, string text)
	{
		builder.OpenElement(sequence, "div");
		builder.AddAttribute(sequence + 1, "class", "message-text");
		builder.AddAttribute(sequence + 2, CssScope);
		builder.AddContent(sequence + 3, (MarkupString)text);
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
