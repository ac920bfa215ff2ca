/*
 * Backs one on-screen input field with its own RegexInput, resolved from the service container.
 * When the field is tapped, OnInputStartedClick copies the requested settings onto that input,
 * seeds its content from the client's input and opens a pop-up keyboard given this same input, so
 * the pop-up edits this view model's RegexInput. SetValue writes an arbitrary value into the input
 * directly.
 */
using Galdelin.Kiosk.Common.Interfaces.ClientService;
using Galdelin.Kiosk.Controls.Context.KeyboardPopUps;
using Galdelin.Kiosk.Controls.Inputs;
using Galdelin.Kiosk.Controls;
using Microsoft.Extensions.DependencyInjection;
using System;

namespace Galdelin.Kiosk.App.ViewModels.Inputs
{
    public class KeyboardInputVM : ReactiveVM
    {
        private readonly IServiceProvider _serviceProvider;
        private readonly IKeyboardContext _keyboardContext;
        private readonly IPopUpKeyboardsContext _popUpKeyboardsContext;
        private string _value;
        public RegexInput Input { get; protected set; }
        public InputParams InputPasrams { get; set; } 
        public string IntanceId { get; protected set; }

        public KeyboardInputVM(IServiceProvider serviceProvider, IKeyboardContext keyboardContext, IPopUpKeyboardsContext popUpKeyboardsContext, string instanceId = null)
        {
            _serviceProvider = serviceProvider;
            _keyboardContext = keyboardContext;
            _popUpKeyboardsContext = popUpKeyboardsContext;
            IntanceId = instanceId;
            // GetRequiredService throws if RegexInput is not registered, so construction fails
            // rather than leaving Input null.
            Input = _serviceProvider.GetRequiredService<RegexInput>();
            // A default set of parameters, so InputPasrams is never null before the first
            // SetInputParams call.
            InputPasrams = new InputParams();
        }

        public Task OnInputStartedClick(OnInputStartedClickRequest data) 
        {
            // Settings are applied before content is copied and before the pop-up opens, so the
            // keyboard opens with the requested type and masks.
            SetInputParams(data.Param, data.Input);
            Input.Content = data.Input.Content;
            _popUpKeyboardsContext.ShowPopUpKeyboard(
                data.Param.KeyboardType, null, input: this.Input);

            return Task.CompletedTask;
        }

        public Task SetInputParams(InputParams pasrams, RegexInput input = null)
        {
            InputPasrams = pasrams;
            Input.KeyboardType = InputPasrams.KeyboardType;
            Input.CompleteMask = InputPasrams.CompleteMask;
            Input.ProcessMask = InputPasrams.ProcessMask;
            Input.FullMask = InputPasrams.FullMask;
            Input.DisplayPattern = InputPasrams.DisplayPattern;
            Input.HeaderText = InputPasrams.HeaderText;
            Input.HeaderUid = InputPasrams.HeaderUid;
            // For Placeholder and UseDot, the parameters win and the given input is only a
            // fallback. For example, a null UseDot in the parameters with input.UseDot true yields
            // true. The other settings are overwritten as they come, even when null.
            Input.Placeholder = InputPasrams.Placeholder ?? input?.Placeholder;
            Input.Language = InputPasrams.Language;
            Input.UseDot = InputPasrams.UseDot ?? input?.UseDot;
            return Task.CompletedTask;
        }

        public Task SetValue(object value)
        {
            // The flag is cleared first, so it is already false at the moment Value is assigned.
            Input.SetValue = false;
            Input.Value = value;
            return Task.CompletedTask;
        }
    }
    /// <summary>
    /// Payload for OnInputStartedClick. Param supplies the input settings, and Input supplies the
    /// starting content plus fallback placeholder and dot settings.
    /// </summary>
    public  class OnInputStartedClickRequest
    {
        public InputParams Param { get; set; }
        public RegexInput Input { get; set; }
    }
}
