/*
 * Shows the message box confirming that cash collection finished: a translated header, a success
 * image and an OK button. The button calls OnClose through a Task-returning wrapper. The popup's
 * model adds nothing to the base model.
 */
using Galdelin.Kiosk.App.BlazorApp.Components.Buttons;
using Galdelin.Kiosk.App.BlazorApp.Components.GlobalComponents.Translator;
using Galdelin.Kiosk.App.BlazorApp.Components.MessageBoxes.Base;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Pages.ServiceMenu.MessageBoxes.Encash.SuccessfulEncashment;

public class SuccessfulEncashmentModel : BasePopupModel
{

}

public class SuccessfulEncashmentPopup : PopupBase<SuccessfulEncashmentModel>
{
	private const string CssScope = "b-8pddbm4xxx";

	/// <summary>
	/// Wraps OnClose so the button's EventCallback gets an awaitable handler.
	/// </summary>
	private async Task OnOkClcickAsync()
	{
		await OnClose();
	}

	protected override void BuildRenderTree(RenderTreeBuilder builder)
	{
		builder.OpenElement(0, "div");
		builder.AddAttribute(1, "class", "message-box-background message-box-typography message-box");
		builder.AddAttribute(2, CssScope);
		// The helper reserves sequence numbers 3–6, which is why the image markup takes 7.
		AddTranslate(builder, 3, "header-text", 3020, "ІНКАСАЦІЯ ЗАВЕРШЕНА УСПІШНО");
		builder.AddMarkupContent(7, $"<div class=\"base-logo-image successful-encashment-image encash-image\" {CssScope}></div>");
		builder.OpenComponent<GreenSolidButton>(8);
		builder.AddComponentParameter(9, "OnClickAction", EventCallback.Factory.Create(this, OnOkClcickAsync));
		builder.AddComponentParameter(10, "ChildContent", (RenderFragment)(content => AddTranslate(content, 0, null, 3021, "OK")));
		builder.CloseComponent();
		builder.CloseElement();
	}

	/// <summary>
	/// CssClass is set only when it is non-null. The OK button passes null, so its label gets no
	/// class.
	/// </summary>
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
