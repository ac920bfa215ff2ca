/*
 * Holds the shown-or-hidden state of one validation window and raises OnShow or OnHide so a host
 * can render or remove the supplied content, skipping calls that would not change that state.
 */
using Microsoft.AspNetCore.Components;

namespace Galdelin.Kiosk.App.BlazorApp.State.Implementations.Validation;

public class ValidationWindowService
{
    public event Action<ShowArgs>? OnShow;
    public event Action<HideArgs>? OnHide;
        
    public ShowArgs? ShowArgs { get; private set; }
    public bool IsVisible { get; private set; }

    public void Show(ShowArgs? showArgs = null)
    {
        // ShowArgs is a class, so this compares references: showing the same instance again, or
        // null twice, is ignored.
        if (IsVisible && ShowArgs == showArgs)
        {
            return;
        }
            
        ShowArgs = showArgs;
        IsVisible = true;
            
        OnShow?.Invoke(showArgs);
    }
        
    public void Hide(HideArgs? hideArgs = null)
    {
        if (!IsVisible && ShowArgs is null)
        {
            return;
        }

        IsVisible = false;
        ShowArgs = null;
        
        OnHide?.Invoke(hideArgs);
    }
}
    
public class ShowArgs
{
    public RenderFragment? Content { get; set; }
}

public class HideArgs
{
    public HideArgs() { }
}
