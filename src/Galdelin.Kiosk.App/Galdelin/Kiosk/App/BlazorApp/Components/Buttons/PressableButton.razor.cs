/*
 * Renders a button that reports the start and end of a press separately from a click, showing
 * PressedContent while held and Content otherwise. IsPressed is the shared flag: HandlePress sets
 * it and raises OnPress, and HandleRelease clears it and raises OnRelease, each only when the flag
 * actually changes.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using System.Threading.Tasks;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Buttons
{
    public class PressableButton : BaseButton
	{
        [Parameter] public RenderFragment? Content { get; set; }
        [Parameter] public RenderFragment? PressedContent { get; set; }

        ElementReference _btn;
        bool IsPressed { get; set; }

		[Parameter] public EventCallback OnPress { get; set; }
		[Parameter] public EventCallback OnRelease { get; set; }

		private async Task HandlePress()
		{
			// Ignores a repeated pointerdown while already pressed, so OnPress fires once per
			// hold.
			if (IsPressed) return;

			IsPressed = true;
			await OnPress.InvokeAsync();
		}

		private async Task HandleRelease()
		{
			// Up, cancel and lost-capture events can all arrive for one hold; only the first of
			// them raises OnRelease.
			if (!IsPressed) return;

			IsPressed = false;
			await OnRelease.InvokeAsync();
		}

		protected override void BuildRenderTree(RenderTreeBuilder builder)
		{
			builder.OpenElement(0, "span");
			builder.AddAttribute(1, "style", "display: contents");
			// Captures the pointer on the inner button, so release events reach it even when the
			// finger slides off the button.
			builder.AddAttribute(2, "onpointerdown", "this.firstElementChild.setPointerCapture(event.pointerId)");
			builder.AddAttribute(3, "b-onnsw7y15c");

			builder.OpenElement(4, "button");
			builder.AddAttribute(5, "class", "btn-base " + CssClass);
			builder.AddAttribute(6, "disabled", Disabled);
			builder.AddAttribute(7, "onpointerdown", EventCallback.Factory.Create<PointerEventArgs>(this, HandlePress));
			builder.AddAttribute(8, "onpointerup", EventCallback.Factory.Create<PointerEventArgs>(this, HandleRelease));
			builder.AddAttribute(9, "onpointercancel", EventCallback.Factory.Create<PointerEventArgs>(this, HandleRelease));
			builder.AddAttribute(10, "onlostpointercapture", EventCallback.Factory.Create<PointerEventArgs>(this, HandleRelease));
			builder.AddAttribute(11, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnClick));
			builder.AddAttribute(12, "b-onnsw7y15c");
			builder.AddContent(13, IsPressed ? PressedContent : Content);
			builder.CloseElement();

			builder.CloseElement();
		}
	}

}
