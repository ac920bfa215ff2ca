/*
 * Renders the verification start button as a MainButton whose style classes and caption
 * translation key depend on the verification type allowed for the current payment in the injected
 * ClienveldeNixsContext. GetVerificationData looks the type id up in VerificationMap. It falls
 * back to DefaultVerification when there is no payment, no allowed type or no map entry. The
 * default caption text is the same in every case; only the Uid changes.
 */
using System.Collections.Generic;

using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

using Galdelin.Kiosk.App.BlazorApp.Components.GlobalComponents.Translator;
using Galdelin.Kiosk.App.BlazorApp.Helpers;
using Galdelin.Kiosk.Common.Interfaces.ClientService;
using Galdelin.Kiosk.Controls.Commands;
using Galdelin.Kiosk.Data.Enums;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Buttons;

public class StartVerificationButton : VerificationButton
{
    readonly (string Style, int Uid) DefaultVerification = ("btn-accent-1 btn-right-image", 2358);

    /// <summary>
    /// Keys are the integer values of VerificationTypes members. Both current entries map to the
    /// same style and Uid.
    /// </summary>
    static readonly Dictionary<int, (string, int)> VerificationMap = new()
    {
        { (int)VerificationTypes.CheckPaymailAccountAvailability, ("btn-primaty-1 btn-right-image btn-right-image-diia", 2896) },
        { (int)VerificationTypes.GetPayBoxBenefitsInformation, ("btn-primaty-1 btn-right-image btn-right-image-diia", 2896) }
    };

    [Inject]
    IClienveldeNixsContext ClienveldeNixsContext { get; set; }

    public IClienveldeNix ClienveldeNix => ClienveldeNixsContext?.CurrentItem;

    private (string Style, int Uid) GetVerificationData()
    {
        // The pattern rejects a null payment or null type id and binds the id in one step. A
        // missing context also lands here, because ClienveldeNix is then null.
        if (ClienveldeNix?.AllowedVerificationTypeId is not { } verificationTypeId || 
            !VerificationMap.TryGetValue(verificationTypeId, out var data))
        {
            return DefaultVerification;
        }
        return data;
    }

    protected string GetButtonStyle() => GetVerificationData().Style;

    protected int GetUid() => GetVerificationData().Uid;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MainButton>(0);
        builder.AddComponentParameter(1, "OnClickAction", EventCallback.Factory.Create(this, OnClickAction));
        // The nested Combine puts the fixed classes first, the verification style next and the
        // caller's CssClass last.
        builder.AddComponentParameter(2, "CssClass", CssHelper.Combine(CssHelper.Combine("btn-base btn-page-size font-size-28 btn-next-big-size", GetButtonStyle()), CssClass));
        builder.AddComponentParameter(3, "Disabled", IsDisabled);
        builder.AddComponentParameter(4, "DisabledChanged", EventCallback.Factory.Create<bool>(this, DisabledChanged));
        builder.AddComponentParameter(5, "Command", Command);
        builder.AddComponentParameter(6, "ChildContent", (RenderFragment)(content =>
        {
            if (ChildContent == null)
            {
                content.OpenComponent<Translate>(7);
                content.AddComponentParameter(8, "Uid", GetUid());
                content.AddComponentParameter(9, "DefaultValue", "ЗБІЛЬШИТИ СУМУ ПЛАТЕЖУ");
                content.CloseComponent();
            }
            else
            {
                content.AddContent(10, ChildContent);
            }
        }));
        builder.CloseComponent();
    }
}
