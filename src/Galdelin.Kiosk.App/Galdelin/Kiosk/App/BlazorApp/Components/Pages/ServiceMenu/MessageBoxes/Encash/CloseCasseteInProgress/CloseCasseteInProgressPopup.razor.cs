/*
 * Shows a wait message while the reconciliation with the server is in progress: a translated
 * header, an animated image block and a translated "please wait" line. It renders no button and no
 * close handler, so nothing in this component closes it.
 */
using Galdelin.Kiosk.App.BlazorApp.Components.GlobalComponents.Translator;
using Galdelin.Kiosk.App.BlazorApp.Components.MessageBoxes.Base;
using Microsoft.AspNetCore.Components.Rendering;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Pages.ServiceMenu.MessageBoxes.Encash.CloseCasseteInProgress;

public class CloseCasseteInProgressModel : BasePopupModel
{

}

public class CloseCasseteInProgressPopup : PopupBase<CloseCasseteInProgressModel>
{
	private const string CssScope = "b-52fdddlctd";

	protected override void BuildRenderTree(RenderTreeBuilder builder)
	{
		builder.OpenElement(0, "div");
		builder.AddAttribute(1, "class", "message-box-background message-box-typography message-box");
		builder.AddAttribute(2, CssScope);
		AddTranslate(builder, 3, "header-text", 3016, "ПРОХОДИТЬ ЗВІРКА З СЕРВЕРОМ");
		builder.AddMarkupContent(7, $"<div class=\"close-cass-gif encash-image\" {CssScope}></div>");
		// Passes an empty string rather than null because this helper always sets CssClass, so the
		// text gets an empty class.
		AddTranslate(builder, 8, "", 3015, "Зачекайте, будь ласка");
		builder.CloseElement();
	}

	/// <summary>
	/// Unlike the helpers in the other popups, this one has no null check, so CssClass is always
	/// passed to Translate.
	/// </summary>
	private static void AddTranslate(RenderTreeBuilder builder, int sequence, string cssClass, int uid, string defaultValue)
	{
		builder.OpenComponent<Translate>(sequence);
		builder.AddComponentParameter(sequence + 1, "CssClass", cssClass);
		builder.AddComponentParameter(sequence + 2, "Uid", uid);
		builder.AddComponentParameter(sequence + 3, "DefaultValue", defaultValue);
		builder.CloseComponent();
	}
}
