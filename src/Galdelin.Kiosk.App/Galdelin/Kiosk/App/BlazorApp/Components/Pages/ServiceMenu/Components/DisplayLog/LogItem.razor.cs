/*
 * Renders one LogEntry as a block whose CSS classes include the entry's level, so styles can set
 * its look per level. An info row shows the timestamp, thread and level. The source context then
 * prefixes the message, and an exception block appears only when there is non-whitespace exception
 * text.
 */
using Galdelin.Kiosk.App.BlazorApp.Components.Base;
using Galdelin.Kiosk.App.BlazorApp.Components.Inputs.Checkbox;
using Galdelin.Kiosk.App.BlazorApp.Components.Pages.ServiceMenu.Components.DisplayLog.Data;
using Galdelin.Kiosk.App.BlazorApp.Helpers;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Pages.ServiceMenu.Components.DisplayLog;

public class LogItem : BaseComponent
{
	[Parameter]
	public LogEntry Log { get; set; }

	protected override void BuildRenderTree(RenderTreeBuilder __builder)
	{
		__builder.OpenElement(0, "div");
		// The lowercased level name is combined with the base CssClass; for example, Warning
		// yields the classes log-item and warning plus any CssClass.
		__builder.AddAttribute(1, "class", CssHelper.Combine("log-item", Log.Level.ToString().ToLower(), CssClass));
		__builder.AddAttribute(2, "b-xe1srxqqa0");
		__builder.OpenElement(3, "div");
		__builder.AddAttribute(4, "class", "info-row");
		__builder.AddAttribute(5, "b-xe1srxqqa0");
		__builder.OpenElement(6, "div");
		__builder.AddAttribute(7, "class", "date");
		__builder.AddAttribute(8, "b-xe1srxqqa0");
		__builder.AddMarkupContent(9, "Дата: ");
		// Shown month first with milliseconds (MM.dd.yyyy HH:mm:ss.fff), unlike the year-first
		// order parsed from the file.
		__builder.AddContent(10, Log.Timestamp.ToString("MM.dd.yyyy HH:mm:ss.fff"));
		__builder.CloseElement();
		__builder.AddMarkupContent(11, "\n        ");
		__builder.OpenElement(12, "div");
		__builder.AddAttribute(13, "class", "thread");
		__builder.AddAttribute(14, "b-xe1srxqqa0");
		__builder.AddContent(15, "ThreadId: ");
		__builder.AddContent(16, Log.ThreadId);
		__builder.CloseElement();
		__builder.AddMarkupContent(17, "\n        ");
		__builder.OpenElement(18, "div");
		__builder.AddAttribute(19, "class", "level");
		__builder.AddAttribute(20, "b-xe1srxqqa0");
		__builder.AddContent(21, "Level: ");
		__builder.AddContent(22, Log.Level);
		__builder.CloseElement();
		__builder.CloseElement();
		__builder.AddMarkupContent(23, "\n    ");
		__builder.OpenElement(24, "div");
		__builder.AddAttribute(25, "class", "message");
		__builder.AddAttribute(26, "b-xe1srxqqa0");
		__builder.OpenElement(27, "text");
		__builder.AddAttribute(28, "class", "source");
		__builder.AddAttribute(29, "b-xe1srxqqa0");
		__builder.AddContent(30, Log.SourceContext);
		__builder.AddContent(31, " - ");
		__builder.CloseElement();
		__builder.AddContent(32, Log.Message);
		__builder.CloseElement();
		// FlushPendingEntry sets Exception to an empty string when no continuation lines followed,
		// so this check hides the block for ordinary entries.
		if (!string.IsNullOrWhiteSpace(Log?.Exception))
		{
			__builder.OpenElement(33, "div");
			__builder.AddAttribute(34, "class", "exception");
			__builder.AddAttribute(35, "b-xe1srxqqa0");
			__builder.AddContent(36, Log.Exception);
			__builder.CloseElement();
		}
		__builder.CloseElement();
	}
}
