/*
 * Splits one value across three RegexInput segments that the user fills in turn, then joins their
 * contents with TextSeparator into this component's Content, Text and bound value. Keystrokes from
 * Add and RemoveLast go to the active segment. A space on a complete segment moves focus forward
 * instead, and with UseManualSelect a click selects a segment. Per-segment masks are generated
 * once at initialization from digit counts and minimum lengths, filling only the slots the caller
 * left empty. Content from the parent is split back into the segments, and the joined result is
 * remembered so that the echo is not applied again.
 */
using Galdelin.Kiosk.App.BlazorApp.Components.Inputs.RegexInputs.Base;
using Galdelin.Kiosk.App.BlazorApp.Helpers;
using Galdelin.Kiosk.Utilities.ExtensionHelpers;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Inputs.RegexInputs.TreepleGrouped;

public class TreepleGroupedInput : BaseInput {
	[Parameter]
	public List<string> CompleteMasks { get; set; } = null!;

	[Parameter]
	public List<string> FullMasks { get; set; } = null!;

	[Parameter]
	public List<string> ProcessMasks { get; set; } = null!;

	[Parameter]
	public List<string> DisplayPatterns { get; set; } = null!;

	[Parameter]
	public List<string> CueTexts { get; set; } = null!;

	[Parameter]
	public List<int?> DigitCounts { get; set; } = null!;

	[Parameter]
	public List<int?> MinimumSymbols { get; set; } = null!;

	[Parameter]
	public int? MinSymbols { get; set; }

	[Parameter]
	public bool UseManualSelect { get; set; }

	[Parameter]
	public string? TextSeparator { get; set; }

	[Parameter]
	public bool ToggleInputOnSpace { get; set; }

	[Parameter]
	public bool IsDigitInput { get; set; }

	/// <summary>
	/// Last text each segment reported through ValueChanged; it is passed back to that segment as
	/// its Text on the next render.
	/// </summary>
	private string[] _segmentsText = Enumerable.Repeat(string.Empty, SegmentCount).ToArray();

	/// <summary>
	/// Filled by the reference captures in BuildRenderTree, so every slot stays null until the
	/// first render; Add, RemoveLast and SetActiveIndex all dereference it.
	/// </summary>
	private readonly RegexInput[] _refs = new RegexInput[SegmentCount];

	/// <summary>
	/// Marks each segment that has already been left with a space, so a second space in the same
	/// segment reaches it as an ordinary character; nothing in this class resets it.
	/// </summary>
	protected bool[] IsAutoToggledInputs = new bool[SegmentCount];

	/// <summary>
	/// Snapshots of the mask lists taken at the end of SetMasks; rendering reads these, so they
	/// reflect the parameters as they were at initialization.
	/// </summary>
	public List<string> _completeMasks { get; set; } = null!;
	public List<string> _fullMasks { get; set; } = null!;
	public List<string> _processMasks { get; set; } = null!;
	public List<string> _displayPatterns { get; set; } = null!;
	public List<string> _cueTexts { get; set; } = null!;
	public List<int?> _digitCounts { get; set; } = null!;
	public List<int?> _minimumSymbols { get; set; } = null!;


	protected RegexInput? Current => _refs[_activeIndex];

	private const int SegmentCount = 3;

	private int _activeIndex;

	protected override Task OnInitializedAsync() {
		SetMasks();
		return base.OnInitializedAsync();
	}

	public override async Task<bool> Add(string value) {
		if (string.IsNullOrEmpty(value)) {
			return false;
		}

		// A space only advances when the active segment is complete, has not advanced before and
		// is not the last one, and then it is consumed without reaching the segment. Example: once
		// segment 0 is complete, a space moves to 1; on reaching 2 that segment is marked too,
		// since there is nowhere further to go.
		if (ToggleInputOnSpace && value == " " && !IsAutoToggledInputs[_activeIndex] && Current!.IsComplete && _activeIndex + 1 < SegmentCount) {
			IsAutoToggledInputs[_activeIndex] = true;
			await SetActiveIndex(_activeIndex + 1);

			if (_activeIndex == SegmentCount - 1) {
				IsAutoToggledInputs[_activeIndex] = true;
			}

			StateHasChanged();
			return true;
		}

		// Any other input, including a space that fails those checks, goes to the active segment,
		// and the joined value is rebuilt only if the segment accepted it.
		var result = await _refs[_activeIndex].Add(value);

		if (result) {
			await UpdateContent();
		}

		return result;
	}

	public override async Task RemoveLast() {
		await _refs[_activeIndex].RemoveLast();
		await UpdateContent();
	}

	protected async Task SetCurrentInput(string value) {
		await _refs[_activeIndex].SetContent(value);
		await UpdateContent();
	}

	/// <summary>
	/// Joined value this component last published; lets OnParametersSetAsync tell a parent echoing
	/// that value back apart from a real outside change.
	/// </summary>
	string? _lastContent;

	protected override async Task OnParametersSetAsync() {
		// Null or empty Content from the parent is not applied here, so the segments keep their
		// text in that case.
		// Before the first render the segment references are not captured yet; OnAfterRenderAsync
		// applies the content then.
		if (_lastContent != Content && !string.IsNullOrEmpty(Content) && _refs.All(x => x != null)) {
			await SetContentInternal(Content);
		}
	}

	protected override async Task OnAfterRenderAsync(bool firstRender) {
		await base.OnAfterRenderAsync(firstRender);
		if (firstRender && _lastContent != Content && !string.IsNullOrEmpty(Content)) {
			await SetContentInternal(Content);
		}
	}


	private void HandleSegmentChanged(int index, string value) {
		_segmentsText[index] = value;
	}

	public override Task UpdateIsComplete() {
		// Complete only when all three segments are; IsCompleteChanged is raised only when the
		// value flips.
		var newComplete = _refs?.All(x => x.IsComplete) == true;

		if (newComplete != IsComplete) {
			IsComplete = newComplete;
			IsCompleteChanged.InvokeAsync(IsComplete);
		}

		return Task.CompletedTask;
	}

	private List<string> Split(string pattern, int digitCount) {
		if (string.IsNullOrEmpty(pattern)) {
			return Enumerable.Repeat(string.Empty, SegmentCount).ToList();
		}

		var result = new List<string>();

		for (int i = 0; i < SegmentCount; i++) {
			int start = i * digitCount;
			result.Add(start < pattern.Length
						? pattern.Substring(start, Math.Min(digitCount, pattern.Length - start))
						: string.Empty);
		}
		return result;
	}

	string? _lastDisplayPattern;

	private async Task UpdateContent() {
		// Empty segments still add a separator: with "-", segments "12", "", "" give "12--", and
		// "12", "34", "5" give "12-34-5"; an unset TextSeparator falls back to string.Empty
		// through ForceDefaultIfIsNullOrEmpty.
		var joinedContent = string.Join(TextSeparator.ForceDefaultIfIsNullOrEmpty(string.Empty), _refs.Select(x => x.Content));

		// Storing the same value in _lastContent keeps OnParametersSetAsync from splitting it back
		// into the segments when the parent re-renders with it.
		Content = _lastContent = joinedContent;
		await UpdateText(Content);
		UpdateBindPaymentValue();

		await ContentChanged.InvokeAsync(joinedContent);
		await UpdateIsComplete();
		StateHasChanged();
	}
	private async Task UpdateText(string? value) {
		Text = value;
		await TextChanged.InvokeAsync(Text);
	}

	private async Task HandleInputClick(int index) {
		if (UseManualSelect) {
			await SetActiveIndex(index);
		}
	}

	private void SetMasks() {
		CompleteMasks ??= [];
		FullMasks ??= [];
		ProcessMasks ??= [];
		DisplayPatterns ??= [];
		CueTexts ??= [];
		DigitCounts ??= [];
		MinimumSymbols ??= [];

		for (var i = 0; i < SegmentCount; i++) {

			// Per-segment values win; otherwise the component-wide DigitCount is used, and for the
			// minimum MinSymbols, with -1 meaning no lower bound.
			var digitCount = DigitCounts.ElementAtOrDefault(i) ?? DigitCount;
			var minSymbols = MinimumSymbols.ElementAtOrDefault(i) ?? MinSymbols ?? -1;

			var range = IsDigitInput ? @"^\d" : ".";
			string minSymbolsPart = minSymbols == -1 ? string.Empty : $"{minSymbols},";
			// Example with IsDigitInput false and digit count 4: no minimum gives completed
			// "^.{4}$", a minimum of 2 gives "^.{2,4}$", and processed is "^.{0,4}$", which
			// accepts any partial entry up to that length.
			var completed = $"^{range}{{" + minSymbolsPart + digitCount + "}$";
			var processed = $"^{range}{{0," + digitCount + "}$";

			// Caller-supplied masks are kept and only missing or empty slots are filled; the lists
			// passed in as parameters are modified in place.
			if (CompleteMasks.Count <= i) {
				CompleteMasks.Add(completed);
			} else if (string.IsNullOrEmpty(CompleteMasks[i])) {
				CompleteMasks[i] = completed;
			}

			if (FullMasks.Count <= i) {
				FullMasks.Add(completed);
			} else if (string.IsNullOrEmpty(FullMasks[i])) {
				FullMasks[i] = completed;
			}

			if (ProcessMasks.Count <= i) {
				ProcessMasks.Add(processed);
			} else if (string.IsNullOrEmpty(ProcessMasks[i])) {
				ProcessMasks[i] = processed;
			}
		}

		_completeMasks = CompleteMasks;
		_fullMasks = FullMasks;
		_processMasks = ProcessMasks;
		_displayPatterns = DisplayPatterns;
		_cueTexts = CueTexts;
		_digitCounts = DigitCounts;
		_minimumSymbols = MinimumSymbols;
	}

	private async Task SetActiveIndex(int index) {
		// Clears the error state of the segment being left before switching.
		if (Current != null) {
			await Current.SetIsError(false);
		}

		_activeIndex = index;
		// Pointing the mediator at the new segment and refreshing the keyboard makes later
		// keystrokes target it.
		if (InputMediator != null) {
			InputMediator.Input = _refs[_activeIndex];
			await InputMediator.SendRefreshKeyboard();
		}
	}


	protected override Task SetContentValue(string? value) {
		return SetContentInternal(value);
	}

	private async Task SetContentInternal(string? valueData) {
		// Parts map to segments in order. An empty part leaves that segment's existing text
		// untouched but still uses up its slot, and parts beyond the third are ignored. The
		// segment of the last non-empty part ends up active. Example: "12--5" with "-" sets
		// segments 0 and 2 and activates 2.
		var value = valueData?.Split(TextSeparator);
		if (value != null) {

			var i = 0;
			foreach (var item in value) {
				if (!string.IsNullOrEmpty(item)) {
					await _refs[i].SetContent(item);
					await SetActiveIndex(i);
				}
				i++;
				if (i >= SegmentCount) {
					break;
				}
			}
		}

		await UpdateContent();
	}

	protected override void BuildRenderTree(RenderTreeBuilder builder) {
		builder.OpenElement(0, "div");
		builder.AddAttribute(1, "class", CssHelper.Combine("mig-root", CssClass));
		builder.AddAttribute(2, "b-f1iz3p6p3u");

		for (var i = 0; i < SegmentCount; i++) {
			// Copy of the loop counter, so that each callback and reference capture keeps its own
			// segment index rather than the shared final value.
			var index = i;

			builder.OpenComponent<RegexInput>(3);
			builder.AddComponentParameter(4, "ValueChanged", EventCallback.Factory.Create<string>(this, v => HandleSegmentChanged(index, v)));
			// Each mask falls back to the component's own inherited value when its per-segment
			// list has no entry at that index.
			builder.AddComponentParameter(5, "CompleteMask", _completeMasks?.ElementAtOrDefault(index) ?? CompleteMask);
			builder.AddComponentParameter(6, "FullMask", _fullMasks?.ElementAtOrDefault(index) ?? FullMask);
			builder.AddComponentParameter(7, "ProcessMask", _processMasks?.ElementAtOrDefault(index) ?? ProcessMask);
			builder.AddComponentParameter(8, "DisplayPattern", _displayPatterns?.ElementAtOrDefault(index) ?? DisplayPattern);
			builder.AddComponentParameter(9, "DigitCount", _digitCounts.ElementAtOrDefault(index) ?? DigitCount);
			builder.AddComponentParameter(10, "CueText", _cueTexts?.ElementAtOrDefault(index));
			builder.AddComponentParameter(11, "Text", _segmentsText[index]);
			builder.AddComponentParameter(12, "OnClick", EventCallback.Factory.Create<BaseInput>(this, () => HandleInputClick(index)));
			builder.AddComponentParameter(13, "HighlightHasError", true);
			// Only the active segment gets the active-input class.
			builder.AddComponentParameter(14, "CssClass", CssHelper.Combine("no-caret", CssHelper.IfTrue(_activeIndex == index, "active-input", null)));
			builder.AddComponentReferenceCapture(15, component => _refs[index] = (RegexInput)component);
			builder.CloseComponent();
		}

		builder.CloseElement();
	}
}
