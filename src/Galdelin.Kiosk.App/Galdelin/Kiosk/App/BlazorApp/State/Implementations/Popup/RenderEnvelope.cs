/*
 * Turns a popup entry into a Blazor RenderFragment. A template envelope applies its template to
 * its model. A component envelope opens the component, passes each parameter as an attribute and
 * captures the rendered instance into ComponentInstance, which PopupService exposes.
 */
using Microsoft.AspNetCore.Components;

namespace Galdelin.Kiosk.App.BlazorApp.State.Implementations.Popup;

public abstract class RenderEnvelope
{
	public abstract RenderFragment Render();
	public object ComponentInstance { get; protected set; }
}

public class TemplateEnvelope<TModel> : RenderEnvelope
{
	public TModel Model { get; }
	public RenderFragment<TModel> Template { get; }

	public TemplateEnvelope(TModel model, RenderFragment<TModel> template)
	{
		Model = model;
		Template = template;
	}

	public override RenderFragment Render()
	{
		return builder =>
		{
			Template(Model)(builder);
		};
	}
}

public class ComponentEnvelope : RenderEnvelope
{
	public Type ComponentType { get; }
	public Dictionary<string, object> Parameters { get; }

	public ComponentEnvelope(
		Type componentType,
		Dictionary<string, object> parameters)
	{
		ComponentType = componentType;
		Parameters = parameters;
	}

	public override RenderFragment Render()
	{
		return builder =>
		{
			builder.OpenComponent(0, ComponentType);

			foreach (var p in Parameters ?? new Dictionary<string, object>())
				builder.AddAttribute(1, p.Key, p.Value);
			
			// The capture runs only once the component is created, so ComponentInstance stays null
			// before the first render.
			builder.AddComponentReferenceCapture(2, o => ComponentInstance = o);


			builder.CloseComponent();
		};
	}
}
