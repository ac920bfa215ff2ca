/*
 * Lets a user enter a date as three digit segments, each a RegexInput child that keystrokes from
 * the on-screen keyboard are routed to one at a time. The active segment is set by SetActiveIndex,
 * which also points the InputMediator at it, so typing and deleting move forward or back across
 * segments. After each edit UpdateContent joins the segments with TextSeparator into Content,
 * raises the change callbacks and re-checks completeness through ValidateDate. Content set from
 * outside flows the other way in OnParametersSetAsync, which splits it back into the segments.
 * _refs is filled by reference capture during rendering, so the segment methods need a first
 * render to have happened.
 */
using Galdelin.Kiosk.App.BlazorApp.Components.GlobalComponents.Translator;
using Galdelin.Kiosk.App.BlazorApp.Components.Inputs.RegexInputs.Base;
using Galdelin.Kiosk.App.BlazorApp.Helpers;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Galdelin.Kiosk.Utilities.ExtensionHelpers;
using Microsoft.Extensions.Hosting;
using System.ComponentModel;
using System.Globalization;
using Utilities.ExtensionHelpers;
using ValueOrDefault = Galdelin.Kiosk.Utilities.ExtensionHelpers.ValueOrDefault;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Inputs.RegexInputs.Date
{
  public class DateInput : BaseInput
  {
    /// <summary>
    /// Overrides the base so that an empty date is not taken as complete.
    /// </summary>
    protected override bool EmptyIsComplete => false;


    private const int SegmentCount = 3;
    private string[] _segmentsText = Enumerable.Repeat(string.Empty, SegmentCount).ToArray();
    private readonly RegexInput[] _refs = new RegexInput[SegmentCount];
    private int _activeIndex;
    /// <summary>
    /// Holds the last combined value this component produced or loaded, so OnParametersSetAsync can
    /// tell a new outside value from its own echo.
    /// </summary>
    private string _lastContent;
    private string _lastDisplayPattern;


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
    [Parameter]
    public List<int?> DigitCounts { get; set; }
    [Parameter]
    public List<int?> MinimumSymbols { get; set; }
    [Parameter]
    public int? MinSymbols { get; set; }
    [Parameter]
    public bool UseManualSelect { get; set; }
    [Parameter]
    public string TextSeparator { get; set; } = ".";
    [Parameter]
    public bool ToggleInputOnSpace { get; set; }
    public List<string> _completeMasks { get; set; }
    public List<string> _fullMasks { get; set; }
    public List<string> _processMasks { get; set; }
    public List<string> _displayPatterns { get; set; }
    public List<string> _cueTexts { get; set; }
    public List<int?> _digitCounts { get; set; }
    public List<int?> _minimumSymbols { get; set; }


    /// <summary>
    /// Reads _refs, which only holds components after BuildRenderTree has captured them.
    /// </summary>
    protected RegexInput Current => _refs[_activeIndex];
  private List<int?> _defaultdigitCount = new List<int?>(){2, 2, 4};
  /// <summary>
  /// One Translate label per segment, in segment order, with the text to show when no translation
  /// exists.
  /// </summary>
  private List<(int Uid, string DefaultValue)> Labels = new List<(int Uid, string DefaultValue)> { (-99999980, "DD"), (-99999981, "MM"), (-99999982, "YYYY") };


    protected override async Task OnInitializedAsync()
    {
      SetMasks();
      await base.OnInitializedAsync();
    }

    /// <summary>
    /// When the active segment is already complete and is not the last one, the input moves on
    /// before adding, so the keystroke lands in the next segment. For example, with day "12"
    /// complete, typing "0" starts the month.
    /// </summary>
    public override async Task<bool> Add(string value)
    {
      if (string.IsNullOrEmpty(value))
        return false;


      // Checks the segment's state before the add, so a keystroke that completes a segment stays
      // in that segment.
      if (Current.IsComplete)
      {
        if (_activeIndex + 1 < SegmentCount)
          await SetActiveIndex(_activeIndex + 1);
      }

      bool isAdded = await _refs[_activeIndex].Add(value);

      if (isAdded)
      {
        await UpdateContent();
      }

      return isAdded;
    }

    public override async Task RemoveLast()
    {
      // Only an empty string steps back. A null Content compares as null, not 0, so the cursor
      // stays on the current segment.
      if (Current.Content?.Length == 0)
      {
        if (_activeIndex - 1 >= 0)
          await SetActiveIndex(_activeIndex - 1);
      }

      // Runs after the possible step back, so on an empty segment the deletion removes the last
      // character of the previous segment.
      await Current.RemoveLast();
      await SetIsError(false);
      await UpdateContent();
    }

    public override async Task ClearAll()
    {
      // Every segment is cleared and the first becomes active before the base clears the combined
      // value.
      _refs.Foreach(x => x?.ClearAll());
      await SetActiveIndex(0);
      await SetIsError(false);

      await base.ClearAll();
    }

    public override void SetParrentParms(BaseInput input)
    {
    }

    /// <summary>
    /// Replaces the active segment's text, then rebuilds the joined Content from all segments.
    /// </summary>
    protected async Task SetCurrentInput(string value)
    {
      await Current.SetContent(value);
      await UpdateContent();
    }

    protected override async Task OnParametersSetAsync()
    {
      // Runs only for a new, non-empty outside value. Values that UpdateContent wrote match
      // _lastContent and are skipped, so segments are not overwritten while typing.
      if (_lastContent != Content && string.IsNullOrEmpty(Content) == false)
      {
        await SetActiveIndex(0);

        var parts = Content?.Split(TextSeparator, StringSplitOptions.None);

        if (parts is not null)
        {
          // Extra parts beyond three are ignored, and missing parts leave their segments as they
          // are. The active index ends on the last non-empty part.
          for (var i = 0; i < SegmentCount; i++)
          {
            if (parts.Length <= i)
              break;

            if (string.IsNullOrEmpty(parts[i]) == false)
            {
              await _refs[i].SetContent(parts[i]);
              await SetActiveIndex(i);
            }
          }
        }

        await UpdateIsComplete();

        _lastContent = Content;
      }
    }

    private void HandleSegmentChanged(int index, string value)
    {
      _segmentsText[index] = value;
    }
    
    private Task UpdateIsComplete()
    {
      // Complete only when every segment matches its complete mask and the joined text parses as
      // an allowed date. The callback fires only when the value flips.
      bool isComplete =
        _refs?.All(x => x.IsComplete) == true &&
        ValidateDate();

      if (isComplete != IsComplete)
      {
        IsComplete = isComplete;
        IsCompleteChanged.InvokeAsync(IsComplete);
      }

      return Task.CompletedTask;
    }


    private List<string> Split(string pattern, int digitCount)
    {
      if (string.IsNullOrEmpty(pattern))
        return Enumerable.Repeat(string.Empty, SegmentCount).ToList();

      var parts = new List<string>();

      for (var i = 0; i < SegmentCount; i++)
      {
        var startIndex = i * digitCount;

        var chunk = startIndex < pattern.Length
          ? pattern.Substring(startIndex, Math.Min(digitCount, pattern.Length - startIndex))
          : string.Empty;

        parts.Add(chunk);
      }

      return parts;
    }

    private async Task UpdateContent()
    {
      // Joins segment contents, so with separator "." and segments "12", "05", "2010" Content
      // becomes "12.05.2010".
      string joined = string.Join(TextSeparator.ForceDefaultIfIsNullOrEmpty(
        string.Empty), _refs.Select(x => x.Content));

      // _lastContent is set together with Content so the next parameter pass does not split this
      // same value back into the segments.
      Content = _lastContent = joined;
      await UpdateText(Content);

      UpdateBindPaymentValue();

      await ContentChanged.InvokeAsync(joined);

      // Completeness is checked after the callbacks, so it sees the new joined Content.
      await UpdateIsComplete();

      StateHasChanged();
    }


    private async Task UpdateText(string value)
    {
      Text = value;
      await TextChanged.InvokeAsync(Text);
    }

    private async Task HandleInputClick(int index)
    {
      // Tapping a segment selects it only when UseManualSelect is on. Otherwise focus moves only
      // by typing and deleting.
      if (UseManualSelect)
        await SetActiveIndex(index);
    }

    private void SetMasks()
    {
      CompleteMasks ??= [];
      FullMasks ??= [];
      ProcessMasks ??= [];
      DisplayPatterns ??= [];
      CueTexts ??= [];

      DigitCounts ??= _defaultdigitCount;
      MinimumSymbols ??= [];

      for (var i = 0; i < SegmentCount; i++)
      {
        // A missing per-segment digit count falls back to DigitCount. A missing minimum falls back
        // to MinSymbols, and -1 means none, which makes the complete pattern demand exactly
        // digitCount digits.
        var digitCount = DigitCounts.ElementAtOrDefault(i) ?? DigitCount;
        var minSymbols = MinimumSymbols.ElementAtOrDefault(i) ?? MinSymbols ?? -1;

        string prefix = @"^\d";
        string minSymbolsJoin = minSymbols != -1
          ? $"{minSymbols},"
          : string.Empty;

        // For example, digitCount 2 and minSymbols 1 give complete pattern "^^\d{1,2}$", process
        // pattern "^^\d{0,2}$" and display pattern "**".
        string completePattern = $"^{prefix}{{{minSymbolsJoin}{digitCount}}}$";
        string processPattern = $"^{prefix}{{0,{digitCount}}}$";
        string displayPattern = digitCount.HasValue
          ? new string('*', digitCount.Value)
          : string.Empty;


        // Only missing or empty entries are filled, so masks given by the caller take precedence.
        // FullMasks gets the complete pattern as its default.
        if (CompleteMasks.Count <= i)
          CompleteMasks.Add(completePattern);

        else if (string.IsNullOrEmpty(CompleteMasks[i]))
          CompleteMasks[i] = completePattern;


        if (FullMasks.Count <= i)
          FullMasks.Add(completePattern);

        else if (string.IsNullOrEmpty(FullMasks[i]))
          FullMasks[i] = completePattern;


        if (ProcessMasks.Count <= i)
          ProcessMasks.Add(processPattern);

        else if (string.IsNullOrEmpty(ProcessMasks[i]))
          ProcessMasks[i] = processPattern;

        if (DisplayPatterns.Count <= i)
          DisplayPatterns.Add(displayPattern);
        else if (string.IsNullOrEmpty(DisplayPatterns[i]))
          DisplayPatterns[i] = displayPattern;
      }

      // These fields refer to the same list objects as the parameters. They are what
      // BuildRenderTree reads.
      _completeMasks = CompleteMasks;
      _fullMasks = FullMasks;
      _processMasks = ProcessMasks;
      _displayPatterns = DisplayPatterns;
      _cueTexts = CueTexts;

      _digitCounts = DigitCounts;
      _minimumSymbols = MinimumSymbols;
    }

    private async Task SetActiveIndex(int index)
    {
      // Clears the error flag on the segment being left before switching.
      if(Current is not null)
        await Current.SetIsError(false);

      _activeIndex = index;

      if (InputMediator is not null)
      {
        // Routes the on-screen keyboard to the newly active segment and refreshes it so the
        // keyboard reflects that segment.
        InputMediator.Input = _refs[_activeIndex];
        await InputMediator.SendRefreshKeyboard();
      }
    }

    private bool ValidateDate()
    {
      // The joined text is read in the segments' order, day, month and year, with TextSeparator
      // between them, whatever the current culture. The year must be at least Minuses(100)
      // applied to the current year, and future dates pass only when AllowFutureDates is set.
      bool isValid = DateTime.TryParseExact(Content, $"d{TextSeparator}M{TextSeparator}yyyy",
        CultureInfo.InvariantCulture, DateTimeStyles.None, out var date) &&
        date.Year >= DateTime.Today.Year.Minuses(100) &&
        (AllowFutureDates ? true : date <= DateTime.Today);

      SetIsError(!isValid);
      return isValid;
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
      builder.OpenElement(0, "div");
      builder.AddAttribute(1, "class", CssHelper.Combine("mig-root", new[] { CssClass }));
      builder.AddAttribute(2, "b-dvxm2j582e");

      for (var i = 0; i < SegmentCount; i++)
      {
        // Copies the loop variable, because the lambdas below would otherwise all see the final
        // value of i.
        int index = i;

        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "b-dvxm2j582e");

        builder.OpenComponent<RegexInput>(5);
        builder.AddComponentParameter(6, "ValueChanged",
          EventCallback.Factory.Create<string>(this, v => HandleSegmentChanged(index, v)));
        // Each segment takes its own list entry and falls back to the single-mask base parameter
        // when the list is shorter.
        builder.AddComponentParameter(7, "CompleteMask", _completeMasks?.ElementAtOrDefault(index) ?? CompleteMask);
        builder.AddComponentParameter(8, "FullMask", _fullMasks?.ElementAtOrDefault(index) ?? FullMask);
        builder.AddComponentParameter(9, "ProcessMask", _processMasks?.ElementAtOrDefault(index) ?? ProcessMask);
        builder.AddComponentParameter(10, "DisplayPattern", _displayPatterns?.ElementAtOrDefault(index) ?? DisplayPattern);
        builder.AddComponentParameter(11, "DigitCount", _digitCounts?.ElementAtOrDefault(index) ?? DigitCount);
        builder.AddComponentParameter(12, "CueText", _cueTexts?.ElementAtOrDefault(index));
        builder.AddComponentParameter(13, "Text", _segmentsText[index]);
        builder.AddComponentParameter(14, "OnClick",
          EventCallback.Factory.Create<BaseInput>(this, () => HandleInputClick(index)));
        builder.AddComponentParameter(15, "CssClass", CssHelper.Combine("no-caret", new[]
        {
          CssHelper.IfTrue(_activeIndex == index, "active-input", null),
          CssHelper.IfTrue(IsError, "error-input", null)
        }));
        // Stores each rendered segment into _refs by index, which is what Current and the segment
        // methods read.
        builder.AddComponentReferenceCapture(16, value => _refs[index] = (RegexInput)value);
        builder.CloseComponent();

        builder.AddMarkupContent(17, "\n\n            ");

        builder.OpenElement(18, "div");
        builder.AddAttribute(19, "class", "input-label");
        builder.AddAttribute(20, "b-dvxm2j582e");

        builder.OpenComponent<Translate>(21);
        // Labels has exactly three entries, matching SegmentCount.
        builder.AddComponentParameter(22, "Uid", Labels.ElementAtOrDefault(index).Uid);
        builder.AddComponentParameter(23, "DefaultValue", Labels.ElementAtOrDefault(index).DefaultValue);
        builder.CloseComponent();

        builder.CloseElement();
        builder.CloseElement();
      }

      builder.CloseElement();
    }
  }
}
