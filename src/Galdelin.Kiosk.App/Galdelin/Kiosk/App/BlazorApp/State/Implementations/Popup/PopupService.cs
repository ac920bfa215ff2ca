/*
 * Keeps one base popup plus a stack of overlays above it, and raises OnChange after every change
 * that alters what is shown. Each entry is a RenderEnvelope: either a template bound to a model,
 * or a component type with parameters. A component's model travels in its parameters under the
 * "Model" key, which the top-down queries read back. The Top and AllPopups members look at
 * overlays newest first and then at the base popup. ClearAll records the closed component in
 * LastClosedPopup until FinalizeClosedPopup drops it.
 */
using Galdelin.Kiosk.App.BlazorApp.State.Implementations.Popup.Data;
using Microsoft.AspNetCore.Components;

namespace Galdelin.Kiosk.App.BlazorApp.State.Implementations.Popup;

public class PopupService
{
    public RenderEnvelope Envelope { get; private set; }
    public IPopupModel Model { get; private set; }
    /// <summary>
    /// This is null for template envelopes and until the component has rendered, because only
    /// ComponentEnvelope sets ComponentInstance.
    /// </summary>
    public object Popup => Envelope?.ComponentInstance;
    public object LastClosedPopup { get; private set; }

    /// <summary>
    /// Prefers the newest overlay's model; when there is no overlay model, the base Model is
    /// returned instead.
    /// </summary>
    public IPopupModel TopModel => LastOverlayModel ?? Model;
    public object TopPopup => LastOverlayPopup?.ComponentInstance ?? Envelope?.ComponentInstance;

    public IEnumerable<IPopupModel> AllPopupModelsTopDown
    {
        get
        {
            var list = new List<IPopupModel>();

            foreach (var e in AllEnvelopesTopDown)
            {
                // Uses the same matching as LastOverlayModel: a component envelope counts only
                // when its "Model" parameter holds an IPopupModel.
                if (e is ComponentEnvelope ce &&
                    ce.Parameters.TryGetValue("Model", out var mObj) &&
                    mObj is IPopupModel popupModel)
                {
                    list.Add(popupModel);
                    continue;
                }

                // Matches template envelopes of any TModel, because a generic class is not
                // covariant and a type test on TemplateEnvelope<IPopupModel> would miss them.
                if (TryGetTemplateModel(e, out var templateModel))
                    list.Add(templateModel);
            }

            return list;
        }
    }

    /// <summary>
    /// This is lazy, but it walks the snapshot list from AllEnvelopesTopDown, so a push or pop
    /// during enumeration does not invalidate it.
    /// </summary>
    public IEnumerable<(IPopupModel Model, RenderEnvelope Envelope)> AllPopupsTopDown
    {
        get
        {
            foreach (var e in AllEnvelopesTopDown)
            {
                if (e is ComponentEnvelope ce &&
                    ce.Parameters.TryGetValue("Model", out var mObj) &&
                    mObj is IPopupModel popupModel)
                {
                    yield return (popupModel, e);
                    continue;
                }

                if (TryGetTemplateModel(e, out var templateModel))
                    yield return (templateModel, e);
            }
        }
    }

    public IEnumerable<RenderEnvelope> AllEnvelopesTopDown
    {
        get
        {
            var list = new List<RenderEnvelope>();

            // A Stack enumerates from the last pushed item down, so the newest overlay comes first
            // and the base popup is added last.
            foreach (var o in _overlays)
                list.Add(o);

            if (Envelope != null)
                list.Add(Envelope);

            return list;
        }
    }

    public event Action OnChange;

    private readonly Stack<RenderEnvelope> _overlays = new();
    /// <summary>
    /// Reverse gives the oldest overlay first, which is the opposite of the AllEnvelopesTopDown
    /// order.
    /// </summary>
    public IEnumerable<RenderEnvelope> Overlays => _overlays.Reverse();
    public RenderEnvelope LastOverlayPopup => _overlays.FirstOrDefault();
    public IPopupModel LastOverlayModel
    {
        get
        {
            var lastOverlay = LastOverlayPopup;
            if (lastOverlay is ComponentEnvelope ce &&
                ce.Parameters.TryGetValue("Model", out var mObj) &&
                mObj is IPopupModel popupModel)
                return popupModel;

            if (TryGetTemplateModel(lastOverlay, out var templateModel))
                return templateModel;

            return null;
        }
    }

    private static bool TryGetTemplateModel(RenderEnvelope envelope, out IPopupModel model)
    {
        model = null;
        var type = envelope?.GetType();
        if (type == null || !type.IsGenericType || type.GetGenericTypeDefinition() != typeof(TemplateEnvelope<>))
            return false;

        model = type.GetProperty("Model")?.GetValue(envelope) as IPopupModel;
        return true;
    }

    public void ShowBase<TModel>(
        TModel model,
        RenderFragment<TModel> template)
        where TModel : IPopupModel
    {
        Envelope = new TemplateEnvelope<TModel>(model, template);
        Model = model;
        OnChange?.Invoke();
    }

    /// <summary>
    /// Sets Model from the "Model" parameter, or to null when there is none.
    /// </summary>
    public void ShowBase(
        Type componentType,
        Dictionary<string, object> parameters)
    {
        Envelope = new ComponentEnvelope(componentType, parameters);
        Model = parameters?.GetValueOrDefault("Model") as IPopupModel;
        OnChange?.Invoke();
    }

    public void ShowBase<TModel>(
        Type componentType,
        TModel model,
        Dictionary<string, object> parameters = null)
        where TModel : IPopupModel
    {
        // A caller's dictionary is used as is, so it gains or overwrites its "Model" entry and
        // stays referenced by the envelope.
        parameters ??= new Dictionary<string, object>();
        parameters["Model"] = model;

        Envelope = new ComponentEnvelope(componentType, parameters);
        Model = model;
        OnChange?.Invoke();
    }




    public void ShowOverlay<TModel>(
        TModel model,
        RenderFragment<TModel> template)
        where TModel : IPopupModel
    {
        _overlays.Push(new TemplateEnvelope<TModel>(model, template));
        OnChange?.Invoke();
    }

    public void ShowOverlay(
        Type componentType,
        Dictionary<string, object> parameters)
    {
        _overlays.Push(new ComponentEnvelope(componentType, parameters));
        OnChange?.Invoke();
    }

    public void ShowOverlay<TModel>(
        Type componentType,
        TModel model,
        Dictionary<string, object> parameters = null)
        where TModel : IPopupModel
    {
        parameters ??= new Dictionary<string, object>();
        parameters["Model"] = model;

        _overlays.Push(new ComponentEnvelope(componentType, parameters));
        OnChange?.Invoke();
    }



    public void CloseTopOverlay()
    {
        if (!_overlays.Any())
            return;

        _overlays.Pop();
        OnChange?.Invoke();
    }

    public void ClearOverlays()
    {
        if (_overlays.Count == 0)
            return;

        _overlays.Clear();
        OnChange?.Invoke();
    }

    public void ClearAll()
    {
        // With no base popup the method returns before clearing overlays, so overlays shown alone
        // need ClearOverlays.
        if (Envelope == null && Model == null)
            return;

        // Captured before Envelope is cleared; it stays null for a template popup.
        LastClosedPopup = Popup;
        Envelope = null;
        Model = null;
        _overlays.Clear();
        OnChange?.Invoke();
    }

    /// <summary>
    /// Forgets the captured instance without raising OnChange.
    /// </summary>
    public void FinalizeClosedPopup()
    {
        if (LastClosedPopup == null)
            return;

        LastClosedPopup = null;
    }
}
