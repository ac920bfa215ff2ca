/*
 * Holds what the yes/no dialog shows, plus a reject callback and a switch for which answer gets
 * the green button.
 */
using Microsoft.AspNetCore.Components;
using Galdelin.Kiosk.App.BlazorApp.Components.MessageBoxes.Base;

namespace Galdelin.Kiosk.App.BlazorApp.Components.MessageBoxes.MessageBoxDialog;

/// <summary>
/// Model for <see cref="MessageBoxDialogWindow"/>.
/// </summary>
public class MessageBoxDialogWindowModel : BasePopupModel
{
    #region Declarations


    #endregion

    #region Properties


    /// <summary>
    /// Returns or sets is error or information type.
    /// </summary>
    public bool IsError { get; set; } = false;


    /// <summary>
    /// Returns or sets uid message from DB.
    /// </summary>
    public int UidMessage { get; set; } = 0;

    /// <summary>
    /// Returns or sets message.
    /// </summary>
    public string Message { get; set; }


    /// <summary>
    /// True makes Yes green and No bordered; false swaps only the look, and Yes still runs Ok while
    /// No runs Reject.
    /// </summary>
    public bool UseGreenYesButton { get; set; } = false;
    /// <summary>
    /// Starts as an empty callback that holds no delegate.
    /// </summary>
    public EventCallback OnReject { get; set; } = new EventCallback();



    #endregion

    #region Constructors


    #endregion
}
