/*
 * Groups the four service-menu buttons for a cash validator: test, stack a bill, search for
 * validators and reinitialize. Each button is a reactive ButtonParams created once in the
 * constructor, with model parameters keyed by the property's name. The Test, Stack, Search and
 * ReInit getters return the current value of the matching reactive property.
 */
using Galdelin.Kiosk.App.ViewModels.Base;
using Galdelin.Kiosk.App.ViewModels.Base.Buttons;

namespace Galdelin.Kiosk.App.ViewModels.Pages.ServiceMenu.ReactiveModels;

public class ValidatorButtons : BaseReactiveModel
{
    public ReactiveProperty<ButtonParams> TestButton { get; private set; } = null!;

    public ButtonParams Test => TestButton.GetValue();

    public ReactiveProperty<ButtonParams> StackBillButton { get; private set; } = null!;

    public ButtonParams Stack => StackBillButton.GetValue();

    public ReactiveProperty<ButtonParams> SearchButton { get; private set; } = null!;

    public ButtonParams Search => SearchButton.GetValue();

    public ReactiveProperty<ButtonParams> ReInitBillButton { get; private set; } = null!;

    public ButtonParams ReInit => ReInitBillButton.GetValue();

    public ValidatorButtons(BaseReactiveModelParams modelParams) : base(modelParams)
    {
        // nameof keeps each model key in step with its property name if the property is renamed.
        TestButton = new ReactiveProperty<ButtonParams>(new ButtonParams(MakeModelParams(nameof(TestButton)), "Тест", true, true));
        StackBillButton = new ReactiveProperty<ButtonParams>(new ButtonParams(MakeModelParams(nameof(StackBillButton)), "Вкласти банкноту", false, false));
        SearchButton = new ReactiveProperty<ButtonParams>(new ButtonParams(MakeModelParams(nameof(SearchButton)), "Пошук", false, true));
        ReInitBillButton = new ReactiveProperty<ButtonParams>(new ButtonParams(MakeModelParams(nameof(ReInitBillButton)), "Реініціалізація", true, true));
    }
}
