/*
 * Drives one printer settings card. The parent supplies a PrinterData holding the editable
 * settings object and the option lists, which LoadData turns into select items once, during
 * initialization. The markup binds its selects and checkboxes straight to PrinterSettings, so
 * edits change that object inside Printer. Clicking the card hands the same PrinterData back to
 * the parent.
 */
using Galdelin.Kiosk.App.BlazorApp.Components.Base;
using Galdelin.Kiosk.App.BlazorApp.Components.Inputs.Select;
using Galdelin.Kiosk.App.Extensions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Garvifen.BusinessObjects.Printers;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Pages.ServiceMenu.Components.PrinterSettings;

public class PrinterData
{
    public bool IsActive { get; set; }
    public PrinterTypeSettings PrinterSettings { get; set; }
    public List<string> PrinterPorts { get; set; }
    public List<string> PrinterTypes { get; set; }
    public List<string> PrinterNames { get; set; }
    public List<int> PrinterCharSize { get; set; }
    public List<int> PrinterMarginLeft { get; set; }
    public List<int> PrinterMarginRight { get; set; }
}

public partial class PrinterItem : BaseComponent
{
    [Parameter] public PrinterData Printer { get; set; }
    [Parameter] public bool IsActive { get; set; }
    [Parameter] public EventCallback<bool> IsActiveChanged { get; set; }

    [Parameter] public EventCallback<PrinterData> OnClicked { get; set; }

    /// <summary>
    /// The card is active if either the IsActive parameter or the data's own flag is set. With no
    /// Printer, only the parameter counts.
    /// </summary>
    protected bool _isActive
        => IsActive ? true
                    : Printer?.IsActive ?? false;
    
    public PrinterTypeSettings PrinterSettings => Printer.PrinterSettings;
    
    public List<SelectItem<string>> PrinterTypes { get; set; } = [];
    public List<SelectItem<string>> PrinterPort { get; set; } = [];
    public List<SelectItem<string>> PrinterName { get; set; } = [];
    public List<SelectItem<int>> PrinterCharSize { get; set; } = [];
    public List<SelectItem<int>> PrinterMarginLeft { get; set; } = [];
    public List<SelectItem<int>> PrinterMarginRight { get; set; } = [];
    
    protected readonly HashSet<string> PrintersWithAdditionalSettings = 
                [ PrinterType.Star.ToString()];
    
    /// <summary>
    /// The type is compared as text against the Star enum name. The cut and command options
    /// therefore show only for that type, and only while printing as an image.
    /// </summary>
    protected bool UseAdditionalSettings => PrinterSettings.PrintAsImage && PrintersWithAdditionalSettings.Contains(PrinterSettings.Type);

    protected override void OnInitialized()
    {
        base.OnInitialized();
        LoadData();
    }

    /// <summary>
    /// A missing list gives an empty select rather than null.
    /// </summary>
    private void LoadData()
    {
        PrinterTypes = Printer.PrinterTypes?.ToSelectItems() ?? [];
        PrinterPort  = Printer.PrinterPorts?.ToSelectItems()  ?? [];
        PrinterName  = Printer.PrinterNames?.ToSelectItems()  ?? [];

        // Each number supplies both selectors, so 7 becomes "7" with the value 7.
        PrinterCharSize     = Printer.PrinterCharSize?.ToSelectItems(x => x.ToString(), x => x)     ?? [];
        PrinterMarginLeft   = Printer.PrinterMarginLeft?.ToSelectItems(x => x.ToString(), x => x)   ?? [];
        PrinterMarginRight  = Printer.PrinterMarginRight?.ToSelectItems(x => x.ToString(), x => x)  ?? [];
    }

    private Task OnClickAsync(MouseEventArgs args)
        => OnClicked.SafeInvokeAsync(Printer);

    /// <summary>
    /// Resets font size and margins to defaults for the type. Star gets size 7 and Alpha4T gets 14,
    /// both with margins of 5, and other types keep their values. The branch checks
    /// PrinterSettings.PrinterType, not the printerType argument.
    /// </summary>
    private async Task OnPrinterTypeChangedAsync(string printerType)
    {
        if (PrinterSettings.PrinterType == PrinterType.Star)
        {
            PrinterSettings.CharSize = 7;

            PrinterSettings.PrinterMarginLeft = 5;
            PrinterSettings.PrinterMarginRight = 5;
        }
        else if (PrinterSettings.PrinterType == PrinterType.Alpha4T)
        {
            PrinterSettings.CharSize = 14;

            PrinterSettings.PrinterMarginLeft = 5;
            PrinterSettings.PrinterMarginRight = 5;
        }
    }
}
