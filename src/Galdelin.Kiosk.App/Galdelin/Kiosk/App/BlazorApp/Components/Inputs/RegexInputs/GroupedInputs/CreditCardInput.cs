/*
 * Splits a card number across four RegexInput children of equal digit width. Each child gets its
 * own slice of the display pattern and regex masks built from that width. Keypad input goes to the
 * child at _activeIndex: focus moves forward when that child completes, and moves back when
 * deleting from an empty child. After every change UpdateContent joins the children's values,
 * raises the change callbacks, recomputes completeness and updates Bin. Child references come from
 * render capture, so segment operations rely on the first render having run; OnAfterRenderAsync
 * then focuses the first incomplete segment.
 */
using Microsoft.AspNetCore.Components;
using Galdelin.Kiosk.App.BlazorApp.Components.Inputs.RegexInputs.Base;
using Galdelin.Kiosk.App.BlazorApp.Helpers;
using Galdelin.Kiosk.App.Extensions;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Inputs.RegexInputs.GroupedInputs
{
    public class CreditCardInput : BaseInput
    {
        /// <summary>
        /// Number of leading digits reported through Bin, 8 unless the parent sets it.
        /// </summary>
        [Parameter] public int BinLenght { get; set; } = 8;
        [Parameter] public string? Bin { get; set; }
        [Parameter] public EventCallback<string> BinChanged { get; set; }

        private const int SegmentCount = 4;
        /// <summary>
        /// Filled by the reference capture in BuildRenderTree; _activeIndex always indexes into
        /// this array.
        /// </summary>
        private RegexInput[] _refs = new RegexInput[SegmentCount];
        private int _activeIndex = 0;
        /// <summary>
        /// Per-segment slices of DisplayPattern produced by Split.
        /// </summary>
        private List<string> _patterns = new();

        /// <summary>
        /// Values last seen or produced, so OnParametersSetAsync only pushes a parameter into the
        /// children when it actually differs.
        /// </summary>
        private string _lastContent;
        private string _lastText;
        private string _lastDisplayPattern;
        private int _lastDigitCount;
        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", CssHelper.Combine("mig-root", CssClass));
            for (int i = 0; i < SegmentCount; i++)
            {
                // Copies the loop variable so each capture lambda writes its own slot rather than
                // the final value of i.
                int index = i;

                builder.OpenComponent<RegexInput>(2);
                // With the default width of 4, the complete and full masks are ^\d{4}$ and the
                // typing mask is ^\d{0,4}$, so a segment holds zero to four digits.
                builder.AddComponentParameter(3, "CompleteMask", $"^\\d{{{_digitCount}}}$");
                builder.AddComponentParameter(4, "FullMask", $"^\\d{{{_digitCount}}}$");
                builder.AddComponentParameter(5, "ProcessMask", $"^\\d{{0,{_digitCount}}}$");

                // ElementAtOrDefault yields null while _patterns is still the initial empty list.
                builder.AddComponentParameter(6, "DisplayPattern", _patterns.ElementAtOrDefault(index));
                builder.AddComponentParameter(7, "DigitCount", _digitCount);
                builder.AddComponentReferenceCapture(8, value => _refs[index] = (RegexInput)value);

                builder.CloseComponent();
            }
            builder.CloseElement();
        }
        protected RegexInput Current => _refs[_activeIndex];

        /// <summary>
        /// Segment width falls back to 4 when DigitCount is not supplied.
        /// </summary>
        private int _digitCount => DigitCount ?? 4;

        protected override Task OnInitializedAsync()
        {
            return base.OnInitializedAsync();
        }

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (firstRender) 
            {
                await ResetActiveIndex();
                // A Content or Text given before the segments existed is applied now. It comes
                // after ResetActiveIndex, which finds no incomplete segment once all four are full.
                await OnParametersSetAsync();
            }
            await base.OnAfterRenderAsync(firstRender);
        }

        public override async Task<bool> Add(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return false;
            }
            var result = await Current.Add(value);
            if (result)
            {
                await UpdateContent();

                // Advances only when a next segment exists, so filling the last segment leaves
                // focus there.
                if (Current.IsComplete && _activeIndex + 1 < SegmentCount)
                {
                    await SetActiveIndex(_activeIndex + 1);
                    StateHasChanged();
                }
            }
            return result;
        }

        public override async Task RemoveLast()
        {
            // A backspace in an empty segment first steps back, then deletes from that previous
            // segment, so one press crosses the boundary.
            if (Current?.Text?.Length == 0 && _activeIndex - 1 >= 0)
            {
                await SetActiveIndex(_activeIndex - 1);
            }
            await Current.RemoveLast();
            await UpdateContent();
        }

        public override async Task ClearAll()
        {
            foreach (var item in _refs)
            {
                await item.ClearAll();
            }
            await UpdateContent();
            // After clearing, focus is recomputed as the first incomplete segment.
            await ResetActiveIndex();
        }

        protected async Task SetCurrentInput(string value)
        {
            await _refs[_activeIndex].SetContent(value);
            await UpdateContent();
        }

        protected override async Task OnParametersSetAsync()
        {
            // Re-splits the pattern only when the pattern or width changed since the last pass.
            if (_lastDisplayPattern != DisplayPattern || _lastDigitCount != _digitCount)
            {
                _patterns = Split(DisplayPattern, _digitCount);
                _lastDisplayPattern = DisplayPattern;
                _lastDigitCount = _digitCount;
            }
            // Empty Content or Text is ignored here, so a parent clearing the value does not clear
            // the segments.
            if (_lastContent != Content && !string.IsNullOrEmpty(Content))
            {
                await SetValue(Content);
            }
            if (_lastText != Text && !string.IsNullOrEmpty(Text))
            {
                await SetValue(Text);
            }
        }

        protected override async Task OnSetBindValue(string value)
        {
            await SetValue(value);
            await OnParametersSetAsync();
        }

        private async Task SetValue(string data)
        {
            // Spaces are stripped and the digits chunked by width. "1234 5678 9012 3456" fills all
            // four segments. "123456" becomes "1234" and "56", fills two segments and leaves focus
            // on the second. Chunks beyond the fourth are dropped.
            if (_refs.Any(x => x == null))
            {
                return;
            }
            string str = data.Replace(" ", "");
            List<string> list = SplitValue(str, _digitCount);
            int num = 0;
            foreach (string item in list)
            {
                if (num >= _refs.Length)
                {
                    break;
                }
                if (!string.IsNullOrEmpty(item))
                {
                    await _refs[num]?.SetContent(item);
                    await SetActiveIndex(num);
                }
                num++;
            }
            for (int i = num; i < _refs.Length; i++)
            {
                await _refs[i].ClearAll();
            }
            await UpdateContent();
        }

        public override async Task UpdateIsComplete()
        {
            // Complete only when every segment is complete; the callbacks fire only when the flag
            // flips.
            var isComplete = _refs?.All(x => x.IsComplete) ?? false;
            if (isComplete != IsComplete)
            {
                IsComplete = isComplete;
                await OnInputComplete();
                await IsCompleteChanged.InvokeAsync(IsComplete);
            }
        }

        private List<string> Split(string pattern, int digitCount)
        {
            // An empty pattern still yields one empty entry per segment.
            if (string.IsNullOrEmpty(pattern)) return Enumerable.Repeat(string.Empty, SegmentCount).ToList();
            var parts = new List<string>();
            for (int i = 0; i < SegmentCount; i++)
            {
                // A 10-character pattern with width 4 splits into 4, 4, 2 and 0 characters.
                var start = i * digitCount;
                parts.Add(start < pattern.Length ? pattern.Substring(start, Math.Min(digitCount, pattern.Length - start)) : string.Empty);
            }
            return parts;
        }

        private async Task UpdateContent()
        {
            // Text must be updated before UpdateBin, which reads it.
            string newContent = string.Join(string.Empty, _refs.Select(x => x.Content));
            Content = _lastContent = newContent;

            await UpdateText();

            UpdateBindPaymentValue();
            await ContentChanged.InvokeAsync(newContent);

            await UpdateIsComplete();

            await UpdateBin();

            await InvokeOnUiAsync(StateHasChanged);
        }

        private async Task UpdateText()
        {
            var currenttext = string.Join(string.Empty, _refs.Select(x => x.Text));

            _lastText = currenttext;
            Text = currenttext;

            await TextChanged.InvokeAsync(Text);
        }

        private async Task HandleInputClick(int index) => await SetActiveIndex(index);

        /// <summary>
        /// Clears the error on the segment being left. It then points the InputMediator at the new
        /// segment and refreshes the keyboard.
        /// </summary>
        private async Task SetActiveIndex(int index)
        {
            if (Current != null)
            {
                await Current.SetIsError(false);
            }

            _activeIndex = index;

            if (InputMediator != null)
            {
                InputMediator.Input = _refs[_activeIndex];
                await InputMediator.SendRefreshKeyboard();
            }
        }

        private static List<string> SplitValue(string str, int chunkSize)
        {
            if (string.IsNullOrEmpty(str))
            {
                return new List<string>();
            }
            // Ceiling division: 6 characters with chunk 4 gives (6+3)/4 = 2 chunks.
            return Enumerable.Range(0, (str.Length + chunkSize - 1) / chunkSize).Select(i => str.Substring(i * chunkSize, Math.Min(chunkSize, str.Length - i * chunkSize))).ToList();
        }

       

        private async Task ResetActiveIndex()
        {
            
            int firsIncompleteSegment = Array.FindIndex(_refs, x => !x.IsComplete);
            await SetActiveIndex(firsIncompleteSegment);
        }

        private async Task SetBin(string bin)
        {
            // Skips the callback when the value is unchanged.
            if (bin == Bin)
            {
                return;
            }
            Bin = bin;
            await BinChanged.SafeInvokeAsync(Bin);
        }

        private async Task UpdateBin()
        {
            // When a display pattern is set, trailing DefaultPatternChar characters are trimmed
            // from Text before its length is measured.
            var bin = string.IsNullOrEmpty(DisplayPattern) ? Text : Text.TrimEnd(DefaultPatternChar);
            var binLength = BinLenght;

            // With BinLenght 8, the eighth digit sets Bin to those digits. Going from 9 digits
            // back to 8 keeps Bin, and further digits leave it unchanged.
            if (bin.Length == binLength && string.IsNullOrEmpty(Bin))
            {
                await SetBin(bin);
                return;
            }

            // Only exactly BinLenght - 1 digits, or none, clears an existing Bin. Deleting the
            // eighth digit therefore resets it.
            if (bin.Length == binLength - 1 || string.IsNullOrEmpty(bin))
            {
                if (!string.IsNullOrEmpty(Bin))
                {
                    await SetBin(string.Empty);
                }
            }

            // Covers a value that arrives longer than BinLenght at once, such as a 16-digit
            // SetValue, by taking its first BinLenght digits.
            if (string.IsNullOrEmpty(Bin) && bin.Length > binLength)
            {
                await SetBin(bin.Substring(0, binLength));
            }
        }
    }
}
