/*
 * Builds a virtual numeric text box for the payer's tax number, bound to the given property, and
 * asks IAppUIManager to show the keyboard for it with callbacks tied to owner.
 */
using Galdelin.Kiosk.App.BlazorApp.Components.Inputs.RegexInputs.TextBoxes;
using Galdelin.Kiosk.App.BlazorApp.State.Interfaces.Keyboards;
using Galdelin.Kiosk.App.BlazorApp.State.Interfaces.UI;
using Galdelin.Kiosk.Common.Interfaces.RequisitesValidation;
using Interfaces.Languages;
using Microsoft.AspNetCore.Components;
using Garvifen.BusinessObjects.Enums;

namespace Galdelin.Kiosk.App.BlazorApp.State.Implementations.Keyboards;

public class KeyboardFactory : IKeyboardFactory
{
	private readonly IAppUIManager _appUIManager;
	private readonly ILanguageContext _languageContext;
	private readonly IRequisitesValidator _requisitesValidator;

	public KeyboardFactory(
		IAppUIManager appUIManager,
		ILanguageContext languageContext,
		IRequisitesValidator requisitesValidator)
	{
		_appUIManager = appUIManager;
		_languageContext = languageContext;
		_requisitesValidator = requisitesValidator;
	}

	public async Task ShowPayerInnKeyboardAsync(
		object owner,
		string propertyName = "payer_inn",
		Func<Task> nextCallback = null,
		Func<Task> backCallback = null,
		Func<Task> closeCallback = null,
		string logoImage = null)
	{
		// The masks read as follows: FullMask is exactly 12 digits, CompleteMask is 8 to 12 digits
		// and ProcessMask is 0 to 12 digits, so an 8-digit entry matches CompleteMask but not
		// FullMask.
		var inn = new ExtTextBox
		{
			IsVirtualComponent = true,
			Tag = _languageContext.Translate(2804, "Tag"),
			LabelText = _languageContext.Translate(2806),
			FullMask = "^\\d{12}$",
			CompleteMask = "^\\d{8,12}$",
			ProcessMask = "^\\d{0,12}$",
			KeyboardType = KeyboardType.Number,
			BindToProperty = propertyName
		};

		// When the caller gives no next step, pressing next begins requisites validation.
		nextCallback ??= () => _requisitesValidator.BeginValidateAsync();

		// A missing close or back callback becomes a default EventCallback, while next always gets
		// one created with owner as its receiver.
		await _appUIManager.ShowKeyboard(
			inn,
			null,
			logoImage,
			closeCallback is not null ? EventCallback.Factory.Create(owner, closeCallback) : default,
			backCallback is not null ? EventCallback.Factory.Create(owner, backCallback) : default,
			EventCallback.Factory.Create(owner, nextCallback)
		);
	}
}
