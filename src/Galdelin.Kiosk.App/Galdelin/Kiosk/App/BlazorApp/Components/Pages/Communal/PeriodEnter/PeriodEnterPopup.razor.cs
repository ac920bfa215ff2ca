/*
 * Backs the billing-period popup. On load it fills the two-segment input with any dates already
 * stored. The save button stays disabled until both segments are complete, parse as dates, and the
 * start is before the end. On save it writes the parsed dates into the communal info and closes.
 * That info is the model's CommunalInfo when set, otherwise the current payment item's context.
 */
using Galdelin.Kiosk.App.BlazorApp.Components.Buttons;
using Galdelin.Kiosk.App.BlazorApp.Components.Inputs.RegexInputs.SegmentedRegexInput;
using Galdelin.Kiosk.App.BlazorApp.Components.Keyboards;
using Galdelin.Kiosk.App.BlazorApp.Components.Layout.Popup;
using Galdelin.Kiosk.App.BlazorApp.Components.MessageBoxes.Base;
using Galdelin.Kiosk.App.BlazorApp.State.Interfaces.Inputs;
using Galdelin.Kiosk.Common.Interfaces.ClientService;
using Interfaces.Languages;
using Microsoft.AspNetCore.Components;
using Galdelin.Kiosk.App.BlazorApp.Components.GlobalComponents.Translator;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Pages.Communal.PeriodEnter
{
    public partial class PeriodEnterPopup : PopupBase<PeriodEnterPopupModel>
    {
        [Inject] public IInputMediator InputMediator { get; set; } = null!;
        [Inject] public ILanguageContext LanguageContext { get; set; } = null!;
        [Inject] public IClienveldeNixsContext ClienveldeNixsContext { get; set; } = null!;

        protected override bool NeedSyncContext => true;

        protected SegmentedRegexInput Input { get; set; }

        public bool InputComplete { get; set; }
        /// <summary>
        /// Re-evaluated on each render. Equal start and end dates keep the button disabled, because
        /// CheckPeriod requires the start to be strictly earlier.
        /// </summary>
        protected virtual bool IsNextButtonDisabled => !InputComplete || !CheckPeriod();

        protected override async Task OnLoadedAsync()
        {
            await base.OnLoadedAsync();

            // The model's info takes precedence over the current payment item's.
            var res = Model.CommunalInfo ?? ClienveldeNixsContext.CurrentItem.CommunalInfoContext;

            if (res?.DateFrom != null)
            {
                // Each date is formatted as dd.MM.yy and the two are joined by the separator, so 1
                // Mar 2024 to 31 Mar 2024 becomes "01.03.24-31.03.24".
                if (res.DateFrom != null)
                    await Input.SetContent(
                        $"{res.DateFrom.Value:dd.MM.yy}{Input.TextSeparator}{res.DateTo!.Value:dd.MM.yy}");
            }
        }

        public async Task OnBack()
        {
            await OnClose();
        }

        public async Task OnNext()
        {
            if (Input is not null)
            {
                var res = Model.CommunalInfo ?? ClienveldeNixsContext.CurrentItem.CommunalInfoContext;
                // If parsing fails, the stored dates are left unchanged but the popup still
                // closes.
                if (res != null && GetPeriod(out var dateFrom, out var dateTo))
                {
                    res.DateFrom = dateFrom;
                    res.DateTo = dateTo;
                }
            }

            await OnClose();
        }

        private bool GetPeriod(out DateTime dateFrom, out DateTime dateTo)
        {
            // Out parameters must be assigned before returning, and MinValue is what callers get
            // when parsing fails.
            dateFrom = dateTo = DateTime.MinValue;

            var dts = Input.Text.Split(Input.TextSeparator);

            // With "01.03.24-31.03.24", each half is parsed separately by DateTime.TryParse using
            // the current culture. Because of short-circuiting, dateTo stays MinValue if the first
            // half fails.
            return DateTime.TryParse(dts[0], out dateFrom) && DateTime.TryParse(dts[1], out dateTo);
        }

        private bool CheckPeriod() => GetPeriod(out var dateFrom, out var dateTo) && dateFrom < dateTo;

        public override async Task OnClose()
        {
            await base.OnClose();
        }

        protected string Translate(string uid, string defaultValue) =>
            LanguageContext.Translate(uid, defaultValue);
    }
}
