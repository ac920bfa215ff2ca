using Galdelin.Kiosk.App.BlazorApp.Components.MessageBoxes.Base;

namespace Galdelin.Kiosk.App.BlazorApp.Components.MessageBoxes.MessageBoxInfo;

/// <summary>
/// Model for <see cref="MessageBoxInfo"/>.
/// </summary>
public class MessageBoxInfoModel : BasePopupModel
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



    #endregion

    #region Constructors


    #endregion
}
