/*
 * A button that opens the verification start page through the verification manager. It stays
 * disabled unless the payments context reports that the current payments can be verified, in
 * addition to any disabled state the base applies.
 */
using Galdelin.Kiosk.App.BlazorApp.Services.Interfaces;
using Galdelin.Kiosk.Common.Interfaces.ClientService;
using Galdelin.Kiosk.Controls.Commands;
using Microsoft.AspNetCore.Components;
using System.Threading.Tasks;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Buttons;

public class VerificationButton : BaseButton
{
	[Inject] IVerificationManager VerificationManager { get; set; }
		[Inject] IClienveldeNixsContext ClienveldeNixsContext { get; set; }

	protected override bool IsDisabled => !ClienveldeNixsContext.CanBeVerified || base.IsDisabled;

	protected override IButtonCommand DefaultCommand => WindowCommands.Create(this, OnClick);

	public Task OnClick()
	{
		VerificationManager.LoadStartVerificationPage();
		return Task.CompletedTask;
	}
}
