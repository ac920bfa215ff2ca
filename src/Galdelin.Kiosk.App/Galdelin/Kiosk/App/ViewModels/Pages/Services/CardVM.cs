/*
 * Service page for entering a card number, either typed on the on-screen keyboard or read from an
 * inserted card. The input uses the "AgreementID" rule and is bound to the "acc_number" field
 * until disposal. The keyboard is attached on creation and detached on disposal.
 */
using AutoMapper;
using Galdelin.Kiosk.App.ViewModels.Base;
using Galdelin.Kiosk.App.Properties;
using Galdelin.Kiosk.CommonExtentions;
using Galdelin.Kiosk.Common.Interfaces.ClientService;
using Galdelin.Kiosk.Controls;
using Galdelin.Kiosk.Controls.Inputs;
using System.Threading.Tasks;
using Interfaces;

namespace Galdelin.Kiosk.App.ViewModels.Pages.Services;

[PublicAPI]
public class CardVM : ServicePageVM
{
    #region Fields

    private readonly IInputBinder _inputBinder;

    #endregion

    #region Properties

    public IUserInput Card { get; }

    #endregion

    #region Constructor

    public CardVM(IKeyboardContext keyboardContext, IClienveldeNixsContext clienveldeNixsContext, IMapper mapper, IInputFactory inputFactory, IInputBinder inputBinder) : base(keyboardContext, clienveldeNixsContext, mapper)
    {
        _inputBinder = inputBinder;

        Card = inputFactory.Regex(validationRegex: "AgreementID");
    }

    public override Task OnCreatedAsync()
    {
        // Bound to the same "acc_number" field as the account page, and released through
        // ModelDisposedToken.
        _inputBinder.Bind(Card, "acc_number", ModelDisposedToken);

        KeyboardContext.Attach(Card);

        return base.OnCreatedAsync();
    }

    public override void Dispose()
    {
        KeyboardContext.Detach();

        base.Dispose();
    }

    /// <summary>
    /// A read with no value adds nothing but is still passed to the base handler. Otherwise the
    /// card number is added to the input through Card.Add before that handler runs.
    /// </summary>
    protected override void CardReaderOnCardInserted(object sender, CommandResult<CardData> e)
    {
        var card = e?.Value;

        if (card != null)
        {
            Card.Add(card.Number);
        }

        base.CardReaderOnCardInserted(sender, e);
    }

    #endregion

}
