/*
 * Splits one entry into SegmentCount ExtTextBox children, each with its own masks, display
 * pattern, hint text, digit count and label. Edit calls (Add, RemoveLast, ClearAll) reach only the
 * child at _activeIndex. Each edit ends in UpdateContent, which rejoins all children with
 * TextSeparator into Content and Text, raises the change callbacks and recomputes IsComplete.
 * Content set from outside goes the other way: SetContentInternal splits it on TextSeparator and
 * fills the children. _refs is filled by the reference captures in BuildRenderTree, and
 * SetActiveIndex also points InputMediator at the new child.
 */
using Galdelin.Kiosk.App.BlazorApp.Components.GlobalComponents.Translator;
using Galdelin.Kiosk.App.BlazorApp.Components.Inputs.RegexInputs.Base;
using Galdelin.Kiosk.App.BlazorApp.Components.Inputs.RegexInputs.TextBoxes;
using Galdelin.Kiosk.App.BlazorApp.Helpers;
using Galdelin.Kiosk.Utilities.ExtensionHelpers;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Garvifen.BusinessObjects.CommunalProperties;
using System.Diagnostics;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Inputs.RegexInputs.SegmentedRegexInput
{
    public class SegmentedRegexInput : BaseInput
    {
        [Parameter]
        public string CssIputClass { get; set; }

        /// <summary>
        /// Read once in OnInitializedAsync to size _refs and IsAutoToggledInputs, and again on
        /// every render and content split.
        /// </summary>
        [Parameter]
        public int SegmentCount { get; set; } = 3;

        /// <summary>
        /// Joins segment values and splits incoming content, so with "-" the text "12-34-56" maps
        /// to three segments.
        /// </summary>
        [Parameter]
        public string TextSeparator { get; set; } = "-";

        [Parameter]
        public List<string> CompleteMasks { get; set; }

        [Parameter]
        public List<string> FullMasks { get; set; }

        [Parameter]
        public List<string> ProcessMasks { get; set; }

        [Parameter]
        public List<string> DisplayPatterns { get; set; }

        [Parameter]
        public List<string> CueTexts { get; set; }

        /// <summary>
        /// A null or missing entry makes that segment fall back to the inherited DigitCount.
        /// </summary>
        [Parameter]
        public List<int?> DigitCounts { get; set; }

        /// <summary>
        /// A null or missing entry falls back to MinSymbols, and to -1 (no lower bound) when that
        /// is null too.
        /// </summary>
        [Parameter]
        public List<int?> MinimumSymbols { get; set; }

        /// <summary>
        /// Each entry gives the Translate Uid and the default text; a missing index yields the
        /// default tuple.
        /// </summary>
        [Parameter]
        public List<(int Uid, string Label)> Labels { get; set; }

        [Parameter]
        public int? MinSymbols { get; set; }

        [Parameter]
        public bool UseManualSelect { get; set; }

        [Parameter]
        public bool ToggleInputOnSpace { get; set; }

        [Parameter]
        public bool ToggleInputComplete { get; set; }

        [Parameter]
        public bool IsDigitInput { get; set; }

        private ExtTextBox[] _refs = Array.Empty<ExtTextBox>();
        /// <summary>
        /// Marks segments already left by ToggleInput, so a space typed there again goes to the
        /// segment's Add instead of moving on.
        /// </summary>
        private bool[] IsAutoToggledInputs = Array.Empty<bool>();
        private int _activeIndex = 0;

        /// <summary>
        /// After SetMasks these refer to the same list objects as the parameters, and rendering
        /// reads from them.
        /// </summary>
        public List<string>? _completeMasks { get; set; }
        public List<string>? _fullMasks { get; set; }
        public List<string>? _processMasks { get; set; }

        public List<string>? _displayPatterns { get; set; }

        public List<string>? _cueTexts { get; set; }
        public List<int?>? _digitCounts { get; set; }
        public List<int?>? _minimumSymbols { get; set; }

        /// <summary>
        /// Null until the child at _activeIndex has been captured.
        /// </summary>
        protected RegexInput? Current
        {
            get
            {
                return _refs[_activeIndex];
            }
        }

        protected override Task OnInitializedAsync()
        {
            _refs = new ExtTextBox[SegmentCount];
            IsAutoToggledInputs = new bool[SegmentCount];
            Labels ??= [];
            SetMasks();
            return base.OnInitializedAsync();
        }

        /// <summary>
        /// A space may move to the next segment instead of being typed. Anything else goes to the
        /// active segment, and the joined content is refreshed only when that segment accepted it.
        /// </summary>
        public override async Task<bool> Add(string value)
        {
            if (string.IsNullOrEmpty(value))
                return false;

            // If ToggleInput cannot move because the segment is incomplete or is the last one, the
            // space falls through and is passed to the segment like any other character.
            if (ToggleInputOnSpace && value == " " && IsAutoToggledInputs[_activeIndex] != true)
            {
                var res = await ToggleInput();

                if (res) return true;
            }

            bool added = await _refs[_activeIndex].Add(value);
            if (added) await UpdateContent();

            // Runs whether or not the character was added. With DigitCount 4, the fourth digit
            // completes the segment and focus moves at once, but a rejected character is not
            // retried in the next segment.
            if (ToggleInputComplete)
                await ToggleInput();

            return added;
        }

        private async Task<bool> ToggleInput()
        {
            // Only a complete segment with a segment after it can hand over focus, so focus never
            // moves past the last segment.
            if (Current.IsComplete && _activeIndex + 1 < SegmentCount)
            {
                IsAutoToggledInputs[_activeIndex] = true;
                await SetActiveIndex(_activeIndex + 1);
                // Entering the last segment marks it as well, so spaces there are typed rather
                // than tried as a move.
                if (_activeIndex == SegmentCount - 1)
                {
                    IsAutoToggledInputs[_activeIndex] = true;
                }
                StateHasChanged();
                return true;
            }
            return false;
        }

        public override async Task RemoveLast()
        {
            await _refs[_activeIndex].RemoveLast();
            await UpdateContent();
        }

        /// <summary>
        /// Clears only the active segment; the other segments keep their text.
        /// </summary>
        public override async Task ClearAll()
        {
            await _refs[_activeIndex].ClearAll();
            await UpdateContent();
        }

        protected async Task SetCurrentInput(string? value)
        {
            await _refs[_activeIndex].SetContent(value);
            await UpdateContent();
        }

        /// <summary>
        /// Content that equals what UpdateContent last produced is our own echo and is not split
        /// again. Empty content is ignored, so clearing Content from outside leaves the segments as
        /// they are.
        /// </summary>
        protected override async Task OnParametersSetAsync()
        {
            if (_lastContent != Content && string.IsNullOrEmpty(Content) == false && _refs.All(x => x != null))
                await SetContentInternal(Content);
        }

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (firstRender && _lastContent != Content && string.IsNullOrEmpty(Content) == false)
                await SetContentInternal(Content);
            await base.OnAfterRenderAsync(firstRender);
        }

        /// <summary>
        /// Segment value changes are only logged; the joined Content is refreshed by the edit
        /// methods through UpdateContent.
        /// </summary>
        private void HandleSegmentChanged(int index, string value)
        {
            Debug.WriteLine($"[Segment {index}] {value}");
        }

        /// <summary>
        /// IsCompleteChanged fires only when the all-segments-complete result actually flips.
        /// </summary>
        public override Task UpdateIsComplete()
        {
            var newComplete = _refs?.All(x => x.IsComplete) ?? false;
            if (newComplete != IsComplete)
            {
                IsComplete = newComplete;
                IsCompleteChanged.InvokeAsync(IsComplete);
            }
            return Task.CompletedTask;
        }

        private List<string> Split(string pattern, int digitCount)
        {
            if (string.IsNullOrEmpty(pattern))
            {
                return Enumerable.Repeat(string.Empty, SegmentCount).ToList();
            }

            List<string> segments = [];
            int count = SegmentCount;

            for (int i = 0; i < count; i++)
            {
                int pos = i * digitCount;

                segments.Add(pos < pattern.Length ? pattern.Substring(pos, Math.Min(digitCount, pattern.Length - pos)) : string.Empty);
            }

            return segments;
        }

        private string? _lastContent;
        private string? _lastDisplayPattern;

        /// <summary>
        /// With "-" and segments "12", "34" and "", Content becomes "12-34-". Storing it in
        /// _lastContent lets OnParametersSetAsync recognise the value when it comes back.
        /// </summary>
        private async Task UpdateContent()
        {
            var joinedAll = string.Join(TextSeparator.ForceDefaultIfIsNullOrEmpty(string.Empty), _refs.Select(x => x.Content));

            Content = _lastContent = joinedAll;

            var joinedText = string.Join(TextSeparator.ForceDefaultIfIsNullOrEmpty(string.Empty), _refs.Select(x => x.Text));

            await UpdateText(joinedText);
            UpdateBindPaymentValue();
            await ContentChanged.InvokeAsync(joinedAll);

            await UpdateIsComplete();
            StateHasChanged();
        }

        private async Task UpdateText(string value)
        {
            Text = value;
            await TextChanged.InvokeAsync(Text);
        }

        /// <summary>
        /// Without UseManualSelect, focus moves only through ToggleInput or when content is set
        /// from outside.
        /// </summary>
        private async Task HandleInputClick(int index)
        {
            if (UseManualSelect)
            {
                await SetActiveIndex(index);
            }
        }

        /// <summary>
        /// Builds default per-segment regexes. For example, with IsDigitInput false, a digit count
        /// of 4 and a minimum of 2, the complete mask is "^.{2,4}$" and the process mask is
        /// "^.{0,4}$". Entries the caller gave are kept, and only missing or empty ones are filled.
        /// </summary>
        private void SetMasks()
        {
            CompleteMasks ??= [];
            FullMasks ??= [];
            ProcessMasks ??= [];
            DisplayPatterns ??= [];
            CueTexts ??= [];
            DigitCounts ??= [];
            MinimumSymbols ??= [];

            for (int i = 0; i < SegmentCount; i++)
            {
                var digitCount = DigitCounts.ElementAtOrDefault(i) != null ? DigitCounts.ElementAtOrDefault(i).Value : DigitCount;
                var minSymbols = MinimumSymbols.ElementAtOrDefault(i) != null ? MinimumSymbols.ElementAtOrDefault(i).Value : MinSymbols.GetValueOrDefault(-1);
                var range = IsDigitInput ? @"^\d" : @".";
                // With -1 the quantifier has no lower part, so the segment needs exactly
                // digitCount symbols to be complete.
                var minSymbolRegx = minSymbols == -1 ? string.Empty : $"{minSymbols},";
                var completeMask = $@"^{range}{{{minSymbolRegx}{digitCount}}}$";
                var processMask = $@"^{range}{{0,{digitCount}}}$";

                // Fill one Mask list with same masks if not set
                if (CompleteMasks.Count <= i)
                    CompleteMasks.Add(completeMask);
                else if (string.IsNullOrEmpty(CompleteMasks[i]))
                    CompleteMasks[i] = completeMask;

                // FullMasks takes the same default as CompleteMasks, while ProcessMasks allows
                // from zero to digitCount symbols so partial input is accepted while typing.
                if (FullMasks.Count <= i)
                    FullMasks.Add(completeMask);
                else if (string.IsNullOrEmpty(FullMasks[i]))
                    FullMasks[i] = completeMask;

                if (ProcessMasks.Count <= i)
                    ProcessMasks.Add(processMask);
                else if (string.IsNullOrEmpty(ProcessMasks[i]))
                    ProcessMasks[i] = processMask;
            }

            // The parameter lists themselves were extended in place, so a list the caller passed
            // in now holds the generated masks too.
            _completeMasks = CompleteMasks;
            _fullMasks = FullMasks;
            _processMasks = ProcessMasks;
            _displayPatterns = DisplayPatterns;
            _cueTexts = CueTexts;
            _digitCounts = DigitCounts;
            _minimumSymbols = MinimumSymbols;
        }

        /// <summary>
        /// Clears the error flag on the segment being left before switching, then sends the
        /// on-screen keyboard to the new segment.
        /// </summary>
        private async Task SetActiveIndex(int index)
        {
            if (Current != null)
                await Current.SetIsError(false);

            _activeIndex = index;

            if (InputMediator != null)
            {
                InputMediator.Input = _refs[_activeIndex];
                await InputMediator.SendRefreshKeyboard();
            }
        }

        protected override Task SetContentValue(string? value)
        {
            return SetContentInternal(value);
        }

        /// <summary>
        /// Each non-empty part is stripped of its segment's display pattern and becomes that
        /// segment's content, and focus ends on the last filled segment. Empty parts still advance
        /// the index, so "12--56" fills segments 0 and 2 and leaves segment 1 unchanged. Parts
        /// beyond SegmentCount are ignored, and null content only rejoins the current segments.
        /// </summary>
        private async Task SetContentInternal(string? valueData)
        {
            var parts = valueData?.Split(TextSeparator);

            if (parts is not null)
            {
                int i = 0;
                foreach (var part in parts)
                {
                    if (string.IsNullOrEmpty(part) == false)
                    {
                        await _refs[i].SetContent(ExtractRawFromMasked(part, _refs[i].DisplayPattern, _refs[i].PatternTokenValue, _refs[i].MaskChar));
                        await SetActiveIndex(i);
                    }

                    i++;
                    if (i >= SegmentCount) break;
                }
            }

            await UpdateContent();
        }

        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            __builder.OpenElement(0, "div");
            __builder.AddAttribute(1, "class", CssHelper.Combine("mig-root inputs", CssClass));
            __builder.AddAttribute(2, "b-mpegtow5ep");
            for (int segment = 0; segment < SegmentCount; segment++)
            {
                // Each callback and reference capture gets its own copy of the index; the loop
                // variable would already be SegmentCount when they run.
                int index = segment;
                __builder.OpenElement(3, "div");
                __builder.AddAttribute(4, "class");
                __builder.AddAttribute(5, "b-mpegtow5ep");
                if (Labels != null)
                {
                    var label = Labels.ElementAtOrDefault(index);
                    __builder.OpenElement(6, "div");
                    __builder.AddAttribute(7, "class", "input-label");
                    __builder.AddAttribute(8, "b-mpegtow5ep");
                    __builder.OpenComponent<Translate>(9);
                    __builder.AddComponentParameter(10, "Uid", label.Uid);
                    __builder.AddComponentParameter(11, "DefaultValue", label.Label);
                    __builder.CloseComponent();
                    __builder.CloseElement();
                }
                __builder.OpenComponent<ExtTextBox>(12);
                __builder.AddComponentParameter(13, "ValueChanged", EventCallback.Factory.Create<string>(this, (string v) => HandleSegmentChanged(index, v)));
                // Per-segment lists take precedence, and a missing entry falls back to this
                // component's own single value.
                __builder.AddComponentParameter(14, "CompleteMask", _completeMasks?.ElementAtOrDefault(index) ?? CompleteMask);
                __builder.AddComponentParameter(15, "FullMask", _fullMasks?.ElementAtOrDefault(index) ?? FullMask);
                __builder.AddComponentParameter(16, "ProcessMask", _processMasks?.ElementAtOrDefault(index) ?? ProcessMask);
                __builder.AddComponentParameter(17, "DisplayPattern", _displayPatterns?.ElementAtOrDefault(index) ?? DisplayPattern);
                int? segmentDigitCount = _digitCounts.ElementAtOrDefault(index);
                __builder.AddComponentParameter(18, "DigitCount", segmentDigitCount.HasValue ? segmentDigitCount : DigitCount);
                __builder.AddComponentParameter(19, "CueText", _cueTexts?.ElementAtOrDefault(index));
                __builder.AddComponentParameter(20, "OnClick", EventCallback.Factory.Create<BaseInput>(this, new Func<Task>(() => HandleInputClick(index))));
                __builder.AddComponentParameter(21, "HighlightHasError", true);
                // "active-input" marks only the segment that edit calls currently reach.
                __builder.AddComponentParameter(22, "CssClass", CssHelper.Combine("no-caret", CssIputClass, CssHelper.IfTrue(_activeIndex == index, "active-input")));
                __builder.AddComponentReferenceCapture(23, __value => _refs[index] = (ExtTextBox)__value);
                __builder.CloseComponent();
                __builder.CloseElement();
            }
            __builder.CloseElement();
        }
    }
}
