/*
 * Holds one printer's editable settings for the service menu. Each chosen value is paired with the
 * list of options offered for it: printer names, ports, font sizes, and left and right margins.
 * Every setter goes through SetProperty, which raises PropertyChanged only when the value actually
 * changes, so bindings refresh once per real edit.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Galdelin.Kiosk.App.ViewModels.Pages.ServiceMenu.ReactiveModels;

public class PrinterItem : INotifyPropertyChanged
{
    /// <summary>
    /// Starts at -1 until an index is assigned.
    /// </summary>
    private int _index = -1;
    private string _printer = string.Empty;
    /// <summary>
    /// List-valued properties are compared by reference in SetProperty, so changing items inside
    /// the same list raises no notification. Assign a new list to refresh the view.
    /// </summary>
    private List<string> _printers = [];
    private string _printerPort = string.Empty;
    private List<string> _printerPorts = [];
    private bool _printAsImage;
    private int _fontSize;
    private List<int> _fontSizes = [];
    private int _printMarginLeft;
    private List<int> _printMarginLefts = [];
    private int _printMarginRight;
    private List<int> _printMarginRights = [];
    /// <summary>
    /// Nullable, so an unset focus state (null) stays distinct from false.
    /// </summary>
    private bool? _isFocused;

    public event PropertyChangedEventHandler? PropertyChanged;

    protected void OnPropertyChanged([CallerMemberName] string? propertyName = null)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    /// <summary>
    /// Compares with the default equality comparer for T. On equal values it leaves the field
    /// untouched and returns false. Otherwise it stores the value, notifies with the caller's
    /// property name supplied by CallerMemberName, and returns true.
    /// </summary>
    protected bool SetProperty<T>(ref T field, T value, [CallerMemberName] string? propertyName = null)
    {
        if (EqualityComparer<T>.Default.Equals(field, value))
            return false;
        
        field = value;
        OnPropertyChanged(propertyName);
        return true;
    }

    public int Index
    {
        get => _index;
        set => SetProperty(ref _index, value);
    }
    public string Printer
    {
        get => _printer;
        set => SetProperty(ref _printer, value);
    }
    public List<string> Printers
    {
        get => _printers;
        set => SetProperty(ref _printers, value);
    }
    public string PrinterPort
    {
        get => _printerPort;
        set => SetProperty(ref _printerPort, value);
    }
    public List<string> PrinterPorts
    {
        get => _printerPorts;
        set => SetProperty(ref _printerPorts, value);
    }
    
    public bool PrintAsImage
    {
        get => _printAsImage;
        set => SetProperty(ref _printAsImage, value);
    }

    public int FontSize
    {
        get => _fontSize;
        set => SetProperty(ref _fontSize, value);
    }
    public List<int> FontSizes
    {
        get => _fontSizes;
        set => SetProperty(ref _fontSizes, value);
    }
    public int PrintMarginLeft
    {
        get => _printMarginLeft;
        set => SetProperty(ref _printMarginLeft, value);
    }
    public List<int> PrintMarginLefts
    {
        get => _printMarginLefts;
        set => SetProperty(ref _printMarginLefts, value);
    }
    public int PrintMarginRight
    {
        get => _printMarginRight;
        set => SetProperty(ref _printMarginRight, value);
    }
    public List<int> PrintMarginRights
    {
        get => _printMarginRights;
        set => SetProperty(ref _printMarginRights, value);
    }
    
    public bool? IsFocused
    {
        get => _isFocused;
        set => SetProperty(ref _isFocused, value);
    }
}
