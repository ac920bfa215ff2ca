/*
 * Shared base for generic-page input models, holding identity, display text, and the required and
 * visibility flags. The notifying setters raise PropertyChanged so that bound components can
 * redraw. Subclasses define HasValue and usually override IsInputComplete to compute it from their
 * own data.
 */
using JetBrains.Annotations;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Pages.GenericPages.Inputs;
public abstract class BaseInput : INotifyPropertyChanged
{
    public event PropertyChangedEventHandler? PropertyChanged;

    public string Key {get; set;}
    public string DisplayValue {get; set;}


    private string _detailedDescription;
    public string DetailedDescription
    {
        get {  return _detailedDescription; }
        set
        {
            _detailedDescription = value;
            OnPropertyChanged();
        }
    }


    public bool IsRequired { get; set; }

    private bool _isInputComplete;
    public virtual bool IsInputComplete
    {
        get { return _isInputComplete; }
        set
        {
            _isInputComplete = value;
            OnPropertyChanged();
        }
    }

    private bool _showInput;
    public bool ShowInput
    {
        get { return _showInput; }
        set
        {
            _showInput = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Нужно ли выполнять переход.
    /// true - нужно ожидать пока поле заполнится, автоматически совершить переход
    /// false - ожидает действия пользователя
    /// </summary>
    public virtual bool IsAutoProcced { get; set; } = true;

    /// <summary>
    /// An optional field is always complete; a required one is complete only when IsInputComplete
    /// is true.
    /// </summary>
    public bool IsComplete => !IsRequired || IsInputComplete;

    public bool IsReadonly { get; set; }

    public abstract bool HasValue { get; }

    [NotifyPropertyChangedInvocator]
    protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
