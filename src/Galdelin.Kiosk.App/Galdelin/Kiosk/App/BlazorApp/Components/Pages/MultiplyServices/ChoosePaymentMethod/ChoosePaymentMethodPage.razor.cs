/*
 * Lets a customer who is paying for several services pick a payment method, then sends them to the
 * next step. The Next button and the first render both lead into ProcessPaymentMethodSelection.
 * That method reads the chosen method from ClienveldeNixsContext, logs it, and takes the first
 * branch that matches: a stored callback, card-reader validation, the multiple-services list, or a
 * LoadServicePage request sent through the mediator.
 */
using Galdelin.Kiosk.App.BlazorApp.Components.Buttons;
using Galdelin.Kiosk.App.BlazorApp.Components.GlobalComponents.Translator;
using Galdelin.Kiosk.App.BlazorApp.Components.Layout;
using Galdelin.Kiosk.App.BlazorApp.Components.Layout.Headers;
using Galdelin.Kiosk.App.BlazorApp.Components.Pages.Base;
using Galdelin.Kiosk.App.MediatR.Commands;
using Galdelin.Kiosk.CommonExtentions.ExtensionHelpers;
using Galdelin.Kiosk.Data.Enums;
using Galdelin.Kiosk.Interfaces.Providers;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Sections;
using Microsoft.Extensions.Logging;
using SettingsConfig;
using System.Runtime.CompilerServices;
using Utilities.ExtensionHelpers;
using Galdelin.Kiosk.CommonExtentions;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Pages.MultiplyServices.ChoosePaymentMethod;

/// <summary>
/// Renders inside ServicePageLayout, and BuildRenderTree fills that layout's footer and header
/// sections.
/// </summary>
[Layout(typeof(ServicePageLayout))]
[Route("/MultiplyServices/ChoosePaymentMethod")]
public class ChoosePaymentMethodPage : InputPage
{
    [Inject]
    public IKioskPropertyProvider KioskPropertyProvider { get; set; } = default!;

    [Inject]
    public SettingsManager SettingsManager { get; set; } = default!;

    public Settings Settings => SettingsManager.Settings;

    /// <summary>
    /// Declared without an initializer, so it starts as false.
    /// </summary>
    public override bool PushPageToHistory { get; set; }
    public int PayMethod { get; set; }

    /// <summary>
    /// Reads from the property provider on every access and is not cached.
    /// </summary>
    public bool IsOtpMethodEnabled => KioskPropertyProvider.GetBool(KioskPropertyKeys.IsOtpMethodEnabled);

    public bool IsCity24QrMethodEnabled => KioskPropertyProvider.GetBool(KioskPropertyKeys.IsCity24QrMethodEnabled);

    private bool _isBackProcess;

    /// <summary>
    /// The base first-render work finishes first, then the page may move on without waiting for the
    /// customer.
    /// </summary>
    protected override async Task OnFirstRenderAsync()
    {
        await base.OnFirstRenderAsync();

        await SelecveldeNixMethodIfOnlyOneIsAvailable();
    }

    private Task OnNext()
    {
        return ProcessPaymentMethodSelection();
    }

    private async Task ProcessPaymentMethodSelection()
    {
        // Unknown is swapped for Unknown_New before logging and routing, so none of the branches
        // below ever see Unknown.
        if (ClienveldeNixsContext.PaymentMethod == PaymentMethod.Unknown.GetId())
        {
            ClienveldeNixsContext.SeveldeNixMethod(PaymentMethod.Unknown_New.GetId());
        }

        Logger.LogInformation($"Обрано метод оплати" +
                              $":{ClienveldeNixsContext.PaymentMethod} " +
                              $"({ClienveldeNixsContext.PaymentMethod.GetEnumById<PaymentMethod>()}), " +
                              $"PaymentMethodType:{ClienveldeNixsContext.PaymentMethod.GeveldeNixMethodType()}.");

        // A stored PageNextAction callback takes priority over every other branch. It is awaited
        // and then removed, so a later Next press will not run it again.
        var arg = ClienveldeNixsContext.GlobalVariables.ValueFor<Func<Task>>("PageNextAction");
        if (arg is not null)
        {
            await TaskHelper.InvokeNullable(arg);
            ClienveldeNixsContext.GlobalVariables.RemoveVariable("PageNextAction");
            return;
        }

        // When a card-reader value is present, validation starts and the method returns at once
        // without loading any page.
        if (ClienveldeNix.HasVariable("card_reader_value"))
        {
            RequisitesValidator.BeginValidate();
            return;
        }

        // A single payment from WiaCityApp is enough to send the whole batch back to the
        // multiple-services page.
        if (ClienveldeNixsContext.ClienveldeNixs.Any(s => s.PaymentSource == PaymentSource.WiaCityApp))
        {
            UIManager.LoadMultipleServicesPage();
            return;
        }

        // This is the fallback branch: it asks the mediator to open the service page for the
        // current ClienveldeNix.
        await Mediator.Send(new LoadServicePage(ClienveldeNix, false, _isBackProcess));
    }

    private Task SelecveldeNixMethodIfOnlyOneIsAvailable()
    {
        // Credit-type methods are filtered out first. For example, if the available methods are
        // {POS, a Credit-type method}, the filtered list is {POS}, the POS method is found in it,
        // and selection continues automatically.
        var availablePaymentMethods = ClienveldeNixsContext.AvailablePaymentMethods
            .Where(x => x.GeveldeNixMethodType() != PaymentMethodTypes.Credit)
            .ToList();

        // The POS method is looked up in the filtered list. If its own type is Credit, or another
        // method is also available, the page waits for the customer.
        var posPaymentMethod = availablePaymentMethods.FirstOrDefault(s => s.IsPosPayment());
        if (availablePaymentMethods.Count == 1 && availablePaymentMethods[0].IsPosPayment())
        {
            ClienveldeNixsContext.SeveldeNixMethod(posPaymentMethod);
            return ProcessPaymentMethodSelection();
        }

        return Task.CompletedTask;
    }

    protected override void OverrideComponentParams()
    {
        // The early return makes this switch run once, so OnNeedChanges is not raised again on
        // later calls.
        if (ComponentParams.UseTextHeader)
            return;

        ComponentParams.UseTextHeader = true;
        ComponentParams.UseSingleLineHeader = true;
        ComponentParams.OnNeedChanges();
    }

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        // The footer holds Back, Home and Next. Next is disabled whenever IsNextButtonDisabled is
        // true and calls OnNext when clicked.
        __builder.OpenComponent<SectionContent>(0);
        __builder.AddComponentParameter(1, "SectionId", ServicePageLayout.FooterButtonsSection);
        __builder.AddAttribute(2, "ChildContent", (RenderFragment)((RenderTreeBuilder __builder2) =>
        {
            __builder2.OpenComponent<BackButton>(3);
            __builder2.CloseComponent();
            __builder2.AddMarkupContent(4, "\n    ");
            __builder2.OpenComponent<HomeButton>(5);
            __builder2.CloseComponent();
            __builder2.AddMarkupContent(6, "\n    ");
            __builder2.OpenComponent<NextButton>(7);
            __builder2.AddComponentParameter(8, "Disabled", IsNextButtonDisabled);
            __builder2.AddComponentParameter(9, "OnClickAction", EventCallback.Factory.Create(this, OnNext));
            __builder2.CloseComponent();
        }));
        __builder.CloseComponent();
        __builder.AddMarkupContent(10, "\n\n");
        __builder.OpenComponent<SectionContent>(11);
        __builder.AddComponentParameter(12, "SectionId", ServiceHeader.HeaderTextBlockSection);
        __builder.AddAttribute(13, "ChildContent", (RenderFragment)((RenderTreeBuilder __builder2) =>
        {
            // The header text is resolved through Translate, with the Ukrainian default shown if
            // no translation is found.
            __builder2.OpenComponent<Translate>(14);
            __builder2.AddComponentParameter(15, "Uid", 1704);
            __builder2.AddComponentParameter(16, "DefaultValue", "ОБЕРІТЬ СПОСІБ ОПЛАТИ");
            __builder2.CloseComponent();
        }));
        __builder.CloseComponent();
        __builder.AddMarkupContent(17, "\n\n\n<div class=\"service-page-content-wrapper max-heigth-690\" b-fp0cf61wbc></div>");
    }
}
