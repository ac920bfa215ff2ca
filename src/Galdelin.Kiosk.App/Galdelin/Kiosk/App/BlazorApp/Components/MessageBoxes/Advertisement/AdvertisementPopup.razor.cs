/*
 * Shows a single advert through AdBanner, with a close button. A tap on the advert closes the
 * dialog without running any model callback. The close button runs the inherited OnClose, which
 * invokes the model's OnClose and then either closes the dialog or loads the default page.
 */
using Galdelin.Kiosk.App.BlazorApp.Components.Buttons;
using Galdelin.Kiosk.App.BlazorApp.Components.MessageBoxes.Base;
using Galdelin.Kiosk.App.BlazorApp.Components.Primitives.Ads;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Garvifen.BusinessObjects.Ad;

namespace Galdelin.Kiosk.App.BlazorApp.Components.MessageBoxes.Advertisement;

public class AdvertisementPopup : PopupBase<AdvertisementPopupModel>
{
    private const string CssScope = "b-8ywlav1ves";

    private void OnAdClick(AdData ad)
    {
        // The ad argument is ignored; the handler only closes the dialog.
        UIManager.CloseDialogWindow(Model, true);
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "advertisement-popup");
        builder.AddAttribute(2, CssScope);

        builder.OpenComponent<AdBanner>(3);
        builder.AddComponentParameter(4, "Ad", Model.Ad);
        // When Ad is null, the banner is still given the Popup place.
        builder.AddComponentParameter(5, "Place", Model.Ad?.AdPlace ?? AdPlace.Popup);
        builder.AddComponentParameter(6, "IsActionEnabled", Model.IsActionEnabled);
        builder.AddComponentParameter(7, "OnAdClick", EventCallback.Factory.Create<AdData>(this, OnAdClick));
        builder.AddComponentParameter(8, "CssClass", "advertisement-popup-image");
        builder.CloseComponent();
        builder.AddMarkupContent(9, "\n\n    ");

        builder.OpenComponent<ClosePopupButton>(10);
        builder.AddComponentParameter(11, "CssClass", "message-box-close-btn");
        builder.AddComponentParameter(12, "OnClickAction", EventCallback.Factory.Create(this, OnClose));
        builder.CloseComponent();

        builder.CloseElement();
    }
}
