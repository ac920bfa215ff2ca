/*
 * Shows a popup saying the phone number is not linked to an IBAN, with a QR code for linking
 * online and, when available, a button to link on the kiosk. On initialization it looks up the
 * services for the phone-link page and keeps the first, and that result decides whether the kiosk
 * button is rendered. Pressing that button runs the model's OK callback and copies the phone
 * number from the current payment. It then drops invalid payments, switches the current payment to
 * the link service and sends a MediatR command to load its page. The render tree is built by hand
 * with a translation helper that reserves extra sequence numbers.
 */
using Galdelin.Kiosk.App.BlazorApp.Components.Buttons;
using Galdelin.Kiosk.App.BlazorApp.Components.GlobalComponents.Translator;
using Galdelin.Kiosk.App.BlazorApp.Components.MessageBoxes.Base;
using Galdelin.Kiosk.App.BlazorApp.Components.Primitives.QRCode;
using Galdelin.Kiosk.App.Extensions;
using Galdelin.Kiosk.App.MediatR.Commands;
using Galdelin.Kiosk.Common.Interfaces.ClientService;
using Galdelin.Kiosk.CommonExtentions;
using Galdelin.Kiosk.Data.Model.Services;
using Galdelin.Kiosk.Data.Enums;
using Interfaces;
using MediatR;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Logging;
namespace Galdelin.Kiosk.App.BlazorApp.Components.Pages.IbanTransfers.Popups.IbanNotLinked;

public class IbanNotLinkedPopup : PopupBase<IbanNotLinkedModel>
{
    private const string CssScope = "b-f3rtiwk3nh";

    [Inject] public IServiceDictionary ServiceDictionary { get; set; } = null!;
    [Inject] public IClienveldeNixsContext ClienveldeNixsContext { get; set; } = null!;
    [Inject] public IMediator Mediator { get; set; } = null!;


    /// <summary>
    /// True only when OnInitializedAsync found a link service; BuildRenderTree reads it to decide
    /// whether the kiosk link button appears.
    /// </summary>
    public bool HasLinkIbanService { get; private set; }

    public Service? LinkService { get; private set; }

    protected override async Task OnInitializedAsync()
    {
        // Only the first service returned for this page is used; an empty result leaves
        // LinkService null and hides the button. The base popup's Token is passed to the lookup.
        var services = await ServiceDictionary.GetServicesByPageAsync("IbanTransfers/PhoneLink", Token);
        LinkService = services.FirstOrDefault();
        HasLinkIbanService = LinkService  is not null;
    }
    
    private async Task LinkOnTerminalClickAsync()
    {
        // The model's OK callback runs before anything else, whether or not a link service is set.
        await Model.OnOk.SafeInvokeAsync();

        if (LinkService != null)
        {
            Logger.LogInformation($"Перехід на сторінку підв'язування IBAN до номера телефону, Сервіс: {LinkService.Id}");
            
            // Starts empty; tel_number is added only when the current payment already holds it, so
            // the new service starts with at most that one screen variable.
            Dictionary<string, (object Value, VariableType Type)> variables = new();

            // The phone number is read before RemoveInvalidPayments, after which the code has to
            // check again for a current payment, so it is taken from the payment that was current
            // at the click.
            if (ClienveldeNixsContext.CurrentItem!.TryGetVariable<string>("tel_number", out var telNumber))
            {
                variables.Add("tel_number", (telNumber, VariableType.screen));
            }
            
            ClienveldeNixsContext.RemoveInvalidPayments();
            // If no payment is current after the cleanup, the kiosk loads its default page and the
            // link service is never set.
            if (ClienveldeNixsContext.CurrentItem is null)
            {
                Logger.LogWarning("Немає поточного платежу для переходу на сервіс підв'язування IBAN");
                UIManager.LoadDefaultPage();
                return;
            }
            
            // The current payment switches to the link service with the copied variables, and
            // LoadServicePage is then sent for that same payment with both flags true.
            ClienveldeNixsContext.CurrentItem.SetService(LinkService, variables);
            await Mediator.Send(new LoadServicePage(ClienveldeNixsContext.CurrentItem, true, true));
        }
        else
        {
            UIManager.CloseDialogWindow(Model, true);
        }
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "message-box-background message-box-typography message-box");
        builder.AddAttribute(2, CssScope);

        // Заголовок
        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "header-block");
        builder.AddAttribute(5, CssScope);
        builder.OpenElement(6, "h1");
        builder.AddAttribute(7, "class", "header-txt");
        builder.AddAttribute(8, CssScope);
        AddTranslate(builder, 9, 3131, "№ ТЕЛЕФОНУ НЕ ПІДВ’ЯЗАНО ДО IBAN");
        builder.CloseElement();
        builder.CloseElement();

        builder.AddMarkupContent(12, "\n\n    ");

        // Картка з QR-кодом
        builder.OpenElement(13, "div");
        builder.AddAttribute(14, "class", "card-block");
        builder.AddAttribute(15, CssScope);

        builder.OpenElement(16, "div");
        builder.AddAttribute(17, "class", "card-text");
        builder.AddAttribute(18, CssScope);

        builder.OpenElement(19, "p");
        builder.AddAttribute(20, "class", "card-title");
        builder.AddAttribute(21, CssScope);
        // The default text holds a line break tag, so this is the only call that asks the helper
        // for markup. It takes sequence numbers 22 to 25, and the next frame uses 26.
        AddTranslate(builder, 22, 3132, "Підключення телефону на сайті<br>galdelin швидко →", true);
        builder.CloseElement();

        builder.AddMarkupContent(26, "\n            ");

        builder.OpenElement(27, "p");
        builder.AddAttribute(28, "class", "card-subtitle");
        builder.AddAttribute(29, CssScope);
        AddTranslate(builder, 30, 3133, "Сфотографуйте та відправте кому треба");
        builder.CloseElement();

        builder.CloseElement();

        builder.AddMarkupContent(33, "\n        ");

        builder.OpenElement(34, "div");
        builder.AddAttribute(35, "class", "card-qr");
        builder.AddAttribute(36, CssScope);
        builder.OpenComponent<QrCode>(37);
        builder.AddComponentParameter(38, "Uid", 3134);
        builder.AddComponentParameter(39, "Size", 197);
        builder.AddComponentParameter(40, "Value", "https://galdelin.example/ua/cabinet/city-id-about?utm_source=ptks&utm_medium=cityid-ptks&utm_campaign=cityid");
        builder.CloseComponent();
        builder.CloseElement();

        builder.CloseElement();

        // Кнопка підключення на терміналі
        if (HasLinkIbanService)
        {
            builder.OpenElement(41, "div");
            builder.AddAttribute(42, "class", "footer-block");
            builder.AddAttribute(43, CssScope);
            builder.OpenComponent<GreenSolidButton>(44);
            builder.AddComponentParameter(45, "CssClass", "link-on-terminal-btn");
            builder.AddComponentParameter(46, "OnClickAction", EventCallback.Factory.Create(this, LinkOnTerminalClickAsync));
            builder.AddAttribute(47, "ChildContent", (RenderFragment)(content => AddTranslate(content, 48, 3135, "ПІДКЛЮЧИТИ НА ТЕРМІНАЛІ")));
            builder.CloseComponent();
            builder.CloseElement();
        }

        // Кнопка закриття
        builder.OpenComponent<ClosePopupButton>(51);
        builder.AddComponentParameter(52, "CssClass", "message-box-close-btn");
        builder.AddComponentParameter(53, "OnClickAction", EventCallback.Factory.Create(this, OnClose));
        builder.CloseComponent();

        builder.CloseElement();
    }

    /// <summary>
    /// UseMarkupString is added at sequence+3 only when requested, so callers reserve four numbers
    /// when passing true and three otherwise. For example, 30 without markup takes 30 to 32, and
    /// the next frame is 33.
    /// </summary>
    private static void AddTranslate(RenderTreeBuilder builder, int sequence, int uid, string defaultValue, bool useMarkupString = false)
    {
        builder.OpenComponent<Translate>(sequence);
        builder.AddComponentParameter(sequence + 1, "Uid", uid);
        builder.AddComponentParameter(sequence + 2, "DefaultValue", defaultValue);
        if (useMarkupString)
            builder.AddComponentParameter(sequence + 3, "UseMarkupString", true);
        builder.CloseComponent();
    }
}
