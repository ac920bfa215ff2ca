/*
 * Lets the customer pick how to verify identity before a payment continues. On initialization it
 * reads the available methods from the client payment context. A single method is selected
 * automatically; otherwise the factory turns each method into a VerificationMethodModel, which is
 * shown as a VerificationMethodButton. Every selection, manual or automatic, goes through
 * SelectMethodAsync, which passes the model to the verification manager to load the next page.
 */
using Galdelin.Kiosk.App.BlazorApp.Components.Buttons;
using Galdelin.Kiosk.App.BlazorApp.Components.GlobalComponents.Translator;
using Galdelin.Kiosk.App.BlazorApp.Components.Layout.Popup;
using Galdelin.Kiosk.App.BlazorApp.Components.Layout.Popup.Headers;
using Galdelin.Kiosk.App.BlazorApp.Components.MessageBoxes.Base;
using Galdelin.Kiosk.App.BlazorApp.Components.Pages.Verification.Data;
using Galdelin.Kiosk.App.BlazorApp.Services.Interfaces;
using Galdelin.Kiosk.Data.Repository.Services;
using MediatR;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Sections;
using Microsoft.Extensions.Logging;
using Garvifen.BusinessObjects.Verification;
using System.Linq;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Pages.Verification.ChooseMethod;

public class ChooseMethodPopup : PopupBase<ChooseMethodModel>, Galdelin.Kiosk.Interfaces.UI.IPaymentContinuation
{
    #region Parameters
    [Inject] protected Galdelin.Kiosk.Common.Interfaces.ClientService.IClienveldeNixsContext ClienveldeNixsContext { get; set; } = null!;
    [Inject] protected ContentRepository ContentRepository { get; set; } = null!;
    [Inject] public IMediator Mediator { get; set; } = null!;
    [Inject] public global::Interfaces.Languages.ILanguageContext LanguageContext { get; set; } = null!;
    [Inject] public IVerificationManager VerificationManager { get; set; } = null!;
    [Inject] public IVerificationMethodModelFactory MethodModelFactory { get; set; } = null!;

    /// <summary>
    /// Stays null on the single-method path and until the models are built; while it is null, the
    /// buttons block renders empty.
    /// </summary>
    public ICollection<VerificationMethodModel>? VerificationMethods { get; set; }

    #endregion Parameters

    #region Methods

    protected Task OnClose()
    {
        UIManager.CloseDialogWindow(true);
        return Task.CompletedTask;
    }

    protected override async Task OnInitializedAsync()
    {
        // Set before the base initialization runs, so the value is already in place there.
        ComponentParams.UseSingleLineHeader = true;

        await base.OnInitializedAsync();
        Logger.LogInformation($"Відкриття вікна вибору методів верифікації");

        await InitializeAsync();
    }

    protected async Task InitializeAsync()
    {
        var methods = ClienveldeNixsContext.VerificationInfo?.VerificationMethods;

        // With exactly one method, its model is built and selected at once. The method returns
        // before VerificationMethods is set, so no button list is rendered.
        if (methods?.Count == 1)
        {
            var single = methods.First();
            Logger.LogInformation($"Доступний 1 метод верифікації ({single.VerificationMethodName}), застосовуємо автовибір.");
            await SelectMethodAsync(await GetVerificationMethodModel(single));
            return;
        }

        methods ??= new List<VerificationMethod>();
        await CheckMultimedia(methods);

        // Select is lazy, so Task.WhenAll enumerates it and starts one factory call per method
        // together. The models come back in method order whatever order the calls finish in:
        // methods A, B, C yield A, B, C. An empty list gives an empty array and no buttons.
        var tasks = methods.Select(GetVerificationMethodModel);

        VerificationMethods = await Task.WhenAll(tasks);

        UIManager.CloseValidationWindow();
    }

    protected async Task SelectMethodAsync(VerificationMethodModel model)
    {
        // A type id of 0 stops selection: info message 2141 is shown with argument 10, and no page
        // loads.
        if (model.VerificationTypeId == (int)VerificationType.None)
        {
            UIManager.ShowInfoMessageBox(2141, 10);
            return;
        }

        Logger.LogInformation($"Обрано метод верифікації: '{LanguageContext.Translate(model?.TextHeader ?? 0)}'.");
        // Two-step navigation: the document-type selection page is tried first. Only when that
        // call returns false is the verification page, or its default, loaded.
        var result = await VerificationManager.LoadSelectDocTypeVerificationPage(model);

        if (result) return;

        await VerificationManager.LoadVerificationPageOrDefault(model);
    }

    #endregion Methods

    #region Service methods

    private Task CheckMultimedia(ICollection<VerificationMethod> methods)
        => MethodModelFactory.CheckMultimediaAsync(methods);

    private Task<VerificationMethodModel> GetVerificationMethodModel(VerificationMethod method)
        => MethodModelFactory.GetVerificationMethodModelAsync(method);

    #endregion Service methods

    #region Layout

    private const string CssScope = "b-4dj7jgap7c";

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PopupServicePageLayout>(0);
        builder.AddComponentParameter(1, "OnCloseAction", EventCallback.Factory.Create(this, OnClose));
        builder.AddAttribute(2, "Body", (RenderFragment)(body =>
        {
            body.OpenComponent<SectionContent>(3);
            body.AddComponentParameter(4, "SectionId", PopupServicePageLayout.FooterButtonsSection);
            body.AddAttribute(5, "ChildContent", (RenderFragment)(footer =>
            {
                footer.OpenComponent<BackButton>(6);
                footer.AddComponentParameter(7, "OnClickAction", EventCallback.Factory.Create(this, OnClose));
                footer.CloseComponent();
            }));
            body.CloseComponent();

            // Opened without ChildContent, so this popup leaves the header icon slot empty.
            body.OpenComponent<SectionContent>(9);
            body.AddComponentParameter(10, "SectionId", PopupServiceHeader.HeaderServiceIconSection);
            body.CloseComponent();

            body.OpenComponent<SectionContent>(12);
            body.AddComponentParameter(13, "SectionId", PopupServiceHeader.HeaderTextBlockSection);
            body.AddAttribute(14, "ChildContent", (RenderFragment)(header =>
            {
                header.OpenComponent<Translate>(15);
                header.AddComponentParameter(16, "Uid", 2433);
                header.AddComponentParameter(17, "DefaultValue", "ВИБЕРІТЬ СПОСІБ ЗБІЛЬШЕННЯ ПЛАТЕЖУ ДО 29 999 ГРН");
                header.CloseComponent();
            }));
            body.CloseComponent();

            body.OpenElement(19, "div");
            body.AddAttribute(20, "class", "stack-panel-vertical content-block");
            body.AddAttribute(21, CssScope);

            body.OpenComponent<Translate>(22);
            body.AddComponentParameter(23, "Uid", 2133);
            body.AddComponentParameter(24, "CssClass", "heder-content");
            body.AddComponentParameter(25, "DefaultValue", "Для проведення платежу виберіть спосіб збільшення ліміту");
            body.CloseComponent();

            body.OpenElement(27, "div");
            body.AddAttribute(28, "class", "stack-panel-vertical buttons-block");
            body.AddAttribute(29, CssScope);
            if (VerificationMethods != null)
            {
                foreach (var method in VerificationMethods)
                {
                    body.OpenComponent<VerificationMethodButton>(30);
                    body.AddComponentParameter(31, "MethodModel", method);
                    // foreach gives each iteration its own method variable, so each button's
                    // lambda selects the method it was rendered for. Repeating sequence numbers in
                    // every iteration is the normal way to write loops in a render tree.
                    body.AddComponentParameter(32, "OnClickAction", EventCallback.Factory.Create(this, () => SelectMethodAsync(method)));
                    body.CloseComponent();
                }
            }
            body.CloseElement();
            body.CloseElement();
        }));
        builder.CloseComponent();
    }

    #endregion Layout
}
