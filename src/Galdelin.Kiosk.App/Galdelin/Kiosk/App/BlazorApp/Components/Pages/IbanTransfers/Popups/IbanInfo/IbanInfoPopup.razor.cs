/*
 * Renders a popup from the model's linked account data: the phone and account number, an optional
 * change button, an optional block of transfer limits with a verification badge, a QR code and a
 * close button. BuildRenderTree builds all the markup by hand, with OpenScoped and AddTranslate
 * writing elements and translated text under fixed sequence numbers. Every displayed value comes
 * from read-only properties over Model.IbanData, which supply fallbacks when that data is absent.
 * Pressing change marks the current client payment, closes the popup and opens the account entry
 * page.
 */
using Galdelin.Kiosk.App.BlazorApp.Components.Buttons;
using Galdelin.Kiosk.App.BlazorApp.Components.GlobalComponents.Translator;
using Galdelin.Kiosk.App.BlazorApp.Components.MessageBoxes.Base;
using Galdelin.Kiosk.App.BlazorApp.Components.Primitives.QRCode;
using Galdelin.Kiosk.Common.Interfaces.ClientService;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Garvifen.BusinessObjects.CityId;
using Garvifen.BusinessObjects.MoneyTransfer.Iban;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Pages.IbanTransfers.Popups.IbanInfo
{
    public class IbanInfoPopup : PopupBase<IbanInfoModel>
    {
        /// <summary>
        /// Attribute name added to every element this popup writes. It matches the literal
        /// attribute inside the raw markup strings below, so both must be changed together for
        /// scoped styles to keep applying.
        /// </summary>
        private const string CssScope = "b-rsdkm0e360";

        [Inject]
        public IClienveldeNixsContext ClienveldeNixsContext { get; set; }

        /// <summary>
        /// The null-conditional use in ChangeIbanClickAsync lets the popup still close and navigate
        /// when the context has no current item.
        /// </summary>
        protected IClienveldeNix ClienveldeNix => ClienveldeNixsContext.CurrentItem;

        protected LinkedIbanLimitsData IbanData => Model.IbanData;

        protected CityIdStatus CityIdStatus => IbanData?.CityIdStatus ?? CityIdStatus.Default;
        /// <summary>
        /// Each fallback applies when IbanData?.X yields null. For example, with no data the popup
        /// shows 20 000 of 20 000 per quarter, 5 000 per day and 4 operations per day.
        /// </summary>
        protected decimal AmountPerQuarter => IbanData?.AmountPerQuarter ?? 20_000;
        /// <summary>
        /// Falls back to the quarterly total rather than zero, so missing data reads as the full
        /// quarter still being available.
        /// </summary>
        protected decimal AvailableAmountPerQuarter => IbanData?.AvailableAmountPerQuarter ?? AmountPerQuarter;
        protected decimal AmountPerDay => IbanData?.AmountPerDay ?? 5_000;
        protected decimal CountPerDay => IbanData?.CountPerDay ?? 4;

        protected string Phone => IbanData?.Phone;
        protected string IBAN => IbanData?.IBAN;
        /// <summary>
        /// Both flags default to false. Without data, the change button and the limits block are
        /// hidden, and only the account rows, QR block and close button render.
        /// </summary>
        protected bool AllowChangeIban => IbanData?.AllowChangeIban ?? false;
        protected bool ShowLimits => IbanData?.ShowLimits ?? false;

        /// <summary>
        /// Statuses missing from CityIdStatusViews fall back to the Default entry, so the badge
        /// always has a text uid and an icon class.
        /// </summary>
        protected CityIdStatusView StatusView => CityIdStatusViews.GetValueOrDefault(CityIdStatus, CityIdStatusViews[CityIdStatus.Default]);

        /// <summary>
        /// The flag is written only when a current payment exists, while closing and navigating
        /// happen regardless. The dialog is closed with a true result before the entry page is
        /// loaded.
        /// </summary>
        private Task ChangeIbanClickAsync()
        {
            ClienveldeNix?.Variables.Update("is_change_iban_process", "1", Data.Enums.VariableType.Core);
            UIManager.CloseDialogWindow(Model, true);
            UIManager.LoadIbanTransfersIbanEnterPage();
            return Task.CompletedTask;
        }

        /// <summary>
        /// Sequence numbers are hard-coded per call site and must stay unique and unchanged between
        /// renders so Blazor can diff the tree. Each helper consumes a block of them, which is why
        /// numbers jump by 3 or 4 between calls.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            OpenScoped(builder, 0, "div", "message-box-background message-box-typography message-box");

            OpenScoped(builder, 3, "div", "header-block");
            // Raw markup carries the scope attribute inline because AddMarkupContent does not pass
            // through OpenScoped.
            builder.AddMarkupContent(6, "<div class=\"city-id-refill-image\" b-rsdkm0e360></div>\n        ");
            OpenScoped(builder, 7, "h1", "header-txt");
            AddTranslate(builder, 10, 3125, "IBAN ПІДВ’ЯЗАНО");
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(13, "\n\n    ");

            OpenScoped(builder, 14, "div", "bordered-block");
            OpenScoped(builder, 17, "div", "iban-row");
            OpenScoped(builder, 20, "div", "iban-data");
            builder.OpenElement(23, "p");
            builder.AddAttribute(24, CssScope);
            builder.AddContent(25, Phone);
            builder.CloseElement();
            builder.AddMarkupContent(26, "\n                ");
            builder.OpenElement(27, "p");
            builder.AddAttribute(28, CssScope);
            builder.AddContent(29, IBAN);
            builder.CloseElement();
            builder.CloseElement();
            // The change button is rendered only when AllowChangeIban is true. Its label is passed
            // as ChildContent through a fragment that uses sequence 34 inside its own builder.
            if (AllowChangeIban)
            {
                RenderFragment changeContent = content => AddTranslate(content, 34, 3126, "ЗМІНИТИ");
                builder.OpenComponent<MainButton>(30);
                builder.AddComponentParameter(31, "CssClass", "btn-base btn-secondary-2-border btn-primary-4-border");
                builder.AddComponentParameter(32, "OnClickAction", EventCallback.Factory.Create(this, ChangeIbanClickAsync));
                builder.AddAttribute(33, "ChildContent", changeContent);
                builder.CloseComponent();
            }
            builder.CloseElement();
            builder.AddMarkupContent(37, "\n        ");
            OpenScoped(builder, 38, "p", "hint-txt");
            AddTranslate(builder, 41, 3127, "*До одного № телефону можна підв’язати лише один IBAN");
            builder.CloseElement();
            builder.CloseElement();

            // The whole limits block, badge included, is skipped unless ShowLimits is true.
            if (ShowLimits)
            {
                OpenScoped(builder, 44, "div", "bordered-block limits-block");
                OpenScoped(builder, 47, "div", "limits-header");
                OpenScoped(builder, 50, "p", "limits-title");
                AddTranslate(builder, 53, 3128, "Доступні ліміти по операціям станом на зараз:");
                builder.CloseElement();
                builder.AddMarkupContent(56, "\n                ");
                OpenScoped(builder, 57, "div", "city-id-status");
                OpenScoped(builder, 60, "span", "city-id-status-txt");
                // Badge text and icon come from StatusView. For example, Gold yields uid 3143,
                // default text Gold and icon class city-id-gold-icon-image.
                AddTranslate(builder, 63, StatusView.Uid, StatusView.DefaultValue);
                builder.CloseElement();
                builder.AddMarkupContent(66, "\n                    ");
                OpenScoped(builder, 67, "div", StatusView.IconCssClass);
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(70, "\n\n            ");

                OpenScoped(builder, 71, "div", "limits-row");

                OpenScoped(builder, 74, "div", "limit-item");
                OpenScoped(builder, 77, "p", "limit-caption");
                AddTranslate(builder, 80, 3108, "Сума в квартал");
                builder.CloseElement();
                builder.AddMarkupContent(83, "\n                    ");
                OpenScoped(builder, 84, "p", "limit-value");
                OpenScoped(builder, 87, "span", "available");
                // The available quarterly amount goes into Translate as FormatParam, next to a
                // default text holding a {0:C0} placeholder. The quarterly total below uses the
                // same pattern.
                AddTranslate(builder, 90, 3109, "{0:C0} грн", AvailableAmountPerQuarter);
                builder.CloseElement();
                builder.AddMarkupContent(94, "\n                        ");
                OpenScoped(builder, 95, "span", "available");
                AddTranslate(builder, 98, 3113, "з");
                builder.CloseElement();
                builder.AddMarkupContent(101, "\n                        ");
                builder.OpenElement(102, "span");
                builder.AddAttribute(103, CssScope);
                AddTranslate(builder, 104, 3110, "{0:C0} грн", AmountPerQuarter);
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(108, "\n                <div class=\"limit-separator\" b-rsdkm0e360></div>\n                ");

                OpenScoped(builder, 109, "div", "limit-item");
                OpenScoped(builder, 112, "p", "limit-caption");
                AddTranslate(builder, 115, 3114, "Сума на добу");
                builder.CloseElement();
                builder.AddMarkupContent(118, "\n                    ");
                OpenScoped(builder, 119, "p", "limit-value");
                AddTranslate(builder, 122, 3111, "{0:C0} грн*", AmountPerDay);
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(126, "\n                <div class=\"limit-separator\" b-rsdkm0e360></div>\n                ");

                OpenScoped(builder, 127, "div", "limit-item");
                OpenScoped(builder, 130, "p", "limit-caption");
                AddTranslate(builder, 133, 3115, "Кількість на добу");
                builder.CloseElement();
                builder.AddMarkupContent(136, "\n                    ");
                OpenScoped(builder, 137, "p", "limit-value");
                AddTranslate(builder, 140, 3112, "{0:N0} шт*", CountPerDay);
                builder.CloseElement();
                builder.CloseElement();

                builder.CloseElement();
                builder.AddMarkupContent(144, "\n\n            ");
                OpenScoped(builder, 145, "p", "hint-txt");
                AddTranslate(builder, 148, 3116, "*залежить від постачальника послуг. В деяких випадках може бути менше або більше зазначеної");
                builder.CloseElement();
                builder.CloseElement();
            }

            OpenScoped(builder, 151, "div", "upgrade-block");
            OpenScoped(builder, 154, "div", "upgrade-qr");
            // The QR code encodes a fixed address at size 126 with uid 3129, independent of
            // IbanData, so it appears for every status and even without data.
            builder.OpenComponent<QrCode>(157);
            builder.AddComponentParameter(158, "Uid", 3129);
            builder.AddComponentParameter(159, "Size", 126);
            builder.AddComponentParameter(160, "Value", "https://portal.example/ua/cabinet/login");
            builder.CloseComponent();
            builder.CloseElement();
            builder.AddMarkupContent(161, "\n        ");
            OpenScoped(builder, 162, "p", "upgrade-txt");
            AddTranslate(builder, 165, 3130, "Щоб підвищити статус скануйте QR-код та заходьте в особистий кабінет у розділ “Верифікація CityID”");
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(168, "\n\n    ");

            // The close button invokes OnClose, unlike the change path, which closes through
            // UIManager with a true result.
            builder.OpenComponent<ClosePopupButton>(169);
            builder.AddComponentParameter(170, "CssClass", "message-box-close-btn");
            builder.AddComponentParameter(171, "OnClickAction", EventCallback.Factory.Create(this, OnClose));
            builder.CloseComponent();

            builder.CloseElement();
        }

        /// <summary>
        /// Opens an element and adds its class and scope attribute, consuming sequence, sequence +
        /// 1 and sequence + 2. For example, OpenScoped(builder, 3, ...) uses 3 to 5, so the next
        /// call starts at 6. The caller must close the element.
        /// </summary>
        private static void OpenScoped(RenderTreeBuilder builder, int sequence, string element, string cssClass)
        {
            builder.OpenElement(sequence, element);
            builder.AddAttribute(sequence + 1, "class", cssClass);
            builder.AddAttribute(sequence + 2, CssScope);
        }

        /// <summary>
        /// Adds a Translate component with a uid and fallback text, consuming three sequence
        /// numbers.
        /// </summary>
        private static void AddTranslate(RenderTreeBuilder builder, int sequence, int uid, string defaultValue)
        {
            builder.OpenComponent<Translate>(sequence);
            builder.AddComponentParameter(sequence + 1, "Uid", uid);
            builder.AddComponentParameter(sequence + 2, "DefaultValue", defaultValue);
            builder.CloseComponent();
        }

        /// <summary>
        /// Works like the overload above but also passes FormatParam, consuming four numbers. For
        /// example, sequence 90 uses 90 to 93, so the following markup takes 94.
        /// </summary>
        private static void AddTranslate(RenderTreeBuilder builder, int sequence, int uid, string defaultValue, object formatParam)
        {
            builder.OpenComponent<Translate>(sequence);
            builder.AddComponentParameter(sequence + 1, "Uid", uid);
            builder.AddComponentParameter(sequence + 2, "DefaultValue", defaultValue);
            builder.AddComponentParameter(sequence + 3, "FormatParam", formatParam);
            builder.CloseComponent();
        }

        /// <summary>
        /// Static table shared by all popup instances. The Default entry must exist because
        /// StatusView indexes it directly as the fallback, and a missing key would throw there.
        /// </summary>
        private static readonly Dictionary<CityIdStatus, CityIdStatusView> CityIdStatusViews = new()
        {
            { CityIdStatus.Default, new(3141, "Без верифікації", "city-id-default-icon-image") },
            { CityIdStatus.Silver, new(3142, "Silver", "city-id-silver-icon-image") },
            { CityIdStatus.Gold, new(3143, "Gold", "city-id-gold-icon-image") }
        };
        /// <summary>
        /// Uid and DefaultValue feed AddTranslate for the badge text, and IconCssClass becomes the
        /// class of the badge icon div.
        /// </summary>
        protected record CityIdStatusView(int Uid, string DefaultValue, string IconCssClass);
    }
}
