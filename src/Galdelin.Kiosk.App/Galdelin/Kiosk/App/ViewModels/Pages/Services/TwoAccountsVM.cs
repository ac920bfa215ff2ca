/*
 * Collects an account number and then an additional parameter on one page, one input at a time. A
 * BehaviorSubject holds the index of the active input, starting at 0. Each index change switches
 * CurrentInput to that input's observed value and attaches the keyboard to that input. Next moves
 * forward only when the active input reports complete, and goes to /validation from the last
 * input. Back steps to the previous input, or leaves the page from the first one.
 */
using AutoMapper;
using Galdelin.Kiosk.App.ViewModels.Base;
using Galdelin.Kiosk.App.Properties;
using Galdelin.Kiosk.Common.Interfaces.ClientService;
using Galdelin.Kiosk.Controls;
using Galdelin.Kiosk.Controls.Inputs;
using DotNetify;
using System;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;

namespace Galdelin.Kiosk.App.ViewModels.Pages.Services;

/// <summary>
/// Two accounts view model.
/// </summary>
[PublicAPI]
public class TwoAccountsVM : ServicePageVM
{
    readonly IRouterContext _router;
    /// <summary>
    /// Index into _inputs of the input being filled; being a BehaviorSubject, its Value can be read
    /// synchronously by the click handlers and new subscribers get the current index at once.
    /// </summary>
    readonly BehaviorSubject<int> _currentIndex = new(0);

    /// <summary>
    /// Gets the input which is currently being filled.
    /// </summary>
    public ReactiveProperty<IUserInput> CurrentInput { get; }
    IUserInput[] _inputs;

    /// <summary>
    /// Initializes a new instance of the <see cref="TwoAccountsVM"/> class.
    /// </summary>
    /// <param name="keyboardContext"><see cref="IKeyboardContext"/>.</param>
    /// <param name="clienveldeNixsContext"><see cref="IClienveldeNixsContext"/>.</param>
    /// <param name="mapper"><see cref="IMapper"/>.</param>
    /// <param name="inputFactory">Input factory.</param>
    /// <param name="inputBinder">Input binder.</param>
    /// <param name="router"><see cref="IRouterContext"/>.</param>
    public TwoAccountsVM(IKeyboardContext keyboardContext,
        IClienveldeNixsContext clienveldeNixsContext,
        IMapper mapper, IInputFactory inputFactory, IInputBinder inputBinder, IRouterContext router) : base(keyboardContext, clienveldeNixsContext, mapper)
    {
        _router = router;

        var accountInput = inputFactory.Regex("AgreementID");
        var additionalParameterInput = inputFactory.Regex("AdditionalParameter1");
         
        // Each input is bound to a model property name, with the binding tied to
        // ModelDisposedToken.
        inputBinder.Bind(accountInput, modelPropertyName: "acc_number", ModelDisposedToken);
        inputBinder.Bind(additionalParameterInput, modelPropertyName: "additional_parameter1", ModelDisposedToken);

        // The local copy is what the lambdas below capture.
        var inputs =
            (_inputs =
            [
                accountInput,
                additionalParameterInput
            ]);

        // Switch drops the previous input's Observe stream whenever the index changes, so
        // CurrentInput only ever reflects the active input.
        CurrentInput = _currentIndex.Select(index => inputs[index].Observe()).Switch().ToReactiveProperty();

        // DistinctUntilChanged skips re-attaching the keyboard when the same index is pushed
        // again, and TakeUntil ends the subscription once Destroyed fires.
        _currentIndex.TakeUntil(Destroyed).DistinctUntilChanged().Subscribe((idx) =>
        {
            KeyboardContext.Attach(inputs[idx]);
        });
    }

    /// <inheritdoc/>
    public override void Dispose()
    {
        KeyboardContext.Detach();

        // Completing the subject first ends the Switch pipeline and the keyboard subscription
        // before the subject is disposed.
        _currentIndex.OnCompleted();
        _currentIndex.Dispose();

        base.Dispose();
    }

    /// <summary>
    /// Action on click next button.
    /// </summary>
    public void OnNextButtonClick()
    {
        var idx = _currentIndex.Value;

        var input = _inputs[idx];

        // An incomplete input makes the click a no-op, so the index never moves past unfinished
        // input.
        if (!input.IsComplete)
        {
            return;
        }

        // With two inputs, idx 1 satisfies 1 >= 1 and navigates on, while idx 0 advances to 1.
        if (idx >= _inputs.Length - 1)
        {
            _router.Navigate("/validation");
        }
        else
        {
            _currentIndex.OnNext(idx + 1);
        }
    }

    /// <summary>
    /// Action on click back button.
    /// </summary>
    public void OnBackButtonClick()
    {
        var idx = _currentIndex.Value;

        // From the first input, Back leaves the page instead of moving the index below 0.
        if (idx <= 0)
        {
            _router.NavigateBack(true);
        }
        else
        {
            _currentIndex.OnNext(idx - 1);
        }
    }
}
