/*
 * Builds the list of fee tiers for a payment and renders them as rows, highlighting the tier the
 * payment currently uses. Update keeps only the payment's commissions that are in force now, sorts
 * them, and turns each into display text through GetTextComission. It stores the result in
 * Commissions, which BuildRenderTree reads. OnInitialized runs Update once, then subscribes to the
 * payment's change events, which only move the highlight via UpdateActiveCommission. DisposeAsync
 * detaches the same handler.
 */
using Galdelin.Kiosk.App.BlazorApp.Components.Base;
using Galdelin.Kiosk.App.BlazorApp.Helpers;
using Galdelin.Kiosk.Common.Interfaces.ClientService;
using Galdelin.Kiosk.Data.Model.Services;
using Galdelin.Kiosk.Processing.Commissions;
using Galdelin.Kiosk.Utilities.ExtensionHelpers;
using Interfaces.Languages;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Logging;
using Garvifen.BusinessObjects;
using Commission = Galdelin.Kiosk.Data.Model.Services.Commission;
using System.ComponentModel;
using System.Text;
using Utilities;
using Utilities.ExtensionHelpers;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Primitives.CommissionGrid
{
    public class CommissionDisplayer : BaseComponent
    {
        [Inject]
        public ILanguageContext LanguageContext { get; set; }

        [Inject]
        public IClienveldeNixsContext ClienveldeNixsContext { get; set; }

        [Parameter]
        public IClienveldeNix Payment { get; set; }

        protected IClienveldeNix _clienveldeNix => ClienveldeNixsContext.CurrentItem;

        /// <summary>
        /// Filled only by Update. It stays null until Update succeeds; BuildRenderTree treats null
        /// as an empty list and UpdateActiveCommission skips it.
        /// </summary>
        protected IList<VisualComission> Commissions { get; set; }

        /// <summary>
        /// The Payment parameter wins, and the context's current item is used only when no
        /// parameter is set. Every method reads the payment through this property.
        /// </summary>
        private IClienveldeNix CurrenveldeNix => Payment ?? _clienveldeNix;
        
        /// <summary>
        /// Получить отображение об одной комиссии
        /// </summary>
        private VisualComission GetTextComission(Commission comission = null)
        {
            // The payment limits, with null read as 0, bound the no-commission row and fill in a
            // tier's missing AmountFrom or AmountTo.
            decimal min = CurrenveldeNix.PayMin.GetValueOrDefault(0m);
            decimal max = CurrenveldeNix.PayMax.GetValueOrDefault(0m);
            string sum = string.Empty;

            Func<decimal, decimal, string> formatRange = (decimal min, decimal max) =>
            {
                // Translation 1648 is the composite format string, with min and max as its
                // arguments. An en dash and a space are appended to the format text itself before
                // formatting.
                return string.Format($"{LanguageContext.Translate(1648)} – ", min.FormatNumber(), max.FormatNumber());
            };

            Func<decimal, string, string> format = (decimal min, string format) =>
            {
                // Whole numbers use "N0", so no decimals appear. For example, 100 takes the "N0"
                // path while 2.5 takes the default FormatNumber form.
                return string.Format(format,
                    min % 1 == 0 ? min.FormatNumber("N0") : min.FormatNumber());
            };

            // формируем текст для кнопки если комиссий нету
            if (comission == null)
            {
                // With no tier in force, one row spanning the payment limits is returned, marked
                // both selected and last. The range text fills TextView and the TextViewShort
                // column the grid renders; TextRate is empty, as no fee applies.
                var uahValue = LanguageContext.Translate(445); // "грн."
                return new VisualComission
                {
                    TextView = $"{formatRange(min, max)}{uahValue}",
                    TextViewShort = $"{formatRange(min, max)}{uahValue}",
                    TextRate = string.Empty,
                    IsSelected = true,
                    IsLast = true
                };
            }

            min = comission.AmountFrom.GetValueOrDefault(min);
            max = comission.AmountTo.GetValueOrDefault(max);

            string totalNumberFormated = formatRange(min, max);
            // The short label shows only the lower bound, placed into translation 2419 used as the
            // format string.
            var totalNumberShortFormated = format(min, LanguageContext.Translate(2419));

            // A fixed fee becomes the sum text. Otherwise sum stays empty, and that later decides
            // which of the three row shapes is returned.
            if (comission.Sum.HasValue)
                sum = format(comission.Sum.Value, "{0}") + " " + LanguageContext.Translate(206); // "грн"

            StringBuilder sb = new StringBuilder();
            if (comission.Rate.HasValue)
            {
                // Rate is a fraction: 0.015 becomes 1.5, which is not whole, so it takes the
                // default FormatNumber form before "%" is added. Optional minimum and maximum
                // clauses follow, each with its own translated label.
                sb.Append(format(comission.Rate.GetValueOrDefault(0) * 100, "{0}") + "%");

                if (comission.Min.HasValue)
                    sb.AppendFormat(", {0} {1} {2}", LanguageContext.Translate(1426), format(comission.Min.Value, "{0}"), LanguageContext.Translate(206));

                if (comission.Max.HasValue)
                    sb.AppendFormat(", {0} {1} {2}", LanguageContext.Translate(1427), format(comission.Max.Value, "{0}"), LanguageContext.Translate(206));
            }
            else
            {
                // With no rate the row shows only the fixed sum. If Sum is also missing, TextRate
                // is empty.
                return new VisualComission
                {
                    CommissionID = comission.Id,
                    TextView = $"{totalNumberFormated}{sum}",
                    TextViewShort = totalNumberShortFormated,
                    TextRate = sum
                };
            }

            // A rate without a fixed sum puts only the percentage text in the value column.
            if (string.IsNullOrEmpty(sum))
            {
                return new VisualComission
                {
                    CommissionID = comission.Id,
                    TextView = $"{totalNumberFormated} {sb}",
                    TextViewShort = totalNumberShortFormated,
                    TextRate = sb.ToString()
                };
            }

            // When both parts are present, they are joined as the sum, then " + ", then the rate
            // text.
            return new VisualComission
            {
                CommissionID = comission.Id,
                TextView = $"{totalNumberFormated}{sum} + {sb}",
                TextViewShort = totalNumberShortFormated,
                TextRate = $"{sum} + {sb}"
            };
        }

        protected override void OnInitialized()
        {
            base.OnInitialized();
            // Update runs before any handler is attached, so the first selection comes from Update
            // and later events only move the highlight.
            Update();
            // The event source depends on whether Payment was supplied. DisposeAsync repeats this
            // same test to detach.
            if (Payment == null)
            {
                ClienveldeNixsContext.ClienveldeNixs.ListChanged += ClienveldeNixsChanged;
            }
            else
            {
                Payment.PropertyChanged += PaymentPropertyChanged;
            }
        }

        private void PaymentPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var currenveldeNix = CurrenveldeNix;
            if (currenveldeNix != null)
            {
                if (e.PropertyName == "UsedCommission")
                    UpdateActiveCommission();
            }
        }

        private void ClienveldeNixsChanged(object sender, ListChangedEventArgs e)
        {
            var currenveldeNix = CurrenveldeNix;
            if (currenveldeNix != null)
            {
                // ListChanged carries a PropertyDescriptor only for item property changes.
                // Additions, removals and resets have none and are ignored, so the tier list is
                // never rebuilt here.
                if (e.PropertyDescriptor?.Name == "UsedCommission")
                    UpdateActiveCommission();
            }
        }
        
        public void Update()
        {
            try
            {
                IClienveldeNix currenveldeNix = CurrenveldeNix;
                // Only commissions that CommissionProcessorBase finds valid for the current time,
                // using DispatcherCommon.GetSeconds for now, are kept.
                var comissions = currenveldeNix.Commissions.Where(o => CommissionProcessorBase.IsComissionInDateTimeRange(o, DateTime.Now, DispatcherCommon.GetSeconds(DateTime.Now))).ToArray();
                // Tiers are sorted by ascending lower bound, with a missing AmountFrom sorting as
                // 0.
                comissions = comissions.OrderBy(x => x.AmountFrom.GetValueOrDefault()).ToArray();

                // Passing the method group hands each tier to GetTextComission. With no tiers, the
                // fallback row is built by calling it with no argument.
                IEnumerable<VisualComission> visualComissions = comissions.Any() ? comissions.Select(GetTextComission) : new[] { GetTextComission() };

                //Если комиссия определена по шаблону, то нужно его определить после подсчета комиссии
                var listVisualComissions = visualComissions.ToList();                
                // Only the row whose CommissionID equals the used commission's Id is marked. If
                // none matches, no tier row is highlighted.
                if (currenveldeNix.UsedCommission != null)
                {
                    var visualComission = listVisualComissions.Where(x => x.CommissionID == currenveldeNix.UsedCommission.Id)
                        .FirstOrDefault();
                    if (visualComission != null)
                    {
                        visualComission.IsSelected = true;
                    }
                }
                // The list always has at least one entry here, so Last cannot throw. IsLast
                // suppresses the separator after the final row.
                var lastComission = listVisualComissions.Last();
                lastComission.IsLast = true;

                Commissions = listVisualComissions;

            }
            catch (Exception ex)
            {
                // On failure Commissions keeps its previous value, which is null on the first
                // call, and the grid renders no rows.
                Logger.Error(ex, "Ошибка при формировании данных для ComissionGrid");
            }
        }

        public void UpdateActiveCommission(Commission? commission = null)
        {
            // A null result leaves the highlight unchanged, including when UsedCommission is
            // cleared.
            commission = commission ?? CurrenveldeNix.UsedCommission;
            if (commission != null)
            {
                var activeComission = Commissions?.FirstOrDefault(x => x.CommissionID == commission.Id);
                // Nothing happens when the row is missing or already selected, so repeated events
                // cause no re-render.
                if (activeComission != null && !activeComission.IsSelected)
                {
                    // All rows are cleared first, so only one row is highlighted. The re-render
                    // goes through InvokeOnUiAsync because this method is reached from
                    // change-event handlers.
                    Commissions.Foreach(x => x.IsSelected = false);
                    activeComission.IsSelected = true;
                    InvokeOnUiAsync(StateHasChanged);
                }
            }
        }

        public override ValueTask DisposeAsync()
        {
            if (Payment == null)
            {
                ClienveldeNixsContext.ClienveldeNixs.ListChanged -= ClienveldeNixsChanged;
            }
            else
            {
                Payment.PropertyChanged -= PaymentPropertyChanged;
            }
            return base.DisposeAsync();
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", CssHelper.Combine("commission-container width-660", new[] { CssClass }));
            builder.AddAttribute(2, "b-qdr1hkaser");

            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "header-row");
            builder.AddAttribute(5, "b-qdr1hkaser");
            builder.OpenComponent<GlobalComponents.Translator.Translate>(6);
            builder.AddComponentParameter(7, "Uid", 440);
            builder.AddComponentParameter(8, "DefaultValue", "Вартість послуги:");
            builder.CloseComponent();
            builder.CloseElement();

            builder.AddMarkupContent(9, "<div class=\"separator-line-secondary-3\" b-qdr1hkaser></div>");

            builder.OpenElement(10, "div");
            builder.AddAttribute(11, "class", "commission-row-container");
            builder.AddAttribute(12, "b-qdr1hkaser");
            foreach (var commission in Commissions ?? new List<VisualComission>())
            {
                builder.OpenElement(13, "div");
                builder.AddAttribute(14, "class", CssHelper.Combine("commission-row", new[] { CssHelper.IfTrue(commission.IsSelected, "active-commission", null) }));
                builder.AddAttribute(15, "b-qdr1hkaser");

                builder.OpenElement(16, "div");
                builder.AddAttribute(17, "class", "key-column");
                builder.AddAttribute(18, "b-qdr1hkaser");
                builder.AddContent(19, commission.TextViewShort);
                builder.CloseElement();

                builder.AddMarkupContent(20, " ");

                builder.OpenElement(21, "div");
                builder.AddAttribute(22, "class", "value-column");
                builder.AddAttribute(23, "b-qdr1hkaser");
                builder.AddContent(24, commission.TextRate);
                builder.CloseElement();

                builder.CloseElement();

                if (!commission.IsLast)
                {
                    builder.AddMarkupContent(25, "<div class=\"commission-row-separator\" b-qdr1hkaser></div>");
                }
            }
            builder.CloseElement();

            builder.CloseElement();
        }
    }

    public class VisualComission
    {
        public string AmountFrom { get; set; }

        public string AmountTo { get; set; }

        public string ComissionAmount { get; set; }

        public string ComissionRate { get; set; }

        /// <summary>
        /// Compared with Commission.Id to find the row to highlight. It stays 0 for the fallback
        /// row.
        /// </summary>
        public decimal CommissionID { get; set; }

        public string TextView { get; set; }
        
        public string TextViewShort { get; set; }

        public string TextRate { get; set; }

        public bool IsSelected { get; set; }

        public bool IsLast { get; set; }
    }
}
