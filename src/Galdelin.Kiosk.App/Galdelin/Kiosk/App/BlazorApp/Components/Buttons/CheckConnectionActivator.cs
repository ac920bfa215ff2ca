/*
 * Runs a connection check when the tile is activated and shows a small status icon beside its
 * content for a few seconds. The constructor wires CheckConnection as the activation command. Each
 * run sets the status to pending, asks NetworkDeviceManager whether a connection exists, and
 * records success or failure together with a matching activation interval. It then asks
 * RemoteController to fetch commands and starts a timer that clears the icon. ConnectionStatus and
 * the reset token source are shared between the check and the timer, so a new run cancels the
 * previous countdown.
 */
using Galdelin.Kiosk.App.BlazorApp.Components.Buttons.Base;
using Galdelin.Kiosk.App.BlazorApp.Helpers;
using Galdelin.Kiosk.Modules.Connection.Modules;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Logging;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Buttons;

public class CheckConnectionActivator : BaseActivatorButton
{
    /// <summary>
    /// Holds the countdown of the currently pending icon reset. It is replaced on every reset and
    /// set to null once its own countdown ends without being replaced.
    /// </summary>
    private CancellationTokenSource _resetStatusCts = new();

    public CheckConnectionActivator()
    {
        // Starts with the success interval, the same value a successful check later sets.
        ActivationInterval = ActivationIntervalSuccess;
        ActivateCommand = EventCallback.Factory.Create(this, CheckConnection);
    }

    [Inject] public INetworkDeviceManager NetworkDeviceManager { get; set; }

    [Inject] public global::Interfaces.IRemoteController RemoteController { get; set; }

    public byte? ConnectionStatus { get; set; }

    private async Task CheckConnection()
    {
        Logger.LogInformation("Первірка зв'язку і вихід на зв'зок з головного меню...");

        // Status 0 shows the waiting icon at once, before the possibly slow check begins.
        ConnectionStatus = 0;
        await StateHasChangedOnUi();

        try
        {
            var isSuccess = await NetworkDeviceManager.CheckConnectionExists(Token);

            Logger.LogInformation($"Результат перевірки зв'язку - {isSuccess}.");

			// Success stores status 1 with interval 2, and failure stores status 2 with interval
			// 1. If the check throws, the status stays 0 and the interval keeps its previous
			// value.
			if (isSuccess)
			{
				ConnectionStatus = 1;
				ActivationInterval = ActivationIntervalSuccess;
			}
			else
			{
				ConnectionStatus = 2;
				ActivationInterval = ActivationIntervalFailure;
			}
		}
        catch (Exception e)
        {
            Logger.Error(e, e.Message);
        }
        finally
        {
            // Runs after success, failure and exception alike, so commands are fetched and the
            // icon reset is scheduled after every check.
            RemoteController.ForceCommandFetch();
            await StateHasChangedOnUi();
            await ResetConnectionStatus();
        }
    }

    protected async Task ResetConnectionStatus()
    {
        try
        {
            // Cancelling the previous source stops an earlier countdown, so a timer from an older
            // check cannot clear the icon of a newer one.
            if (_resetStatusCts != null)
            {
                _resetStatusCts.Cancel();
                _resetStatusCts.Dispose();
            }

            // Linked to the component token, so the delay also ends when that token is cancelled.
            _resetStatusCts = CancellationTokenSource.CreateLinkedTokenSource(Token);
            var currentCts = _resetStatusCts;
            try
            {
                // After 7 seconds without cancellation the icon is hidden. On cancellation the
                // delay throws, the exception is swallowed, and the status set by the newer call
                // stays.
                await Task.Delay(TimeSpan.FromSeconds(StatusDisplayTimeout), _resetStatusCts.Token);

                ConnectionStatus = null;
                await StateHasChangedOnUi();
            }
            catch (Exception)
            {
                // ignored
            }
            finally
            {
                // Clears the field only when no newer call has replaced it in the meantime.
                if (_resetStatusCts == currentCts)
                    _resetStatusCts = null;
                currentCts.Dispose();
            }
        }
        catch (Exception ex)
        {
            Logger.Error(ex, null);
        }
    }

    private const byte ActivationIntervalSuccess = 2;
    private const byte ActivationIntervalFailure = 1;

    private const int StatusDisplayTimeout = 7;

    /// <summary>
    /// Maps the status to an icon class: 0 is waiting, 1 is the tick, 2 is the error icon, and any
    /// other value gives an empty string.
    /// </summary>
    public string SatusImg => ConnectionStatus switch
    {
        0 => "time-small-green-image",
        1 => "success-tick-image",
        2 => "red-error-icon",
        _ => string.Empty
    };

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "transparent-btn check-connection-activator " + CssClass);
        builder.AddAttribute(2, "disabled", Disabled);
        builder.AddAttribute(3, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleClick));
        builder.AddAttribute(4, "b-40k5nedtrh");

        builder.OpenElement(5, "div");
        builder.AddAttribute(6, "b-40k5nedtrh");
        builder.AddContent(7, ChildContent);
        builder.CloseElement();

        // The icon element exists only while a status is set, that is from the start of a check
        // until the reset timer clears it.
        if (ConnectionStatus.HasValue)
        {
            builder.OpenElement(8, "div");
            builder.AddAttribute(9, "class", CssHelper.Combine("base-logo-image small-logo", SatusImg));
            builder.AddAttribute(10, "b-40k5nedtrh");
            builder.CloseElement();
        }

        builder.CloseElement();
    }
}
